/*
 * Facebook plugin in the InterFace hierarchy that holds a WebViewPlugin and the permission scope
 * string. Every method body here is empty, so each call returns at once and no callback is
 * invoked.
 */
using System;
using System.Collections.Generic;
using Renbemex.Model;
using Renbemex.Plugin.InterFace;
using Renbemex.Service;
using Renbemex.Service.ErrorLayer;
using Renbemex.Model.Enum;

using Renbemex.Service.ServerLayer;
using Renbemex.Enum;
using MiniJSON;
using Renbemex.Utils;

namespace Renbemex.Plugin
{
    public class FaceBookPlugin : ISNSPlugin
    {
        public WebViewPlugin wv = new WebViewPlugin();
        public string scope = "email,publish_actions,publish_stream,status_update";//需求权限列表

        public void GetGetOAuth(Action<string> action)
        {
        }

        public void requestAPI(string APIurl, string method, Dictionary<string, string> param, Action<string> callBack) { }

        public override void Share(string message, Action<string> Callback) { }

        public void GetUserInfo(Action<string> Callback) { }

    }
}
