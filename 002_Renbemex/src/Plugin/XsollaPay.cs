/*
 * Starts an Xsolla payment in two server round trips through ServerAction. A NEW_ORDER request
 * with the caller's parameters returns a pay_id. A COMMIT request with that pay_id returns a
 * redirectUrl, which is then opened in the shared WebViewPlugin. A non-zero code, a reply that
 * does not parse or a missing redirectUrl is passed to the caller through handleError.
 */
using System;
using System.Collections.Generic;
using Renbemex.Model;
using Renbemex.Plugin.InterFace;
using Renbemex.Service.ServerLayer;
using MiniJSON;
using UnityEngine;

namespace Renbemex.Plugin
{
    public class XsollaPay : PaymentPluginBase
    {
        /// <summary>
        /// Tells the caller that the order failed: the server's code, or -1 when the server
        /// answered 0 without what the next step needs.
        /// </summary>
        public void handleError(Action<ServerResultMsg> callBack, ServerResultMsg msg)
        {
            UnityEngine.Debug.Log("hanldeError");
            callBack(msg.returnCode != 0 ? msg : new ServerResultMsg(-1, msg.returnMsg, msg.returnObjs));
        }

        public string payChannel = "XSOLLA";
        /// <summary>
        /// Filled from the server replies and kept on the instance, so a second pay call overwrites
        /// them.
        /// </summary>
        private string pay_id,payStep,redirectUrl;

        public override void pay(Action<ServerResultMsg> callBack)
        {
            WebViewPlugin wv = WebViewPlugin.getInstance();
            UnityEngine.Debug.Log("XSOLLA pay start");
            ServerAction sa = new ServerAction();
            // Written into the dictionary given to init, so the caller's own dictionary now holds
            // payStep NEW_ORDER as well.
            parm["payStep"] = "NEW_ORDER";
            sa.DoAction(PPConfigs.PP_SERVER_URL, "pay", parm,
                (smg) =>
                {
                    UnityEngine.Debug.Log(smg.returnCode + "  " + smg.returnMsg);
                    if(smg.returnCode == 0)
                    {
                        // returnObjs has to be a JSON object; anything else leaves dc null and
                        // goes to handleError.
                        Dictionary<string, object> dc = Json.Deserialize(smg.returnObjs) as Dictionary<string, object>;
                        if (dc != null)
                        {
                            pay_id = dc.ContainsKey("pay_id") ? dc["pay_id"].ToString() : null;
                            payStep = dc.ContainsKey("payStep") ? dc["payStep"].ToString() : null;

                            // The COMMIT request carries only these three fields, not the original
                            // parm. pay_id is null here if the first reply lacked it.
                            Dictionary<string, object> chargePara = new Dictionary<string, object>();

                            chargePara.Add("payStep", "COMMIT");
                            chargePara.Add("pay_id",pay_id);
                            chargePara.Add("payChannel", payChannel);

                            sa.DoAction(PPConfigs.PP_SERVER_URL, "pay", chargePara,
                                (smg2) =>
                                {
                                    UnityEngine.Debug.Log(smg2.returnCode + "  " + smg2.returnMsg);
                                    if (smg2.returnCode == 0)
                                    {
                                        // Reuses the captured dc variable for the second reply.
                                        dc = Json.Deserialize(smg2.returnObjs) as Dictionary<string, object>;
                                        if (dc != null)
                                        {
                                            redirectUrl = dc.ContainsKey("redirectUrl") ? dc["redirectUrl"].ToString() : null;
                                            if(redirectUrl!=null)
                                            {
                                                UnityEngine.Debug.Log(redirectUrl);
                                                // On this path the flow ends by opening the web
                                                // view; this method calls callBack only on its error
                                                // branches.
                                                wv.OpenWebView(redirectUrl);

                                            }else
                                                handleError(callBack, smg2);
                                        }
                                        else
                                            handleError(callBack, smg2);
                                    }
                                    else
                                        handleError(callBack, smg2);
                                }
                            );
                        }
                        else
                            handleError(callBack, smg);
                    }else
                        handleError(callBack, smg);
                }
                );




        }

    }
}
