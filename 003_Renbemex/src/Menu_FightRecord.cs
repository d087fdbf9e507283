/*
 * Runs the fight-record screen. The server returns a list whose first entry is the player and
 * whose other entries are opponents. OnAckGetFightRecords fills the player header from entry 0 and
 * builds one FightRecord row per remaining entry, replacing any earlier rows. Rows report clicks
 * through SelectRecord, and the selected row drives the battle and friend-request buttons. A
 * finished battle throws the rows away and requests the list again.
 */
using UnityEngine;
using LitJson;
 
public class Menu_FightRecord : MonoBehaviour 
{
	public		UITexture 			m_objHeaderTex;
	public		UILabel				m_objName;
	public		UILabel 			m_objLevel;
	public		UILabel 			m_objRate;
	public		UILabel 			m_objCnt;
	
	public		UIDraggablePanel 	m_objDraagablePanel;
	
	public		GameObject 			m_objFightRecord;
	public		UIGrid				m_objGrids;
	
	private 	FightRecord 		m_objSelectRecord;
	
	/// <summary>
	/// Filter labels whose indexes 0, 1 and 2 become the ids passed to OnClickRecordClass.
	/// </summary>
	private		string[]			m_strRecordClass;
	private		FightRecord[]		m_objRecords;

	private ResourceSystem.Loader m_pobjLoader;
	
	void OnLoad(UISystem.LoadOperation op)
	{
		m_strRecordClass = new string[3];
		m_strRecordClass[0] = "Label_all";
		m_strRecordClass[1] = "Label_ziqc";
		m_strRecordClass[2] = "Label_pwz";
		
		op.bInLoading = true;
		HttpClient.Instance.Request("record.php?do=GetFightRecord", null, OnAckGetFightRecords);
	}
	
	void OnAckGetFightRecords(Response res)
	{
        UISystem.Instance.OnLoadOK(gameObject);
		if(res.NetError || !res.Success)
		{
			UISystem.Instance.Backward(gameObject);
			return ;
		}

		// Clearing the selection first un-highlights the old row and drops the reference before
		// the old rows are destroyed below.
		SelectRecord(null);
		m_objName.text = res.Data["FightRecords"][0]["NickName"].ToString();
		m_objLevel.text = "Level." + res.Data["FightRecords"][0]["Level"].ToString();
		
		if(int.Parse(res.Data["FightRecords"][0]["Total"].ToString()) == 0)
		{
			m_objRate.text  = "--";
		}
		else
		{
			// This uses the same integer percentage as FightRecord, e.g. Win 3 and Total 4 give
			// "75%".
			m_objRate.text  = (int.Parse(res.Data["FightRecords"][0]["Win"].ToString()) *100 / int.Parse(res.Data["FightRecords"][0]["Total"].ToString())).ToString() + "%";
		}
		m_objCnt.text = res.Data["FightRecords"][0]["Total"].ToString();
		
		ResourceSystem.Load( Common.GetCardHeadPath(res.Data["FightRecords"][0]["Avatar"].ToString(), res.Data["FightRecords"][0]["Sex"].ToString()), 
			ref m_pobjLoader, delegate(UnityEngine.Object asset)
		{
			m_objHeaderTex.mainTexture = asset as Texture;
		} );
		
		if(m_objRecords != null)
		{
			for( int i = 0; i < m_objRecords.Length; i ++)
			{
				Destroy(m_objRecords[i].gameObject);
			}
			
			m_objRecords = null;
			// Destroy takes effect later in the frame, so DetachChildren removes the old rows from
			// the grid at once, leaving only the new rows to be laid out.
			m_objGrids.gameObject.transform.DetachChildren();
		}
		
		// One row per opponent: the entry count minus the player's entry 0.
		m_objRecords = new FightRecord[res.Data["FightRecords"].Count - 1];
		
		// 注意第一个是自己，所以从1开始
		for(int i = 1; i < res.Data["FightRecords"].Count; i++)
		{
			m_objRecords[i-1] = ((GameObject)Instantiate(m_objFightRecord)).GetComponent<FightRecord>();
			m_objRecords[i-1].gameObject.transform.parent = m_objGrids.transform;
			m_objRecords[i-1].gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			m_objRecords[i-1].gameObject.transform.localScale = Vector3.one;
			// Six-digit names follow the received order, e.g. entry 5 becomes row "000004".
			m_objRecords[i-1].gameObject.name = (i-1).ToString("000000");
			m_objRecords[i-1].Init(res.Data["FightRecords"][i], this);
		}
		
		m_objGrids.Reposition();
		
		RefreshList();
		
		UISprite[] sprites = gameObject.transform.GetComponentsInChildren<UISprite>();
		foreach(UISprite o in sprites)
		{
			if(o.atlas.name != "ui_text")
				continue;
			
			o.MakePixelPerfect();
		}		
	}

    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause) return;

        if (m_pobjLoader != null) m_pobjLoader.Reload();
    }
	
	public void SelectRecord(FightRecord obj)
	{
		// Re-selecting the current row does nothing. Passing null un-highlights the old row and
		// clears the selection.
		if(obj == m_objSelectRecord) return;
		
		if(m_objSelectRecord != null)
		{
			m_objSelectRecord.Cancel();
		}
		m_objSelectRecord = obj;
	}
	
	void RefreshList()
	{
		m_objDraagablePanel.ResetPosition();
		m_objGrids.Reposition();
	}
	
	void OnClickBack()
	{
		UISystem.Instance.Backward(gameObject);
	}
	
	void OnClickBattle()
	{
		if(m_objSelectRecord == null)
		{
			return;
		}

        UISystem.Instance.CreateLayer("Battle/BattleGround",delegate(GameObject layer)
            {
                BattleGround battle = layer.GetComponent<BattleGround>();
                // Fights the selected opponent by uid; OnBattleResult runs when the battle reports
                // back.
                battle.StartFreeBattle(OnBattleResult, m_objSelectRecord.GetUid(), false);
                return;
            });
	}
	
	void OnBattleResult(bool bWin, JsonData result)
	{
		// The rows are also destroyed here, so the old list is gone while the refresh request is
		// pending.
		m_objSelectRecord = null;
		if(m_objRecords != null)
		{
			for( int i = 0; i < m_objRecords.Length; i ++)
			{
				Destroy(m_objRecords[i].gameObject);
			}
			
			m_objRecords = null;
			m_objGrids.gameObject.transform.DetachChildren();
		}
		
		HttpClient.Instance.Request("record.php?do=GetFightRecord", null, OnAckGetFightRecords);
		UISystem.Instance.ShowLoading(gameObject);
	}
	
	void OnClickFriendApply()
	{
		if(m_objSelectRecord == null)
		{
			return;
		}

		WWWForm form = new WWWForm();
		form.AddField("FUid", m_objSelectRecord.GetUid());
		HttpClient.Instance.Request("friend.php?do=Apply", form, OnAckFriendApply);
		UISystem.Instance.ShowLoading(gameObject);
	}
	
	void OnAckFriendApply(Response res)
	{
        UISystem.Instance.OnLoadOK(gameObject);
		if(!res.Success || res.NetError)
			return;

        UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox",
          delegate(GameObject layer)
          {
              Alpha_MsgBox script = layer.GetComponent<Alpha_MsgBox>();
              script.Init("已发送好友申请", "dialog_sclose");
              return;
          });
	}
	
	void OnClickClass()
	{
        UISystem.Instance.CreateMessageBox("CommonWindows/SelectGroup",
          delegate(GameObject layer)
          {
              SelectGroup script = layer.GetComponent<SelectGroup>();
              for (int i = 0; i < m_strRecordClass.Length; ++i)
              {
                  script.AddElement(m_strRecordClass[i], i);
              }
              script.setSelectElement(0);
              script.ShowGroup(OnClickRecordClass);
              return;
          });
	}
	
	void OnClickRecordClass(int id)
	{
		for(int i = 0; i < m_objRecords.Length; i++)
		{
			// Id 0 shows every row, while ids 1 and 2 show only rows whose Type text matches and
			// hide the rest.
			if(id == 0 || m_objRecords[i].GetRecordType() == id.ToString())
			{
				m_objRecords[i].gameObject.SetActive(true);
			}
			else if(m_objRecords[i].GetRecordType() != id.ToString())
			{
				m_objRecords[i].gameObject.SetActive(false);
			}
		}
		
		// The panel reset and re-layout run one tick later through NextTick, after the rows have
		// changed visibility.
		GameClient.Instance.NextTick(RefreshList);
	}
}
