namespace Renbemex.Plugin.InterFace
{
	/// <summary>The native web view, made by WebViewPluginFactory.</summary>
	public interface IWebViewPlugin
	{
		void OpenWebView(string path);
	}
}
