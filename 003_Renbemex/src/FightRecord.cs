/*
 * Renders one opponent row in the fight-record list from its JSON entry and reports selection back
 * to the owning Menu_FightRecord. Init fills the labels, loads the avatar, sets the win mark and
 * the record type, and snaps text-atlas sprites to pixel size. Clicking the row highlights it and
 * tells the menu, which un-highlights the previous row through Cancel. The play button also
 * replays the stored battle.
 */
using UnityEngine;
using LitJson;
 
public class FightRecord : MonoBehaviour 
{
	public 		UISprite 				m_objBackground;
	public 		UILabel 				m_labelTime;
	public 		UILabel 				m_labelName;
	public 		UILabel 				m_labelLevel;
	public 		UILabel 				m_labelRate;
	public 		UILabel 				m_labelCnt;
	public 		UITexture 				m_objHeaderTex;
	public 		BoxCollider 			m_objBigCollider;
	public		BoxCollider				m_objSmallCollider;
	public		UISprite 				m_objBattleResult;
	public		StringIDLabel 			m_objRecordType;
	
	/// <summary>
	/// Kept so GetUid, GetRecordType and the replay URL can be read after Init.
	/// </summary>
	private 	JsonData 				m_JsData;
	private 	Menu_FightRecord 		m_objInterfaceScript;
	private		ResourceSystem.Loader 	m_pobjLoader;
	
	public string GetUid()
	{
		return m_JsData["Uid"].ToString();
	}
	
	public string GetRecordType()
	{
		return m_JsData["Type"].ToString();
	}
	
	public void Init(JsonData data, Menu_FightRecord script)
	{
		m_JsData = data;
		m_objInterfaceScript = script;
		
		m_labelTime.text = Common.GetTime(data["Time"].ToString()).ToString();
		m_labelName.text = data["NickName"].ToString();
		m_labelLevel.text = "Level." + data["Level"].ToString();
		// A Total of 0 shows "--" instead of dividing. Otherwise this is an integer percentage,
		// e.g. Win 7 and Total 9 give 700/9 = 77, shown as "77%".
		if(int.Parse(data["Total"].ToString()) == 0)
		{
			m_labelRate.text  = "--";
		}
		else
		{
			m_labelRate.text  = (int.Parse(data["Win"].ToString()) *100 / int.Parse(data["Total"].ToString())).ToString() + "%";
		}
		m_labelCnt.text = data["Total"].ToString();
		
		ResourceSystem.Load( Common.GetCardHeadPath(data["Avatar"].ToString(), data["Sex"].ToString()), 
			ref m_pobjLoader, delegate(UnityEngine.Object asset)
		{
			m_objHeaderTex.mainTexture = asset as Texture;
		} );
		
		// IsWin may arrive as a JSON boolean or as a value whose text is "1". Both set the win
		// sprite, and a loss leaves the prefab's sprite.
		if(data["IsWin"].IsBoolean)
		{
			if((bool)data["IsWin"])
				m_objBattleResult.spriteName = "win";
		}
		else
		{
			if(data["IsWin"].ToString() == "1")
				m_objBattleResult.spriteName = "win";
		}
		
		// Type "1" and "2" are the same strings Menu_FightRecord compares against when filtering
		// by class.
		if(data["Type"].ToString() == "1")
		{
			m_objRecordType.stringID = "Label_ziqc";
		}
		else if(data["Type"].ToString()== "2")
		{
			m_objRecordType.stringID = "Label_pwz";
		}
		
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
	
	void Update()
	{
		// Both colliders are recomputed every frame, so they follow any change in the background's
		// scale.
		m_objBigCollider.size = new Vector3(m_objBackground.transform.localScale.x,
										m_objBackground.transform.localScale.y + 20f, 
										m_objBigCollider.size.z);
		//碰撞盒子碰撞点向x轴增加
		m_objBigCollider.center 	= new Vector3(m_objBackground.transform.localScale.x/2f,10f, m_objBigCollider.center.z);
		
		m_objSmallCollider.center 	= new Vector3(m_objSmallCollider.size.x/2f, m_objSmallCollider.center.y, m_objSmallCollider.center.z);
	}
	
	public void Cancel()
	{
		m_objBackground.spriteName = "background4";	
	}
	
	void OnClickPlay()
	{
		// Selecting the row first makes it the menu's current record before the replay layer
		// opens.
		OnClickRecord();

        UISystem.Instance.CreateLayer("Battle/BattleGround",delegate(GameObject layer)
            {
                BattleGround battleGround = layer.GetComponent<BattleGround>();
                battleGround.StartStageRecord(m_JsData["Url"].ToString(),
                    OnBattleResult);
            });
	}
	
	void OnBattleResult(bool bWin, JsonData result)
	{
		
	}
	
	void OnClickRecord()
	{
		m_objBackground.spriteName = "background3";
		m_objInterfaceScript.SelectRecord(this);
	}
}
