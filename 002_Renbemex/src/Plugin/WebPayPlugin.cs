/*
 * Opens the payment page in a web view. pay builds a query string from parm entries and the
 * channel id in type, then hands the URL to WebViewPlugin, which opens it on its next Update. pay
 * returns as soon as the URL is queued and does not wait for the payment.
 */
using System;
using Renbemex.Plugin.InterFace;
using Renbemex.Model;
using MiniJSON;
using UnityEngine;
using Renbemex.Service.ServerLayer;
using Renbemex.Plugin;

namespace Renbemex.Plugin
{
    public class WebPayPlugin : WebPayPluginBase
    {
        WebViewPlugin webviewPlugin;
        public WebPayPlugin(String type)
            : base(type)
        {
        }

        public override void pay(Action<ServerResultMsg> callBack)
        {
            string url=PPConfigs.PP_PaymentUrl+"?"+
                "udid="+parm["udid"]+
                "&gameRoleId="+parm["gameRoleId"]+
                "&userName="+parm["userName"]+
                "&gameName="+parm["gameName"]+
                "&productId="+parm["productId"]+
                "&payment_channel=" + type +
                "&clientType="+parm["clientType"]+
                "&releaseChannel="+parm["releaseChannel"];
            webviewPlugin = WebViewPlugin.getInstance();
            webviewPlugin.OpenWebView(url);
        }

    }
}
