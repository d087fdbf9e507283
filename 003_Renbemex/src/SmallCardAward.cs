/*
 * Card head thumbnail for an award cell. Init looks up the card by its ID, shows its star count,
 * and loads the head texture through a callback. The loader is kept so the texture can be reloaded
 * when the app resumes.
 */
using UnityEngine;

public class SmallCardAward : MonoBehaviour {
	
	public GameObject m_objCardHead;			// 武将头像
	public GameObject m_objCardHeadMsg;			// 头像信息，星星信息
	public UITexture m_uitexCardTex;
	public StarNumManager m_StarNumManager;
	private string m_strID;
	private ResourceSystem.Loader m_pobjLoader;

	public void Init(string id)
	{
		CardInfo cardInfo = CardDataBase.Instance.GetCardForID(id);
		if (cardInfo == null)
		{
			// An unknown ID leaves both the stars and the texture hidden.
			return ;
		}
		m_StarNumManager.setStarNum(cardInfo.Star);
		m_StarNumManager.gameObject.SetActive(true);
		
		ResourceSystem.Load(Common.GetCardHeadPath(cardInfo.CardId), ref m_pobjLoader, delegate(Object texture) 
		{
		    m_uitexCardTex.mainTexture = texture as Texture;
		    m_uitexCardTex.gameObject.SetActive(true);
		    if (texture == null)
			    DebugLog.LogWarning("lost res---: " + Common.GetCardHeadPath(cardInfo.CardId));
		});
	}
	private void OnApplicationPause(bool pause)
	{
		DebugLog.Log("OnApplicationPause = " + pause);
		// Only a resume (pause false) triggers a reload.
		if (pause)
			return;
		
		if(m_pobjLoader != null)
			m_pobjLoader.Reload();
	}
}
