using UnityEngine;

/// <summary>
/// The player's data from the game server. Each request's reply is kept here and handed to the
/// open screens as a message (RequestUserInfo: OnGetUserInfo).
/// </summary>
public class UserData : Singleton<UserData>
{
	private UserInfo m_pobjInfo = null;

	/// <summary>Runs each time the user's info arrives.</summary>
	public Callback m_envGetUserInfo = null;

	/// <summary>Null until the user's info has arrived.</summary>
	public UserInfo Info
	{
		get { return m_pobjInfo; }
	}

	public void RequestUserInfo()
	{
		HttpClient.Instance.Request("user.php?do=GetUserinfo", null, OnGetUserInfo);
	}

	private void OnGetUserInfo(Response ret)
	{
		if (ret.Success)
		{
			m_pobjInfo = new UserInfo(ret.Data);
			if (m_envGetUserInfo != null)
			{
				m_envGetUserInfo();
			}
		}
		UISystem.Instance.BroadcastMessage("OnGetUserInfo", ret, SendMessageOptions.DontRequireReceiver);
	}
}
