/*
 * Card payment input that YeePayPlugin.PayCommit copies into its request; quantity is sent as text
 * and payChannel is not copied.
 */
using Renbemex.Plugin.InterFace;

namespace Renbemex.Plugin
{
    public class YeePayPlugin_Param_spec : Param_spec_base
    {
        //以下是易宝支付SDK接入提供的参数
        public int quantity;
        public string pa7CardAmt;
        public string pa8CardNo;
        public string pa9CardPwd;
        public string payChannel;//非必选，SDK内置365/政通
    }
}
