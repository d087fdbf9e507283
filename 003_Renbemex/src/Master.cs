/*
 * Talks to the master login server. Login identifies the player by platform, device id, account id
 * and name, then stores the chosen game server and user info in UserPassportData. Pselect and
 * Pcheck post the stored passport fields back. All three use RequestUrl, so no cookie capture or
 * filter runs, and each logs its start before the reply arrives.
 */
using UnityEngine;
using LitJson;

public static class Master
{
	public static void Login(HttpClient.OnResponse callback, string strId, string strName)
	{
        string udid = GameClient.Instance.UDID;
        string uid = strId;
        string nick = strName;
		DebugLog.Log("Start MasterLogin "+ UserPassportData.m_plat + "  "+ udid+ "  " +uid+ "  " +nick+ "  ");
		var form = new WWWForm();
		form.AddField("plat", UserPassportData.m_plat);
		form.AddField("Udid", udid);
        form.AddField("uid", uid);
        form.AddField("userName", nick);

        // The URL is m_strMasterLoginURL plus an action query plus Param; no counter is added.
        HttpClient.Instance.RequestUrl(GameClient.Instance.m_strMasterLoginURL + "mpassport.php?do=Plogin" + GameClient.Instance.Param, form, delegate(Response ret)
        {
            if (ret.Success)
            {
                DebugLog.Log("MasterLogin GameServer Success!");
                JsonData currData = null;
                // Server choice: a "current" entry wins; otherwise the first element of a
                // non-empty "list" is used. If neither exists, nothing is stored.
                if (ret.Data.Contains("current"))
                {
                    currData = ret.Data["current"];
                }
                else if (ret.Data.Contains("list") && ret.Data["list"].IsArray && ret.Data["list"].Count > 0)
                {
                    currData = ret.Data["list"][0];
                }
                else
                {
                    DebugLog.LogError("no GameServer list!");
                }

                if (currData != null)
                {
                    // "uinfo" is read only after a server entry has been found.
                    DebugLog.Log("uinfo: " + ret.Data["uinfo"].ToJson());
                    UserPassportData.writeMaster(ret.Data["uinfo"], currData);
                }
            }
            else
            {
                DebugLog.Log("MasterLogin GameServer Failed!");
            }

            // In local-test mode, OnTestLogin fires once after the first master reply, whether it
            // succeeded or failed, and then the mode switches itself off.
            if (GameClient.Instance.m_bLocalTest)
            {
                UISystem.Instance.BroadcastMessage("OnTestLogin");
                GameClient.Instance.m_bLocalTest = false;
            }

            // The caller's callback runs in every case, after UserPassportData has been updated.
            if (callback != null)
                callback(ret);
        });
		// Runs right after the coroutine starts, before any reply.
		DebugLog.Log("Start MasterLogin to " + GameClient.Instance.m_strHost);
	}
	
	public static void Pselect(HttpClient.OnResponse callback)
	{
        string udid;
        if (GameClient.Instance.m_bLocalTest)
        {
            udid = GameClient.Instance.m_strTestUDID;
        }
        else
        {
            udid = GameClient.Instance.UDID;
        }

        var form = new WWWForm();
		// These fields are read from UserPassportData as it stands at the moment of the call.
		form.AddField("plat", UserPassportData.m_plat);
		form.AddField("uin", UserPassportData.Uin);
		form.AddField("nick", UserPassportData.UserName);
		form.AddField("time", UserPassportData.Timestamp);
		form.AddField("sign", UserPassportData.Sign);
		form.AddField("GS_ID", UserPassportData.GameServerID);
		form.AddField("MUid", UserPassportData.Uid);

        HttpClient.Instance.RequestUrl(GameClient.Instance.m_strMasterLoginURL + "mpassport.php?do=Pselect" + GameClient.Instance.Param, form, delegate(Response ret)
        {
                // Apart from logging, nothing here handles the reply; the caller interprets it.
                DebugLog.Log("mpassport.php?do=Pselect bak");
                if (callback != null)
                        callback(ret);
                }
                );

		DebugLog.Log("Start Master Pselect to " + GameClient.Instance.m_strHost);
	}
	
	public static void Pcheck(HttpClient.OnResponse callback)
	{
        string udid;
        if (GameClient.Instance.m_bLocalTest)
        {
            udid = GameClient.Instance.m_strTestUDID;
        }
        else
        {
            udid = GameClient.Instance.UDID;
        }

        var form = new WWWForm();
		form.AddField("plat", UserPassportData.m_plat);
		form.AddField("uin", UserPassportData.Uin);
		form.AddField("nick", UserPassportData.UserName);
		form.AddField("time", UserPassportData.Timestamp);
		form.AddField("sign", UserPassportData.Sign);
		form.AddField("GS_ID", UserPassportData.GameServerID);
		form.AddField("MUid", UserPassportData.Uid);


        // Sends the same form as Pselect; only the do= action differs.
        HttpClient.Instance.RequestUrl(GameClient.Instance.m_strMasterLoginURL + "mpassport.php?do=Pcheck" + GameClient.Instance.Param, form, delegate(Response ret)
        {
            DebugLog.Log("mpassport.php?do=Pcheck bak");
		    if (callback != null)
			    callback(ret);
            }
        );


		DebugLog.Log("Start Master Pcheck to " + GameClient.Instance.m_strHost);
	}
}
