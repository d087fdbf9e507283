/*
 * A single card slot in a card-group screen, shown as locked, empty, or holding a user card.
 * setLock puts the slot into its empty state. setCardID fills the slot: it looks up the player's
 * copy of the card, then the card's static definition, and writes name, level, stats and stars.
 * The card image loads asynchronously through one loader handle, and that load is reloaded when
 * the application resumes. Clicking a filled slot opens a detail dialog, and its first button
 * sends OnGUIShowGroupSet up the hierarchy.
 */
using UnityEngine;


public class UICardGroupElement : MonoBehaviour
{
    public UISprite m_uisprCardBackground;
    public GameObject m_objCardLock;
    public GameObject m_objCardLock_sprite;
    public GameObject m_objCardUnLock;
    public UITexture m_uitexCardTex;
    public UILabel m_labelNextLevel;
    public StarNumManager m_StarNumManager;
    public StringIDLabel m_labelName;
    public UILabel m_labelAttack;
    public UILabel m_labelHP;
    public UILabel m_labelLevel;

    /// <summary>
    /// Stays -1 until the owning list assigns the slot's index.
    /// </summary>
    private int m_n32Pos = -1;

    private string m_n32ID;
    private bool m_bEquipRune = false;
    /// <summary>
    /// Starts true, so the first setCardID call runs setLock(false) to clear the slot before
    /// filling it.
    /// </summary>
    private bool m_bIsLock = true;
    /// <summary>
    /// Passed by ref to ResourceSystem.Load so one handle is reused for every image load and can be
    /// reloaded on resume.
    /// </summary>
    private ResourceSystem.Loader m_pobjLoader;

    /// <summary>
    /// Shows the lock container and hides the card view in both cases. The lock sprite is visible
    /// only when bLock is true, so setLock(false) gives an empty, unlocked slot. The card ID and
    /// equip flag are cleared either way.
    /// </summary>
    public void setLock(bool bLock)
    {
        m_bIsLock = bLock;
        m_objCardLock.SetActive(true);
        m_objCardUnLock.SetActive(false);
        m_labelNextLevel.gameObject.SetActive(false);
        m_objCardLock_sprite.SetActive(m_bIsLock);
        m_bEquipRune = false;
        m_n32ID = null;
    }
    public void SetNextLevel(int level)
    {
        m_labelNextLevel.gameObject.SetActive(true);
        m_labelNextLevel.text = "Lv." + level;
    }
    /// <summary>
    /// A null or empty id empties the slot the same way setLock(false) does, but leaves the lock
    /// flag as it is. Any other id marks the slot equipped before the lookups run.
    /// </summary>
    public void setCardID(string id)
    {
        if (m_bIsLock)
        {
            setLock(false);
        }
        if (string.IsNullOrEmpty(id))
        {
            m_objCardLock.SetActive(true);
            m_objCardUnLock.SetActive(false);
            m_labelNextLevel.gameObject.SetActive(false);
            m_objCardLock_sprite.SetActive(false);
            m_bEquipRune = false;
            m_n32ID = null;
            return;
        }
        m_objCardLock.SetActive(false);
        m_objCardUnLock.SetActive(true);
        m_bEquipRune = true;
        m_n32ID = id;

        // When no user card is found, the error is logged and the slot is left empty.
        UserCardInfo usrcard = UserData.Instance.CardGroup.GetUserCardInfo(m_n32ID.ToString());
        if (usrcard == null)
        {
            DebugLog.LogError("usercardInfo == null---: " + m_n32ID.ToString());
            // The call with null takes the empty branch above, undoing the equip flag and ID that
            // were just set.
            setCardID(null);
            return;
        }
        CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(usrcard.CardId);
        if (card != null)
        {
            m_uisprCardBackground.spriteName = CardDataBase.GetCardFrameSmall(card.Race, usrcard.Evolution);
            m_labelName.text = card.CardName;
            m_labelLevel.text = "Lv." + usrcard.Level;
            // The stat arrays are indexed directly by the card's level, so a level 3 card shows
            // AttackArray[3] and HpArray[3].
            m_labelAttack.text = "AT:" + card.AttackArray[usrcard.Level];
            m_labelHP.text = "HP:" + card.HpArray[usrcard.Level];
            m_StarNumManager.setStarNum(card.Star);
            // The texture is assigned when the asset arrives; if the asset is not a Texture, the
            // cast yields null.
            ResourceSystem.Load(Common.GetCardImgPath(card.CardId), ref m_pobjLoader, delegate(Object asset)
            {
                m_uitexCardTex.mainTexture = asset as Texture;
            });
        }
        else
        {
            Debug.LogWarning("cardInfo not find : " + usrcard.CardId);
            m_uisprCardBackground.spriteName = null;
            m_uitexCardTex.mainTexture = null;
            m_labelName.text = string.Empty;
            m_labelLevel.text = "0";
            m_labelAttack.text = "0";
            m_labelHP.text = "0";
            m_StarNumManager.setStarNum(0);
        }
    }
    /// <summary>
    /// Only a resume (pause false) reloads the last image request, and only if one was made.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }
    public string CardID
    {
        get { return m_n32ID; }
    }
    public int Pos
    {
        set { m_n32Pos = value; }
        get { return m_n32Pos; }
    }
    public bool IsEquipRune
    {
        get { return m_bEquipRune; }
    }
	public bool IsLock
	{
		get { return m_bIsLock; }
	}

    void OnClick()
    {
        // Empty slots ignore clicks.
        if (!string.IsNullOrEmpty(m_n32ID))
        {
            TiptopCardDetails.CreateCardID(m_n32ID, "round_peizhikapai", "round_queding", delegate(string id, int btnid)
            {
                // Button id 0 sends OnGUIShowGroupSet to this object and its ancestors.
                if (btnid == 0)
                {
                    SendMessageUpwards("OnGUIShowGroupSet");
                }
            });
        }
    }
}
