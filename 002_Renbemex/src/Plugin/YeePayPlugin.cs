/*
 * Runs a card payment flow. pay, through the base class, calls showUI, which hands this plugin to
 * the static GetSpecParam hook. The hook must set Param_spec and call PayCommit. PayCommit adds
 * the card fields to parm and sends them with the yeepayJson action to the payment URL.
 */
using System;
using Renbemex.Plugin.InterFace;
using Renbemex.Model;
using UnityEngine;
using Renbemex.Service.ServerLayer;

namespace Renbemex.Plugin
{
    public class YeePayPlugin : UIPaymentPluginBase<YeePayPlugin_Param_spec>
    {
      
        public override void PayCommit()
        {
            parm.Add("quantity", Param_spec.quantity.ToString());
            parm.Add("pa7CardAmt", Param_spec.pa7CardAmt);
            parm.Add("pa8CardNo", Param_spec.pa8CardNo);
            parm.Add("pa9CardPwd", Param_spec.pa9CardPwd);

            ServerAction sa = new ServerAction();
            // The callback is passed to the request, which calls it with the server's result.
            sa.DoAction(PPConfigs.PP_PaymentUrl, "yeepayJson", parm, callBack);
        }


        public override void showUI()
        {
            GetSpecParam(this);
        }

        /// <summary>
        /// Replace this hook before paying; the default throws, so pay fails until it is set.
        /// </summary>
        public static Action<YeePayPlugin> GetSpecParam = (plugin) =>
        {
            throw new Exception("GetSpecParam没有被覆盖, 请重新设置GetSpecParam,示例代码: Renbemex.Plugin.YeePayPlugin.GetSpecParam=(plugin)=>{plugin.Param_spec=new YeePayPlugin_Param_spec(); plugin.PayCommit() } 在自定义的GetSpecParam方法中请设置plugin.Param_spec字段,然后调用 plugin.PayCommit()");
        };
    }
    
}
