/*
 * A clickable slot that shows either a user card or a rune. SetCard or SetRune fills the name,
 * level and stars, loads an icon asynchronously through a shared loader, and records which kind
 * the slot holds and its ID. A click tells the object and its ancestors to remove that ID via
 * OnRemoveCard or OnRemoveRune, then destroys the slot. On resuming from pause the loader reloads
 * its asset.
 */
using UnityEngine;

/// <summary>
/// 猎鹰者卡牌
/// </summary>
public class PreyCardRune : MonoBehaviour {
    public StringIDLabel m_labelName;
    public UILabel m_labelLevel;
    public StarNumManager m_StarNumManager;
    public UITexture m_texIcon;
    private string m_strID;
    public UISprite m_UISprite1;
    public UISprite m_UISprite2;
    public UISprite m_UISprite3;

    /// <summary>
    /// This one loader is passed by ref to every load, so a later SetCard or SetRune reuses it; it
    /// is also what OnApplicationPause reloads.
    /// </summary>
    private ResourceSystem.Loader m_pobjLoader;
    /// <summary>
    /// Defaults to true, so a click before either setter has run sends OnRemoveCard with a null ID.
    /// </summary>
    private bool m_bIsCard = true;

    void Awake()
    {
        m_UISprite1.MakePixelPerfect();
        m_UISprite2.MakePixelPerfect();
        m_UISprite3.MakePixelPerfect();

        UIPanel panel = transform.GetComponent<UIPanel>();
        if (panel != null) {
            Destroy(panel);
        }
    }


	public void Init(LitJson.JsonData id)
	{
        // The JSON value is turned into text with ToString, and that text is used as the card ID.
        SetCard(id.ToString());
	}

    public void SetCard(string id)
    {
        // The kind flag is set even when the lookup fails; m_strID and the labels then keep their
        // earlier values, so a click reports the old ID as a card.
        m_bIsCard = true;
        UserCardInfo cardInfo = UserData.Instance.Cards.GetUserCardInfo(id);
        if (cardInfo != null)
        {
            m_strID = id;
            CardInfo cardData = Singleton<CardDataBase>.Instance.GetCardForID(cardInfo.CardId);
            m_labelName.text = cardData.CardName;
            m_labelLevel.text = cardInfo.Level.ToString();
            m_StarNumManager.setStarNum(cardData.Star);
			ResourceSystem.Load(Common.GetCardHeadPath(cardInfo.CardId), ref m_pobjLoader,
				delegate(Object asset) {
					m_texIcon.mainTexture = asset as Texture;
				});
        }
    }

    public void SetRune(string id)
    {
        m_bIsCard = false;
        UserRuneInfo runeInfo = UserData.Instance.Runes.GetUserRuneInfo(id);
        if (runeInfo != null)
        {
            m_strID = id;
            RuneInfo runeData = Singleton<RuneDataBase>.Instance.GetRuneForID(runeInfo.RuneId);
            m_labelName.text = runeData.RuneName;
            m_labelLevel.text = runeInfo.Level.ToString();
            m_StarNumManager.setStarNum(runeData.Star);
			ResourceSystem.Load(Common.GetRuneImgPath(runeInfo.RuneId), ref m_pobjLoader,
				delegate(Object asset) {
					m_texIcon.mainTexture = asset as Texture;
				});
        }
    }
	
	void OnApplicationPause( bool pause )
	{
		DebugLog.Log("OnApplicationPause = " + pause);
		// Only resuming (pause false) triggers a reload, and a null loader means nothing has been
		// loaded yet.
		if( pause == false )
		{
			if (m_pobjLoader != null){
			m_pobjLoader.Reload();
			}
		}
	}

    void OnClick()
    {
        if (m_bIsCard)
        {
            // SendMessageUpwards calls the named method on this object and on each ancestor that
            // defines it.
            gameObject.SendMessageUpwards("OnRemoveCard", m_strID);
        }
        else
        {
            gameObject.SendMessageUpwards("OnRemoveRune", m_strID);
        }
        // Detaching first takes the slot out of its parent at once, since Destroy only takes
        // effect at the end of the frame.
        transform.parent = null;
        Destroy(gameObject);
    }
}
