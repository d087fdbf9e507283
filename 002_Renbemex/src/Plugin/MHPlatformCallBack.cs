namespace Renbemex.Plugin
{
	/// <summary>Gets the MH channel SDK's answers from UnityMhPlatform.</summary>
	public interface MHPlatformCallBack
	{
		void handleLoginResult(string uid, string username);
		void quitMHPlatform();
		void handlePaymentResult();
		void handleUserLogout();
	}
}
