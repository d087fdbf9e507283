/*
 * Maps an SNSTYPE to the shared instance of the matching SNS plugin and stamps it with a type
 * label; a type without a case gives null.
 */
using Renbemex.Plugin.SNS;
using System;

namespace Renbemex.Plugin.Factory
{
    public class SNSPluginFactory2
    {
        private SNSPluginFactory2() { }

        public static Renbemex.Plugin.SNS.ISNSPlugin getInstance(Enum.SNSTYPE snsType)
        {
            string clientType = PPServiceManager.GetInstance().GetPPConfigs().clientType.ToString();
            ISNSPlugin result = null;
            switch (snsType)
            {
                case Renbemex.Enum.SNSTYPE.WEIBO:
                    result = Weibo.getCurrent();
                    // The label becomes part of the callToken in ISNSPlugin.GetOAuth, for example
                    // "SNSRequestOauth2WEIBO", and onUrlChange filters incoming messages by that
                    // prefix.
                    result.snsType = "WEIBO"; break;
                case Renbemex.Enum.SNSTYPE.VK: result = VK.getCurrent();
                    result.snsType = "VK"; break;
                case Renbemex.Enum.SNSTYPE.FASCAEBOOK: result = Facebook.getCurrent();
                    result.snsType = "FASCAEBOOK"; break;

            }

            return result;
        }

    }
}
