/*
 * One cell of the avatar picker. Init shows either the default head, when the card is null, or a
 * race icon for a card; Active later swaps in the card's own head texture. A click forwards the
 * stored id to Menu_SetInterface.Select on the object given to Init.
 */
using UnityEngine;

public class HeaderPrefab : MonoBehaviour {
    public UITexture m_uitexCardTex = null;
    public UISprite m_uiHeaderSprite = null;
	ResourceSystem.Loader m_pobjLoader	= null;
    private GameObject m_objMenuSetInterface = null;
    /// <summary>
    /// Stays empty for race-icon cells until Active runs, so clicks on those cells do nothing.
    /// </summary>
    private string m_strID = string.Empty;

    public void Init(GameObject obj, CardInfo cardInfo)
    {
        m_objMenuSetInterface = obj;
        if (cardInfo == null)
        {
            m_strID = "0";
            ResourceSystem.Load(Common.GetCardHeadPath("0", UserData.Instance.Info.Sex + ""), ref m_pobjLoader, asset =>
            {
                m_uitexCardTex.mainTexture = asset as Texture;
            });
            m_uitexCardTex.gameObject.SetActive(true);
        }
        else
        {
            // Races "1" to "4" each choose a sprite; any other value keeps the prefab's sprite
            // name but still shows it.
            if (cardInfo.Race == "1")
                m_uiHeaderSprite.spriteName = "icon_wangguo.jpg";
            else if (cardInfo.Race == "2")
                m_uiHeaderSprite.spriteName = "icon_senlin.jpg";
            else if (cardInfo.Race == "3")
                m_uiHeaderSprite.spriteName = "icon_manhuan.jpg";
            else if (cardInfo.Race == "4")
                m_uiHeaderSprite.spriteName = "icon_diyu.jpg";
            m_uiHeaderSprite.gameObject.SetActive(true);
        }
    }

	void OnApplicationPause(bool pause)
	{
		DebugLog.Log("OnApplicationPause = " + pause);
		// Reloads the head texture only on resume, not when pausing.
		if (pause)
			return;
		if (m_pobjLoader != null) 
		{
			m_pobjLoader.Reload();
		}
	}

    public void Active(CardInfo info)
    {
        m_strID = info.CardId;
        ResourceSystem.Load(Common.GetCardHeadPath(info.CardId), ref m_pobjLoader, asset =>
        {
            m_uitexCardTex.mainTexture = asset as Texture;
        });
        m_uitexCardTex.gameObject.SetActive(true);
        m_uiHeaderSprite.gameObject.SetActive(false);
    }

    void OnClickHeader()
    {
        if (m_strID == string.Empty)
            return;
        m_objMenuSetInterface.GetComponent<Menu_SetInterface>().Select(m_strID);
    }
}
