/*
 * Wraps a native platform plugin for login, logout, user switching and payment as a singleton.
 * Construction runs Init once, which gets the platform instance and registers a nested callback
 * object with it. Each public action adds the caller's delegate to a pending field and then calls
 * the platform. The nested object invokes and clears the matching field when the platform reports
 * back, so each pending delegate fires at most once per result. If the call itself throws, a
 * pending login, logout or user change fails with -1 at once.
 */
using UnityEngine;
using Renbemex.Plugin;

public class TordaViaSDK : Singleton<TordaViaSDK>
{
	static  string ms_appid = "YOUR_MHPLATFORM_APP_ID";
	static  string ms_appkey = "YOUR_MHPLATFORM_APP_KEY";
	bool m_bInit = false;
	UnityMhPlatform m_unityMhPlatform = null;
	MhPlatformCallBack m_MhPlatformCallBack;
	
	/// <summary>
	/// Delegates are combined with +=, so every caller waiting on the same action gets one result
	/// before the field is cleared.
	/// </summary>
	public CallbackInt m_MhPlatformLoginCallBack = null;
	public CallbackInt m_MhPlatformLogoutCallBack = null;
	public CallbackInt m_MhPlatformChangeUserCallBack = null;
	public CallbackInt m_MhPlatformPaymentCallBack = null;

    /// <summary>
    /// Written by handleLoginResult on every report, even an empty one or one with no login
    /// pending.
    /// </summary>
    public string m_strUID = null;
    public string m_strUserName = null;

	public TordaViaSDK()
	{
		Init();
	}

	public void Init()
	{
		if(m_bInit)
		{
			return;
		}
		m_bInit = true;
		DebugLog.Log("MhPlatform.Init");
		// Init failures are only logged; m_unityMhPlatform may then be null, and later calls throw
		// and are caught and logged, a login, logout or user change failing with -1.
		try
		{
			m_unityMhPlatform = UnityMhPlatform.GetInstance();
			m_MhPlatformCallBack = new MhPlatformCallBack();
			m_unityMhPlatform.init( ms_appid, ms_appkey, m_MhPlatformCallBack);
		}
		catch(System.Exception e)
		{
			DebugLog.Log(e.Message);
		}
		DebugLog.Log("MhPlatform.Init ok");
	}
	
	public void Login(CallbackInt callback)
	{
		m_MhPlatformLoginCallBack += callback;
		DebugLog.Log("MhPlatform.Login");
		try
		{
			m_unityMhPlatform.mhPlatformLogin();
		}
		catch(System.Exception e)
		{
			DebugLog.Log(e.Message);
			// The platform never answers a call that threw, so the login fails here.
			if(m_MhPlatformLoginCallBack != null)
			{
				m_MhPlatformLoginCallBack(-1);
				m_MhPlatformLoginCallBack = null;
			}
		}
		DebugLog.Log("MhPlatform.Login ok");
	}
	
	public void Logout(CallbackInt callback)
	{
		DebugLog.Log("MhPlatform.Logout");
		m_MhPlatformLogoutCallBack += callback;
		try
		{
			 m_unityMhPlatform.mhPlatformLogout();
		}
		catch(System.Exception e)
		{
			DebugLog.Log(e.Message);
			if(m_MhPlatformLogoutCallBack != null)
			{
				m_MhPlatformLogoutCallBack(-1);
				m_MhPlatformLogoutCallBack = null;
			}
		}
		DebugLog.Log("MhPlatform.Logout ok");
	}

	public void ChangeUser(CallbackInt callback)
	{
		DebugLog.Log("MhPlatform.ChangeUser");
		m_MhPlatformChangeUserCallBack += callback;
		try
		{
			 m_unityMhPlatform.mhPlatformChangeUser();
		}
		catch(System.Exception e)
		{
			DebugLog.Log(e.Message);
			if(m_MhPlatformChangeUserCallBack != null)
			{
				m_MhPlatformChangeUserCallBack(-1);
				m_MhPlatformChangeUserCallBack = null;
			}
		}
		DebugLog.Log("MhPlatform.ChangeUser ok");
	}
	
	/// <summary>
	/// The platform is called with four empty strings.
	/// </summary>
	public void Payment(CallbackInt callback)
	{
		DebugLog.Log("MhPlatform.Payment");
		m_MhPlatformPaymentCallBack += callback;
		try
		{
			   m_unityMhPlatform.mhPlatformPayment(string.Empty,
                                  string.Empty,
                                    string.Empty,
                                    string.Empty );
		}
		catch(System.Exception e)
		{
			// Unlike the other actions, an exception here leaves the payment delegate pending;
			// only handlePaymentResult or quitMHPlatform clears it.
			DebugLog.Log(e.Message);
		}
		DebugLog.Log("MhPlatform.Payment ok");
	}
	
	
	/// <summary>
	/// Reaches the wrapper's state through Singleton&lt;TordaViaSDK&gt;.Instance rather than
	/// through a stored reference.
	/// </summary>
	public class MhPlatformCallBack : MHPlatformCallBack
	{
		public MhPlatformCallBack()
		{
			
		}

		/// <summary>
		/// On quit, a pending logout succeeds with 0, while a pending login or payment fails with
		/// -1. A pending user change is left as it is.
		/// </summary>
		public void quitMHPlatform()
		{
			DebugLog.Log("quitMHPlatform");
			if(Singleton<TordaViaSDK>.Instance.m_MhPlatformLogoutCallBack != null)
			{
				Singleton<TordaViaSDK>.Instance.m_MhPlatformLogoutCallBack(0);
				Singleton<TordaViaSDK>.Instance.m_MhPlatformLogoutCallBack = null;
			}
			if(Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack != null)
			{
				Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack(-1);
				Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack = null;
			}
			if(Singleton<TordaViaSDK>.Instance.m_MhPlatformPaymentCallBack != null)
			{
				Singleton<TordaViaSDK>.Instance.m_MhPlatformPaymentCallBack(-1);
				Singleton<TordaViaSDK>.Instance.m_MhPlatformPaymentCallBack = null;
			}
		}

		public void handleLoginResult(string uid, string username)
		{
			DebugLog.Log("handleLoginResult");
            Singleton<TordaViaSDK>.Instance.m_strUID = uid;
            Singleton<TordaViaSDK>.Instance.m_strUserName = username;
			if(Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack != null)
			{
                // A null or empty uid counts as a failed login (-1); any other uid counts as
                // success (0).
                if (string.IsNullOrEmpty(uid))
                {
                    Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack(-1);
                }
                else
                {
                    Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack(0);
                }
				Singleton<TordaViaSDK>.Instance.m_MhPlatformLoginCallBack = null;
			}
		}
		
		public void handlePaymentResult()
		{
			DebugLog.Log("handlePaymentResult");
			// Reports 0 with no details, so any payment result the platform sends reads as success
			// here.
			if(Singleton<TordaViaSDK>.Instance.m_MhPlatformPaymentCallBack != null)
			{
				Singleton<TordaViaSDK>.Instance.m_MhPlatformPaymentCallBack(0);
				Singleton<TordaViaSDK>.Instance.m_MhPlatformPaymentCallBack = null;
			}
		}
		
		/// <summary>
		/// Completes a pending ChangeUser, not a Logout; the logout delegate is only settled by
		/// quitMHPlatform or by an exception.
		/// </summary>
		public void handleUserLogout()
		{
			DebugLog.Log("handleUserLogout");
			if(Singleton<TordaViaSDK>.Instance.m_MhPlatformChangeUserCallBack != null)
			{
				Singleton<TordaViaSDK>.Instance.m_MhPlatformChangeUserCallBack(0);
				Singleton<TordaViaSDK>.Instance.m_MhPlatformChangeUserCallBack = null;
			}
		}
		
	}
}
