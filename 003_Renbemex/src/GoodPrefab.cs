/*
 * One goods cell of the exchange panel, filled from a JSON entry with a point hint, count and card
 * head picture; tapping the picture opens the card details.
 */
using UnityEngine;
using LitJson;

public class GoodPrefab : MonoBehaviour {

	public StringIDLabel m_strlabelHint;
	public UILabel	m_labelCount;
	public UITexture m_tex;
	string cardid;
	
	/// <summary>
	/// Returns false for an unknown card ID, still filling the hint and count but loading no
	/// picture.
	/// </summary>
	public bool Init(JsonData data)
	{
		cardid = data["cardId"].ToString();
		CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(data["cardId"].ToString());
		if (card == null)
		{
			DebugLog.LogError("don't find Card  " + data["cardId"].ToString());

			m_strlabelHint.text = "1="+data["point"].ToString()+"Point";
			m_labelCount.text = data["num"].ToString();
			return false;
		}
		
		m_strlabelHint.text = "1"+card.CardName+"="+data["point"].ToString()+"Point";
		m_labelCount.text = data["num"].ToString();
		ResourceSystem.Load(Common.GetCardHeadPath(card.CardId), (Object asset) =>
		{
			m_tex.mainTexture = asset as Texture;
		});
		return true;
	}
	
	/// <summary>
	/// Called after an exchange so the cell shows a count of 0.
	/// </summary>
	public void Clear()
	{
		m_labelCount.text = "0";
	}
	
	void OnClickTex()
	{
		CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(cardid);
		if (card == null)
			return;

		TiptopCardDetails.CreateBaseCardID(card.CardId);
	}
}
