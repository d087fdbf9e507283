/*
 * Runs one territory button on the legion map. Init loads it from one server "info" entry and from
 * the player's own info, then sets its guild badge and battle marker by Status. LegionsBattle
 * calls OnClickArea when a press on the map is released without a drag. Closed territories show a
 * message. Otherwise the server Status picks a message, the join-or-watch popup, or a sign-up
 * check chain. That chain ends in a request whose reply opens the sign-up popup. The last resource
 * loader is kept so it can be reloaded when the app resumes.
 */
using UnityEngine;
using System;
using LitJson;

public class LegionBattleInterface_MapData : MonoBehaviour {

	public UISprite m_spriteEmblem;
	public UILabel m_labelLegionname;
	public UILabel m_labelMapName;
	public UISprite m_spriteFrame;
	public LegionsBattle m_scriptInterface;
	public UISprite m_uiSpriteBattle;

    /// <summary>
    /// Starts true, and Init sets it true again. LegionsBattle clears it for territories that have
    /// no server entry. A false value stops OnClickArea before any server data is read.
    /// </summary>
    private bool m_bOpen = true;
    
    private string m_strMapId;
    private string m_strMapName;

    JsonData m_JsData;
    JsonData m_JsMy;
    public bool GetOpenFlag()
    {
        return m_bOpen;
    }
    public void SetOpenFlag(bool flag)
    {
        m_bOpen = flag;
        // Only closing changes visibility: it hides the map name label.
        if (false == m_bOpen)
        {
            m_labelMapName.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Holds the loader from the most recent ResourceSystem.Load, so OnApplicationPause can reload
    /// it.
    /// </summary>
    private ResourceSystem.Loader m_pobjLoader;
	// Use this for initialization
    public void Init(JsonData data, JsonData my)
    {
        m_strMapId = data["Id"].ToString();

        m_JsMy = my;
        m_JsData = data;
        m_strMapName = Singleton<MapDataBase>.Instance.GetMapData(m_strMapId).Name;

        m_labelMapName.text = m_strMapName;
        m_bOpen = true;
        // The guild badge shows only when the entry has both a non-"0" LegionId and a non-empty
        // name. Otherwise the frame and name keep their previous state.
        if (data["LegionId"].ToString() != "0" && data["LegionName"].ToString() != string.Empty)
        {
            m_labelLegionname.text = data["LegionName"].ToString();
            m_spriteEmblem.spriteName = "badge" + data["Emblem"].ToString();
            m_spriteFrame.spriteName = "legion_frame0"+data["EmblemLevel"].ToString();
            m_spriteFrame.transform.parent.gameObject.SetActive(true);
            m_labelLegionname.gameObject.SetActive(true);
            m_uiSpriteBattle.gameObject.SetActive(false);
        }

        // Statuses "4" and "3" are checked after the guild block so they win over it: the battle
        // sprite shows and the guild frame and name are hidden, even if just filled.
        if (data["Status"].ToString() == "4")
        {
            m_uiSpriteBattle.gameObject.SetActive(true);
            m_spriteFrame.transform.parent.gameObject.SetActive(false);
            m_labelLegionname.gameObject.SetActive(false);
        }
        if (data["Status"].ToString() == "3")
        {
            m_uiSpriteBattle.gameObject.SetActive(true);
            m_spriteFrame.transform.parent.gameObject.SetActive(false);
            m_labelLegionname.gameObject.SetActive(false);
        }
    }
    public void OnClickArea()
    {
        if (!m_bOpen)//未开放
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                box.Init("corpsMapInfo3", "dialog_sclose");
            });
            return;
        }

        // For status "1", the checks run in this order and the first failure shows its message and
        // returns: no guild, guild already holds a territory, guild already signed up on another
        // map, Duty other than "1" or "2". Only a player passing all four reaches the bmlist
        // request.
        if (m_JsData["Status"].ToString() == "1")//报名
        {
            if(m_JsMy["LegionId"].ToString() == "0")//军团为0
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                    Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                    box.Init("corpsMapInfo5", "dialog_sclose");
                });
                return;
            }

            if(m_scriptInterface.IsOccupited(m_JsMy["LegionId"].ToString()))//军团已占领领土
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                    Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                    box.Init("corpsMapInfo8", "dialog_sclose");
                });
                return;
            }

            if((bool)m_JsMy["IsBaoming"] == true)//其他地图已经报名
            {
                // The other map's name is looked up before the box is created and passed as its
                // format argument.
                string[] strMapName = new string[] { m_scriptInterface.FindMapName(m_JsMy["MapId"].ToString()) };
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                    Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                    box.Init("corpsMapInfo6", "dialog_sclose");
                    box.setFormatInfo(strMapName);
                });
                return;
            }

            if (m_JsMy["Duty"].ToString() != "1" && m_JsMy["Duty"].ToString() != "2")//当前角色没有权限
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                    Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                    box.Init("corpsMapInfo7", "dialog_sclose");
                });
                return;
            }
			WWWForm form = new WWWForm();
			form.AddField("Id", m_strMapId);
			HttpClient.Instance.Request("legionattack.php?do=bmlist",form, OnAckClickArea);
			// This loading indicator is dismissed by OnLoadOK(null) at the start of
			// OnAckClickArea.
			UISystem.Instance.ShowLoading(null);
        }
        else if (m_JsData["Status"].ToString() == "2")//战斗中
        {
            // The format arguments are ordered time, attacker name, attacker coins, defender name,
            // defender coins. The message text's placeholders follow this order.
            string[] strInfo = new string[] { m_JsData["Time"].ToString(), m_JsData["AttackLegion"]["Name"].ToString(),
                m_JsData["AttackLegion"]["Coins"].ToString(), m_JsData["DefendLegion"]["Name"].ToString(),
                m_JsData["DefendLegion"]["Coins"].ToString() };
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                box.Init("corpsMapInfo4", "dialog_sclose");
                box.setFormatInfo(strInfo);
            });
            
        }
        else if (m_JsData["Status"].ToString() == "3")//敌方占领中
        {

            // The popup is parented under the LegionsBattle object, scaled to one and placed at z
            // -20. It receives the same entry and player info this territory holds.
            ResourceSystem.Load("GUI/Arena/LegionsBattle/JoinOrWatchInterface", ref m_pobjLoader, delegate(UnityEngine.Object prefab)
            {
                GameObject popup = Instantiate(prefab) as GameObject;
                popup.transform.parent = m_scriptInterface.gameObject.transform;
                popup.transform.localScale = Vector3.one;
                popup.transform.localPosition = new Vector3(0, 0, -20);
                popup.GetComponent<JoinOrWatchInterface>().Init(m_JsData, m_JsMy);                   
            });
        }
        else if (m_JsData["Status"].ToString() == "4")//已经被军团占领
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                box.Init("corpsMapInfo2", "dialog_sclose");
            });
            
        }
        else if (m_JsData["Status"].ToString() == "5")//距离报名100
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                box.Init("corpsMapInfo1", "dialog_sclose");
            });
        }
        else if (m_JsData["Status"].ToString() == "6")//未开放
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
                box.Init("corpsMapInfo1", "dialog_sclose");
            });
        }
    }

    void OnAckClickArea(Response res)
    {
        // The loading indicator is cleared before the error check, so it also goes away on a
        // network error or a failed reply.
        UISystem.Instance.OnLoadOK(null);

        if (res.NetError || !res.Success)
            return;
        // Status is read again here, from whatever entry Init stored last. The sign-up popup opens
        // only if it is still "1". res.Data goes in as the list of signed-up guilds.
        if (m_JsData["Status"].ToString() == "1")
        {
            ResourceSystem.Load("GUI/Arena/LegionsBattle/SignUpBattleInterface", ref m_pobjLoader, delegate(UnityEngine.Object prefab)
            {
                GameObject popup = Instantiate(prefab) as GameObject;
                popup.transform.parent = m_scriptInterface.gameObject.transform;
                popup.transform.localScale = Vector3.one;
                popup.transform.localPosition = new Vector3(0, 0, -20);
                popup.GetComponent<SignUpBattleInterface>().Init(res.Data, m_JsData["Time"].ToString(), m_strMapName, m_strMapId);
            });
        }
    }


    /// <summary>
    /// Nothing happens on pause. On resume, the last loader is reloaded if one exists.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null)
            m_pobjLoader.Reload();
    }
}
