/*
 * One welfare reward row. Init fills in the title, the text and an icon chosen by WelfareType,
 * then sets the claim button's sprite and collider from the row's type code and claim state.
 * Clicking claim posts the type and id to the server. On success a level reward asks
 * WelfareInterface to advance, a recharge reward is simply shown as claimed, and user info is
 * refetched. Clicking the image opens card or rune details.
 */
using UnityEngine;
using LitJson;

public class WelfarePrefab : MonoBehaviour {

	public UITexture m_uitexCardTex;
	public UISprite m_uiHeaderSprite;
	public StarNumManager m_StarNumManager;
	public StringIDLabel m_LabelTitle;
	public StringIDLabel m_LabelDiscript;
	public UISprite m_uiSpriteButton;


	private WelfareInterface m_scriptInterface;
	
	private JsonData m_JsData;				// 数据信息
	private string m_strType;				// 1为充值奖励，2为等级奖励

	/// <summary>
	/// Holds the latest texture load so that OnApplicationPause can reload it on resume.
	/// </summary>
	private ResourceSystem.Loader m_pobjLoader;

	public void Init(JsonData data, string type, WelfareInterface script)
	{
		m_JsData = data;
		m_strType = type;
		m_scriptInterface = script;

		m_LabelDiscript.text = m_JsData["Content"].ToString();
		m_LabelTitle.text = m_JsData["Name"].ToString();

		// All three icon views are hidden first, so a reused row, such as the fixed level slot
		// that Next re-initialises, shows only the view the current type turns back on.
		m_uitexCardTex.gameObject.SetActive(false);
		m_uiHeaderSprite.gameObject.SetActive(false);
		m_StarNumManager.gameObject.SetActive(false);

		if (data["WelfareType"].ToString() == "4")	// 金币
		{
			m_uiHeaderSprite.spriteName = "coin.jpg";
			m_uiHeaderSprite.gameObject.SetActive(true);
		}
		else if (data["WelfareType"].ToString() == "5")		// 钻石
		{
			m_uiHeaderSprite.spriteName = "gem.jpg";
			m_uiHeaderSprite.gameObject.SetActive(true);
		}
		else if (data["WelfareType"].ToString() == "3")		// 话费
		{
			m_uiHeaderSprite.spriteName = "cash.jpg";
			m_uiHeaderSprite.gameObject.SetActive(true);
		}
		else if (data["WelfareType"].ToString() == "1")		// 武将
		{
			CardInfo cardInfo = CardDataBase.Instance.GetCardForID(data["WelfareId"].ToString());
			// An unknown ID returns from Init here, so the button state below is not updated.
			if (cardInfo == null)
			{
				return ;
			}
			// The texture is assigned when the load completes, while the view itself is shown at
			// once.
			ResourceSystem.Load(Common.GetCardHeadPath(cardInfo.CardId), ref m_pobjLoader, delegate(Object asset) 
			{
				m_uitexCardTex.mainTexture = asset as Texture;
			});
			m_uitexCardTex.gameObject.SetActive(true);

			m_StarNumManager.setStarNum(cardInfo.Star);
			m_StarNumManager.gameObject.SetActive(true);
		}
		else if (data["WelfareType"].ToString() == "2")		// 符文
		{
			RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(data["WelfareId"].ToString());
			if (runeInfo == null)
			{
				return ;
			}
			ResourceSystem.Load(Common.GetRuneImgPath(runeInfo.RuneId), ref m_pobjLoader, delegate(Object asset) 
			{
				m_uitexCardTex.mainTexture = asset as Texture;
			});
			m_uitexCardTex.gameObject.SetActive(true);

			m_StarNumManager.setStarNum(runeInfo.Star);
			m_StarNumManager.gameObject.SetActive(true);
		}

		// 按钮选择
		if (m_strType == "1")
		{
			if (m_JsData["Get"].ToString() == "2")		// 已领取
			{
				m_uiSpriteButton.spriteName = "rect_yilingqu";
				
				m_uiSpriteButton.transform.parent.GetComponent<BoxCollider>().enabled = false;
			}
			else if (m_JsData["Get"].ToString() == "1")	// 可以领取
			{
				m_uiSpriteButton.spriteName = "rect_lingqu2";
			}
			else		// 未完成
			{
				m_uiSpriteButton.spriteName = "rect_weidacheng";
				m_uiSpriteButton.transform.parent.GetComponent<BoxCollider>().enabled = false;
			}
		}
		if (m_strType == "2")
		{
			if (m_JsData.Contains("Get"))		// 已领取
			{
				m_uiSpriteButton.spriteName = "rect_yilingqu";
				m_uiSpriteButton.transform.parent.GetComponent<BoxCollider>().enabled = false;
			}
			else if (int.Parse(m_JsData["Level"].ToString()) <= UserData.Instance.Info.Level)	// 可领取
			{
				m_uiSpriteButton.spriteName = "rect_lingqu2";
				m_uiSpriteButton.transform.parent.GetComponent<BoxCollider>().enabled = true;

			}
			else			// 未达成
			{
				m_uiSpriteButton.spriteName = "rect_weidacheng";
				m_uiSpriteButton.transform.parent.GetComponent<BoxCollider>().enabled = false;
			}
		}
 	}
	private void OnApplicationPause(bool pause)
	{
		DebugLog.Log("OnApplicationPause = " + pause);
		if (pause)
			return;
		
		if(m_pobjLoader != null)
			m_pobjLoader.Reload();
	}

	private void OnClickReceive()
	{
		WWWForm form = new WWWForm();
		// Sends this row's type code and Id, and the reply goes to OnAckReceive.
		form.AddField("type" , m_strType );
		form.AddField("id", m_JsData["Id"].ToString());
		HttpClient.Instance.Request("shop.php?do=RecieveAward", form, OnAckReceive);
		UISystem.Instance.ShowLoading(gameObject);
	}

	private void OnAckReceive(Response res)
	{
		// Loading ends either way, and on failure the row is left unchanged.
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)	
		{
			return;
		}
		if (m_strType == "2")
		{
			//  等级奖励，刷新
			m_scriptInterface.Next();
		}
		else
		{
			m_uiSpriteButton.spriteName = "rect_yilingqu";
			m_uiSpriteButton.transform.parent.GetComponent<BoxCollider>().enabled = false;
		}
		UserData.Instance.RequestUserInfo();
	}

	private void OnClickImg()
	{
		// Only card ("1") and rune ("2") types open a details view; a click on any other type does
		// nothing.
		if (m_JsData["WelfareType"].ToString() == "1")
		{
			CardInfo cardInfo = CardDataBase.Instance.GetCardForID(m_JsData["WelfareId"].ToString());
			if (cardInfo == null)
			{
				return ;
			}
			TiptopCardDetails.CreateBaseCardID(cardInfo.CardId);
		}
		else if (m_JsData["WelfareType"].ToString() == "2")
		{
			RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(m_JsData["WelfareId"].ToString());
			if (runeInfo == null)
			{
				return ;
			}
			TiptopCardDetails.CreateBaseRuneID(runeInfo.RuneId);
		}
	}
}
