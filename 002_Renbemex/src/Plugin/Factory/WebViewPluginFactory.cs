/*
 * Returns the object from WebViewPlugin.getInstance. The preceding clientType lookup throws unless
 * PPServiceManager holds a configuration.
 */
using System;
using Renbemex.Plugin.InterFace;
using Renbemex.Plugin;
namespace Renbemex.Plugin.Factory
{
		/*
		 平台WebView插件
		*/
		public class WebViewPluginFactory
		{

				private WebViewPluginFactory ()
				{
				}

				public static IWebViewPlugin GetInstance ()
				{
 
					Renbemex.Enum.ClientType currentplatform = PPServiceManager.GetInstance ().GetPPConfigs ().clientType;
						return WebViewPlugin.getInstance();
				}
		}
}
