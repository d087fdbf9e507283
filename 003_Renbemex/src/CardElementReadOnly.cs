/*
 * Displays one card slot of a read-only card group. A slot is either locked, unlocked but empty,
 * or filled with a card whose frame, name, level, attack, HP, stars and picture come from its
 * CardDataBase entry. setLock returns the slot to its empty layout and clears the card ids.
 * setCardID fills the slot, and on a locked slot it first runs setLock(false). The level string is
 * parsed and used as an index into the card's attack, HP and exp arrays. Clicking a filled slot
 * opens a detail popup for the card at that level.
 */
using UnityEngine;

public class CardElementReadOnly : MonoBehaviour
{
	public UISprite m_uisprCardBackground;
	
    public GameObject m_objCardLock;
    public GameObject m_objCardLock_sprite;
    public GameObject m_objCardUnLock;
    
    public UITexture m_uitexCardTex;
   
    public UILabel m_labelNextLevel;
   
    public StarNumManager m_StarNumManager;
    
    public UILabel m_labelName;
    public UILabel m_labelAttack;
    public UILabel m_labelHP;
    public UILabel m_labelLevel;

    /// <summary>
    /// Stays -1 until an owner such as CardGroupReadOnly assigns the slot's index.
    /// </summary>
    int m_n32Pos = -1;
    string m_n32UserCardId;
    string m_n32Cardid;
	string m_strCardidLevel;
    /// <summary>
    /// Slots start locked; CardGroupReadOnly unlocks them through setLock(false).
    /// </summary>
    bool m_bIsLock = true;
    /// <summary>
    /// True only from a setCardID with a non-empty id until the next setLock or empty setCardID.
    /// </summary>
    bool m_bEquip;

    /// <summary>
    /// Filled by ResourceSystem.Load through ref and kept so OnApplicationPause can reload the
    /// picture.
    /// </summary>
    ResourceSystem.Loader m_pobjLoader;

    public string CardID
    {
        get
        {
            return m_n32Cardid;
        }
    }

    public int Pos
    {
        get
        {
            return m_n32Pos;
        }
        set
        {
            m_n32Pos = value;
        }
    }

    public bool IsEquip
    {
        get
        {
            return m_bEquip;
        }
    }

    public bool IsLock
    {
        get
        {
            return m_bIsLock;
        }
    }

    /// <summary>
    /// Only the lock sprite follows bLock, so an unlocked empty slot shows the lock frame without
    /// its lock sprite. m_strCardidLevel is left as it was.
    /// </summary>
    public void setLock(bool bLock)
    {
        m_bIsLock = bLock;

        m_objCardLock.SetActive(true);
        m_objCardUnLock.SetActive(false);
        m_labelNextLevel.gameObject.SetActive(false);
        m_objCardLock_sprite.SetActive(m_bIsLock);
        m_bEquip = false;
		m_n32UserCardId = null;
		m_n32Cardid = null;
    }

    public void SetNextLevel(int level)
    {
        m_labelNextLevel.gameObject.SetActive(true);
        // For example, 5 shows "Lv.5"; the next setLock hides the label again.
        m_labelNextLevel.text = "Lv." + level.ToString();
    }

    public void setCardID(string cardid, string level)
    {
        if (m_bIsLock)
        {
            // setLock(false) also clears the ids, which the steps below overwrite.
            setLock(false);
        }

		// A null or empty id leaves the slot unlocked and empty with IsEquip false, so a later
		// EquipCard can still fill it.
		if (string.IsNullOrEmpty(cardid))
		{
			m_objCardLock.SetActive(true);
	        m_objCardUnLock.SetActive(false);
	        m_labelNextLevel.gameObject.SetActive(false);
	        m_objCardLock_sprite.SetActive(false);
	        m_bEquip = false;
			m_n32Cardid = null;
			return;
		}

        // Kept as a string for OnClick, which parses it again.
        m_strCardidLevel = level;

        m_objCardLock.SetActive(false);
        m_objCardUnLock.SetActive(true);
        m_bEquip = true;
        m_n32Cardid = cardid;

        CardInfo pobjCardInfo = Singleton<CardDataBase>.Instance.GetCardForID(cardid);

		m_uisprCardBackground.spriteName = CardDataBase.GetCardFrameSmall(pobjCardInfo.Race, false);

        m_labelName.text = pobjCardInfo.CardName;
        
        m_labelLevel.text = "Lv." + level;
        // The level string is the array index: "3" reads AttackArray[3]. A non-numeric string
        // makes Int32.Parse throw a FormatException.
        m_labelAttack.text = "AT:" + pobjCardInfo.AttackArray[System.Int32.Parse(level)].ToString();
        m_labelHP.text = "HP:" + pobjCardInfo.HpArray[System.Int32.Parse(level)].ToString();

        m_StarNumManager.setStarNum(pobjCardInfo.Star);

        // The texture is set in the callback, whenever the loader delivers it.
        ResourceSystem.Load(Common.GetCardImgPath(pobjCardInfo.CardId), ref m_pobjLoader, delegate(UnityEngine.Object asset) 
        {
            m_uitexCardTex.mainTexture = asset as Texture;
        } );
    }

    /// <summary>
    /// Only a resume (pause false) reloads the picture. A slot that never loaded has no loader and
    /// does nothing.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);

        if (pause == true)
        {
            return;
        }

        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }
	
	void OnClick()
	{
		// Only a filled slot opens details. The level stored by the last setCardID indexes
		// ExpArray in the same way as the stats.
		if(!string.IsNullOrEmpty(m_n32Cardid))
		{
			CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(m_n32Cardid);
            TiptopCardDetails.CreateBaseCardID(m_n32Cardid, System.Int32.Parse(m_strCardidLevel), info.ExpArray[System.Int32.Parse(m_strCardidLevel)], null, null, null, true);
		}
	}
}
