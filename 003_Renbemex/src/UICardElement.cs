/*
 * Displays one card tile in a list: its frame, name, level, attack, HP, cost, stars and image,
 * plus a selection marker. setCard either resolves a user card id to its CardInfo or takes the
 * CardInfo directly, fills the labels from the arrays at the given level, and loads the image
 * asynchronously through a stored loader that is reloaded when the app resumes. A click hides the
 * details view and asks the equip delegate whether to toggle selection. If the delegate agrees,
 * the tile flips its marker and sends OnEquipElement upwards; OnClickCard is sent upwards on every
 * click. OnGUIUpCardEquip and OnGUIDownCardEquip set the marker directly for a matching id.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICardElement : MonoBehaviour
{
	public UISprite m_uisprCardBackground;
	public UITexture m_uitexCardTex;
	public UILabel m_labelAttack;
	public UILabel m_labelCost;
	public UILabel m_labelHP;
	public UILabel m_labelLevel;
    public UILabel m_labName;
	public StarNumManager m_StarNumManager;
	public UISprite m_uisprIsSelect;
	
	/// <summary>
	/// The id given to setCard. It is returned by ID and passed to the equip delegate and in
	/// OnEquipElement.
	/// </summary>
	private string m_n32ID;
	private int m_n32Index;
	private bool m_bIsSelect;
    /// <summary>
    /// Trigger transforms keyed by id. SetCardTrigger adds or replaces an entry, and a call with a
    /// null transform removes it.
    /// </summary>
    private Dictionary<int, Transform> m_dictTrigger = new Dictionary<int, Transform>();
	
	private Transform m_TrsCardTrigger;
	
	private Vector2 m_vecCenterPos = Vector2.zero;
	private Vector2 m_vecCenterSize = Vector2.zero;
    private float m_n32MaxXLength;
	private Bounds m_bounds;
	
	private Vector2 m_vecBaseXY = Vector2.zero;
	public Vector2 m_vecToXY = Vector2.zero ;
	public Vector2 m_vecAddXY = new Vector2( 10f, 0f );

    public OnGUIClickCardEquip m_OnGUIClickCardEquip;
    public OnGUISeeDetails m_OnGUISeeDetails;

	/// <summary>
	/// Scale restored when the trigger with id 0 is removed.
	/// </summary>
	private Vector3 m_vecBaseScale = new Vector3( 0.5f, 0.5f, 1f );
	public Vector3 m_vcAddScale = new Vector3( 0.5f, 0.5f, 0f ) ;
	public Vector3 m_vcToScale  = Vector3.one;

	public CardLoop.CardLoopIWrapper m_CardLoopIWrapper;
    private ResourceSystem.Loader m_pobjLoader;

	public string ID
	{
		get{
			return m_n32ID;
		}
	}
	
	/// <summary>
	/// Receives the id and the requested new state, and returns whether that state is accepted.
	/// OnClick flips the selection only on true.
	/// </summary>
	public delegate bool OnGUIClickCardEquip( string id, bool isEquip );
	public delegate void OnGUISeeDetails( bool bShow );
	
	public void setCard( string id, int level, bool isSelect )//默认后参数为false，基础查卡牌
	{
        setCard(id, level, isSelect, false);
    }
    public void setCard(string id, int level, bool isSelect, bool bEvolution)
    {
        // Lookup order is Cards, with CardGroup tried only when Cards is null. So while Cards
        // exists, a card that is only in CardGroup is not found.
        UserCardInfo userCardInfo = null;
        //在用户数据里面查找
        if (UserData.Instance.Cards != null)
        {
            userCardInfo = UserData.Instance.Cards.GetUserCardInfo(id);
        }
        else if (UserData.Instance.CardGroup != null)
        {
            userCardInfo = UserData.Instance.CardGroup.GetUserCardInfo(id);
        }
        if (userCardInfo == null)
        {
            DebugLog.LogError("usercardInfo == null---: " + id);
        }
        // If the lookup found nothing, the tile is shown empty as for an unknown card.
        CardInfo cardInfo = userCardInfo == null ? null : CardDataBase.Instance.GetCardForID(userCardInfo.CardId);
        m_n32ID = id;
        if (cardInfo == null)
        {
            //params error
            m_uisprCardBackground.spriteName = null;
            m_labName.text = string.Empty;
            m_labelLevel.text = "0";
            m_labelAttack.text = "0";
            m_labelHP.text = "0";
            m_labelCost.text = "0";
            m_StarNumManager.setStarNum(0);
            m_uisprIsSelect.gameObject.SetActive(isSelect);
            m_bIsSelect = isSelect;

            m_uitexCardTex.mainTexture = null;

            return;
        }

        // Passing bEvolution true forces the evolved frame and EvoCost; false falls back to the
        // user card's own Evolution flag. level indexes AttackArray and HpArray directly and must
        // be a valid index; for example, level 5 reads AttackArray[5].
        m_uisprCardBackground.spriteName = CardDataBase.GetCardFrameMiddle(cardInfo.Race, bEvolution ? bEvolution : userCardInfo.Evolution);
        m_labName.text = cardInfo.CardName;
        m_labelLevel.text = level.ToString();
        m_labelAttack.text =  cardInfo.AttackArray[level].ToString( );
        m_labelHP.text = cardInfo.HpArray[level].ToString();
        if (bEvolution ? bEvolution : userCardInfo.Evolution)
        {
            m_labelCost.text = cardInfo.EvoCost.ToString();
        }
        else
        {
            m_labelCost.text = cardInfo.Cost.ToString();
        }
        m_StarNumManager.setStarNum(cardInfo.Star);
        m_uisprIsSelect.gameObject.SetActive(isSelect);
        m_bIsSelect = isSelect;

        // Copies the wrapper from the parent's CardLoop when the parent has one; otherwise the
        // earlier value is kept.
        CardLoop cardLoop = this.transform.parent.GetComponent<CardLoop>();
        if (cardLoop != null)
        {
            this.m_CardLoopIWrapper = cardLoop.m_CardLoopIWrapper;
        }

        // The image arrives later through the callback. The loader is kept in m_pobjLoader so that
        // OnApplicationPause can reload it after a resume.
        ResourceSystem.Load(Common.GetCardImgPath(cardInfo.CardId), ref m_pobjLoader, true, delegate(Object asset)
        {
            this.m_uitexCardTex.mainTexture = asset as Texture;
        });
    }


    /// <summary>
    /// Variant for callers that already hold the CardInfo. It does no user data lookup, and always
    /// uses the non-evolved frame and the base Cost.
    /// </summary>
    public void setCard(string userCardid, int level, bool isSelect, CardInfo cardInfo)
    {
        
        m_n32ID = userCardid;
        if (cardInfo == null)
        {
            //params error
            m_uisprCardBackground.spriteName = null;
            m_labName.text = string.Empty;
            m_labelLevel.text = "0";
            m_labelAttack.text = "0";
            m_labelHP.text = "0";
            m_labelCost.text = "0";
            m_StarNumManager.setStarNum(0);
            m_uisprIsSelect.gameObject.SetActive(isSelect);
            m_bIsSelect = isSelect;

            m_uitexCardTex.mainTexture = null;

            return;
        }

        m_uisprCardBackground.spriteName = CardDataBase.GetCardFrameMiddle(cardInfo.Race,false);
        m_labName.text = cardInfo.CardName;
        m_labelLevel.text = level.ToString();
        m_labelAttack.text = cardInfo.AttackArray[level].ToString();
        m_labelHP.text = cardInfo.HpArray[level].ToString();
        m_labelCost.text = cardInfo.Cost.ToString();
        m_StarNumManager.setStarNum(cardInfo.Star);
        m_uisprIsSelect.gameObject.SetActive(isSelect);
        m_bIsSelect = isSelect;

        CardLoop cardLoop = this.transform.parent.GetComponent<CardLoop>();
        if (cardLoop != null)
        {
            this.m_CardLoopIWrapper = cardLoop.m_CardLoopIWrapper;
        }

        ResourceSystem.Load(Common.GetCardImgPath(cardInfo.CardId), ref m_pobjLoader, true, delegate(Object asset)
        {
            this.m_uitexCardTex.mainTexture = asset as Texture;
        });
    }


    /// <summary>
    /// Only a resume (pause false) acts, reloading the last image load if there was one.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
        {
            return;
        }

        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }
    public void CleanTrigger()
    {
        m_dictTrigger.Clear();
    }


    /// <summary>
    /// A null transform removes the entry for id, and removing id 0 also resets the scale to
    /// m_vecBaseScale. A non-null transform overwrites any entry for the same id.
    /// </summary>
    public void SetCardTrigger(Transform cardtrigger, bool chgPos, int id)
    {
        if (cardtrigger == null)
        {
            if (m_dictTrigger.ContainsKey(id))
            {
                if (id == 0)
                {
                    this.transform.localScale = m_vecBaseScale;
                }
                m_dictTrigger.Remove(id);
            }
        }
        else
        {
            m_dictTrigger[id] = cardtrigger;
        }
    }

    /// <summary>
    /// The delegate is asked with the opposite of the current state. If it accepts, OnEquipElement
    /// is sent with the default options, so an ancestor must handle it, whereas OnClickCard allows
    /// no receiver.
    /// </summary>
    void OnClick()
    {
        if (m_OnGUISeeDetails != null)
        {
            m_OnGUISeeDetails(false);
        }
        if (m_OnGUIClickCardEquip != null && m_OnGUIClickCardEquip(ID, !m_bIsSelect))
        {
            m_bIsSelect = !m_bIsSelect;
            m_uisprIsSelect.gameObject.SetActive(m_bIsSelect);
            CardLoop.EquipStruct equip = new CardLoop.EquipStruct();
            equip.id = this.m_n32ID;
            equip.equip = this.m_bIsSelect;

            this.SendMessageUpwards("OnEquipElement",equip);
        }

        this.SendMessageUpwards("OnClickCard", this.transform, SendMessageOptions.DontRequireReceiver);
    }

    void OnPress(bool pressed)
    {
    }

	/// <summary>
	/// Dragging hides the details view just as a click does, but leaves the selection unchanged.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
	    if (m_OnGUISeeDetails != null)
        {
            m_OnGUISeeDetails(false);
        }
    }
	// 装备时回调
	private void OnGUIUpCardEquip( string id )
	{
		// Any id may arrive. Only a matching tile changes its marker, and it calls no delegate and
		// sends no message.
		if ( id.Equals ( m_n32ID ) )
		{
			m_bIsSelect = true;
			m_uisprIsSelect.gameObject.SetActive( m_bIsSelect );
		}
	}
	
	// 卸装备时回调
	private void OnGUIDownCardEquip( string id )
	{
		if ( id.Equals ( m_n32ID ) )
		{
			m_bIsSelect = false;
			m_uisprIsSelect.gameObject.SetActive( m_bIsSelect );
		}
	}
}
