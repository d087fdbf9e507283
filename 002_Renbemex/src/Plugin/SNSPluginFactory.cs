/*
 * Returns the shared WeiboPlugin for SNSTYPE.WEIBO and null for every other type.
 */
using Renbemex.Enum;
using Renbemex.Plugin.InterFace;
namespace Renbemex.Plugin
{
    public class SNSPluginFactory 
    {
        public static ISNSPlugin CreateInstance(SNSTYPE snsType)
        {
            ISNSPlugin result = null;
            switch (snsType)
            {
                case SNSTYPE.WEIBO: result = WeiboPlugin.GetInstance(); break;
            }
            return result;
        }
    }
}
