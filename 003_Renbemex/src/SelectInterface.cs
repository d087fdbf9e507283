/*
 * Runs a Unity screen where the player picks cards or runes for a strengthening operation: either
 * one target (eCard, eRune) or a set of materials (eCardMaterial, eRuneMaterial). Init stores the
 * StrengthenOpData and mode, sets up the checkbox labels and requests the user's cards or runes.
 * The reply handlers then apply the sort type and fill the CardLoop grid. Selection, sort, star,
 * race and property choices all live in the m_StrengthenOpData field and are changed in place.
 * Every filter or sort change goes through ReShowCardsRunes, which rebuilds the grid from UserData
 * through the filter methods. Grid taps come back through OnSelectCardEquip, and finished drags
 * come back through OnDragFinished, which shows the experience bar.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The mode is fixed by each Init call. m_bIsEditCards then picks between the card branch and the
/// rune branch in nearly every handler.
/// </summary>
public class SelectInterface : MonoBehaviour {
    public delegate void OnSelectInterfaceEnd(StrengthenOpData data);
	/// <summary>
	/// Holds one element per shown card or rune. Its SelectCardObj is the current element that
	/// OnDragFinished and OnGUIClickDefDetails read.
	/// </summary>
	public CardLoop m_parentGrid;
	public GameObject m_objCardElement;
	public GameObject m_objRuneElement;
	public GameObject m_objCardSeeDetails;
	public GameObject m_objCheckBox; 
	/// <summary>
	/// Select-all checkbox. Init hides it in the single-pick modes and for evolution or wash. Each
	/// filter change sets it back to unchecked.
	/// </summary>
	public UICheckbox m_AllSelect;
    public StringIDLabel m_StrIDCheckBox;
	/// <summary>
	/// The experience text and fill sprite are shown only while the grid has a current element.
	/// </summary>
	public UILabel m_labeExpNum;
	public UISprite m_uisprExpRed;
	/// <summary>
	/// Formatted by setSelectNum with a single argument, which is the picked count.
	/// </summary>
	public StringIDLabel m_SelectNum;
    public StringIDLabel m_StrIDSort;
	public StringIDLabel m_stringIDLab1;
	public StringIDLabel m_stringIDLab2;
	public StringIDLabel m_stringIDLab3;
	public StringIDLabel m_stringIDLab4;
	public StringIDLabel m_stringIDLab5;

    /// <summary>
    /// 界面获得的数据
    /// </summary>
    StrengthenOpData m_StrengthenOpData;
    /// <summary>
    /// When true, eCard lists only the card group's cards, and eCardMaterial hides cards above
    /// level 0.
    /// </summary>
    bool m_bShowEquipCard = false;    //显示为装备的卡片
    /// <summary>
    /// Rune counterpart of m_bShowEquipCard. It is read by setUserRunes for eRune and by isShowRune
    /// for eRuneMaterial.
    /// </summary>
    bool m_bShowEquipRune = false;   //显示为装备的符文
    /// <summary>
    /// Mirrors the select-all checkbox. OnCheckBox_OnlyEquip, the filter handlers and Init all
    /// reset it to false.
    /// </summary>
    bool m_bEquipAll = false;

    public enum InterfaceType
    {        
        eCard,          //进行选择的界面
        eCardMaterial,  //选择材料界面
        eRune,
        eRuneMaterial,
    };

    InterfaceType m_InterfaceType;
    OnSelectInterfaceEnd m_OnSelectInterfaceEnd = null;
    /// <summary>
    /// True for the two card modes and false for the two rune modes. Init sets it from msgType, and
    /// most handlers branch on it.
    /// </summary>
    bool m_bIsEditCards = true;

	// Use this for initialization
	void Awake () {
        // Only the fixed labels are set here. m_stringIDLab5 and m_StrIDCheckBox depend on the
        // mode, so Init sets them.
        m_StrIDSort.stringID = "排序";
		m_stringIDLab1.stringID = "查看详情";
		m_stringIDLab2.stringID = "已选择$0张";
		m_stringIDLab3.stringID = "仅显示在编卡牌";
		m_stringIDLab4.stringID = "单击选择/取消";

	}

	/// <summary>
	/// Marks the load as still running. The reply handlers call UISystem.Instance.OnLoadOK once the
	/// user data request answers.
	/// </summary>
	void OnLoad(UISystem.LoadOperation  op)
	{
		op.bInLoading = true;
	}


    /// <summary>
    /// 界面加载
    /// </summary>
    public void Init(StrengthenOpData opData, InterfaceType type, OnSelectInterfaceEnd callback)
    {
        // Clears any select-all state left from an earlier Init on this component before the new
        // mode is applied.
        m_bEquipAll = false;
        m_OnSelectInterfaceEnd = callback;

        m_InterfaceType = type ;
        m_StrengthenOpData = opData;
		// Keeps the details button hidden until setUserCards or setUserRunes has a non-empty list
		// and turns it back on.
		OnGUISeeDetails (false);
		// 0 means a card mode and 1 a rune mode. This value is broadcast to the children as is.
		int msgType = (m_InterfaceType == InterfaceType.eCard || m_InterfaceType == InterfaceType.eCardMaterial) ? 0 : 1;
		BroadcastMessage ("OnMsgType", msgType, SendMessageOptions.DontRequireReceiver);
        // Each finished drag on the grid refreshes the details button and the experience bar for
        // the element now current.
        m_parentGrid.onFinished = OnDragFinished;

        // Select-all is dropped where only one item may be picked. In eCard and eRune a pick
        // replaces the previous one. For evolution and wash, OnSelectCardEquip keeps a single
        // material card.
        if (m_InterfaceType == InterfaceType.eCard || m_InterfaceType == InterfaceType.eRune
            || opData.m_Type == StrengthenOpData.Type.eCardEvolution ||
            opData.m_Type == StrengthenOpData.Type.eCardWash)
        {
            //在编列表，没有全选操作
            m_AllSelect.gameObject.SetActive(false);
        }

        // In evolution and wash the card material list has no show-only checkbox. Rune materials
        // get the same label in both branches.
        if (opData.m_Type == StrengthenOpData.Type.eCardEvolution ||
            opData.m_Type == StrengthenOpData.Type.eCardWash)
        {
            if(m_InterfaceType == InterfaceType.eCardMaterial)
            {
                m_objCheckBox.SetActive(false);
            }
            else if (m_InterfaceType == InterfaceType.eRuneMaterial)
            {
                m_StrIDCheckBox.stringID = "select_showNotStrengRuneOnly";
            }
        }
        else
        {
            if (m_InterfaceType == InterfaceType.eCardMaterial)
            {
                m_StrIDCheckBox.stringID = "select_showNotStrengCardOnly";
            }
            else if (m_InterfaceType == InterfaceType.eRuneMaterial)
            {
                m_StrIDCheckBox.stringID = "select_showNotStrengRuneOnly";
            }
        }
        

		// The request answers later through OnGetUserCards or OnGetUserRunes, so the grid stays
		// empty until then. setSelectNum below already shows any selection carried in the op data.
		if (msgType == 0) {
			m_bIsEditCards = true;
			UserData.Instance.RequestUserCards ();
			m_stringIDLab5.stringID="卡牌";
		} else {
			m_bIsEditCards = false;
			UserData.Instance.RequestUserRunes ();
			m_stringIDLab5.stringID="符文";
		}

        setSelectNum();
    }

    /// <summary>
    /// Toggles the show-only filter. If select-all is on while the filter is being turned on, every
    /// item that passes star and race or property but fails the new isShowCard or isShowRune test
    /// is removed from the materials. This keeps items that vanish from view from staying selected.
    /// The grid is then rebuilt.
    /// </summary>
    void OnCheckBox_OnlyEquip(bool ck)
    {
        if (m_bIsEditCards)
        {
            // An unchanged value skips the pruning and the rebuild, but select-all is still
            // cleared at the end.
            if (m_bShowEquipCard != ck)
            {
                m_bShowEquipCard = ck;

                if (m_bShowEquipCard == true && m_bEquipAll == true)
                {
                    string[] szArr = null;
                    szArr = UserData.Instance.Cards.GetUserCardIDs();

                    for (int i = 0; i < szArr.Length; ++i)
                    {
                        UserCardInfo userinfo = UserData.Instance.Cards.GetUserCardInfo(szArr[i]);
                        // isShowCard already sees the new m_bShowEquipCard value set above, so
                        // this tests visibility under the filter being turned on.
                        if (isSelectStar(userinfo.CardId, true) && isSelectRace(userinfo.CardId)
                            && false == isShowCard(userinfo.UserCardId, userinfo.Level))
                        {
                            if (m_StrengthenOpData.m_strIDsMaterial.Contains(szArr[i]))
                                m_StrengthenOpData.m_strIDsMaterial.Remove(szArr[i]);
                        }
                    }

                }
                ReShowCardsRunes();
            }
        }
        else
        {
            if (m_bShowEquipRune != ck)
            {
                m_bShowEquipRune = ck;

                if (m_bShowEquipRune == true && m_bEquipAll == true)
                {
                    string[] szArr = null;
                    szArr = UserData.Instance.Runes.GetUserRuneIDs();

                    for (int i = 0; i < szArr.Length; ++i)
                    {
                        UserRuneInfo userinfo = UserData.Instance.Runes.GetUserRuneInfo(szArr[i]);
                        if (isSelectStar(userinfo.RuneId, false) && isSelectProperty(userinfo.RuneId)
                            && false == isShowRune(userinfo.UserRuneId, userinfo.Level))
                        {
                            if (m_StrengthenOpData.m_strIDsMaterial.Contains(szArr[i]))
                                m_StrengthenOpData.m_strIDsMaterial.Remove(szArr[i]);
                        }
                    }
                }
                ReShowCardsRunes();
            }
        }
        // Runs on every call, whatever the branch. For example, turning the filter off with
        // select-all checked keeps the picked materials but unchecks the box.
        m_bEquipAll = false;
        m_AllSelect.isChecked = false;
    }

    /// <summary>
    /// Applies select-all to the items currently shown, meaning those that pass star, race or
    /// property, and the show test. Checking adds each shown item that is not yet picked and passes
    /// isAllSelectCard or isAllSelectRune. Unchecking removes every shown item. A repeated value
    /// does nothing.
    /// </summary>
    void OnCheckBox_All(bool ck)
    {
        if (m_bEquipAll != ck)
        {
            m_bEquipAll = ck;

            if (m_bIsEditCards)
            {

                string[] szArr = null;
                szArr = UserData.Instance.Cards.GetUserCardIDs();

                for (int i = 0; i < szArr.Length; ++i)
                {
                    UserCardInfo userinfo = UserData.Instance.Cards.GetUserCardInfo(szArr[i]);
                    if (isSelectStar(userinfo.CardId, true) && isSelectRace(userinfo.CardId)
                        && true == isShowCard(userinfo.UserCardId, userinfo.Level))
                    {
                        if (m_bEquipAll)
                        {
                            // Cards also have to pass isAllSelectCard, so select-all skips level
                            // 5+ and 4-star+ cards; runes pass isAllSelectRune.
                            if (false == m_StrengthenOpData.m_strIDsMaterial.Contains(szArr[i])
                                && true == isAllSelectCard(userinfo.CardId, userinfo.Level))
                                m_StrengthenOpData.m_strIDsMaterial.Add(szArr[i]);
                        }
                        else
                        {
                            // Unchecking also drops shown items the player tapped one by one,
                            // because the removal does not tell them apart from ones added by
                            // select-all.
                            m_StrengthenOpData.m_strIDsMaterial.Remove(szArr[i]);
                        }
                    }
                }
            }
            else
            {
                string[] szArr = null;
                szArr = UserData.Instance.Runes.GetUserRuneIDs();

                for (int i = 0; i < szArr.Length; ++i)
                {
                    UserRuneInfo userinfo = UserData.Instance.Runes.GetUserRuneInfo(szArr[i]);
                    if (isSelectStar(userinfo.RuneId, false) && isSelectProperty(userinfo.RuneId)
                        && true == isShowRune(userinfo.UserRuneId, userinfo.Level))
                    {
                        if (m_bEquipAll)
                        {
                            if (false == m_StrengthenOpData.m_strIDsMaterial.Contains(szArr[i])
                                && true == isAllSelectRune(userinfo.RuneId, userinfo.Level))
                                m_StrengthenOpData.m_strIDsMaterial.Add(szArr[i]);
                        }
                        else
                        {
                            m_StrengthenOpData.m_strIDsMaterial.Remove(szArr[i]);
                        }
                    }
                }
            }
            // The rebuild lets each element pick up its new selected state through isInSelectCard
            // or isInSelectRune.
            ReShowCardsRunes();
        }
    }

    /// <summary>
    /// Reports the load as done first, so the loading state ends even on failure. On a network
    /// error or failed reply it goes back and stops. Otherwise it sorts and fills the grid on the
    /// next GameClient tick and then fires the guide event. OnGetUserRunes does the same work
    /// without the deferral.
    /// </summary>
    void  OnGetUserCards(Response ret)
    {
        UISystem.Instance.OnLoadOK(gameObject);
        if (ret.NetError || !ret.Success)
        {           
            UISystem.Instance.Backward(gameObject);

            return;
        }
        if (ret.Success)
        {
            GameClient.Instance.NextTick(delegate()
            {
                setCardSort();
                setUserCards();

                // Fired after the grid is filled, so the guide receives a wrapper whose elements
                // already exist.
                Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterSelectInterface, m_parentGrid.m_CardLoopIWrapper);
            });                        
        }
       
    }
    /// <summary>
    /// Rune reply handler. It follows the same failure path as OnGetUserCards, but it sorts and
    /// fills the grid within this call.
    /// </summary>
    void OnGetUserRunes(Response ret)
    {
        UISystem.Instance.OnLoadOK(gameObject);
        if (ret.NetError || !ret.Success)
        {
            UISystem.Instance.Backward(gameObject);

            return;
        }
        if (ret.Success)
        {
            setRuneSort();
            setUserRunes();

            Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterSelectInterface, m_parentGrid.m_CardLoopIWrapper);
        }
           
    }

    /// <summary>
    /// Fills the grid with cards. UserData returns IDs already ordered by the key set in
    /// setCardSort, and the direction is chosen here by walking the array. The Down types walk from
    /// index 0 to Length. Every other type walks from Length-1 down to -1. For example, four IDs
    /// with OrderByLevelUp visit 3, 2, 1, 0. An empty array makes Begin equal End in both
    /// directions, so the loop does nothing.
    /// </summary>
    void setUserCards()
    {
        string[] szArr = null;


        // Only eCard uses the card group list when show-only is on. Material modes always read the
        // full list and leave the filtering to isShowCard.
        if (m_InterfaceType == InterfaceType.eCard)
        {
            if (m_bShowEquipCard == false)
            {
                szArr = UserData.Instance.Cards.GetUserCardIDs();
            }
                
            else
            {
                szArr = UserData.Instance.CardGroup.GetUserCardIDs();
            }
        }
        else 
        {
            szArr = UserData.Instance.Cards.GetUserCardIDs();
        } 


        // OrderByGetTime is not a Down type, so get-time order is always walked from the last
        // index.
        bool bDown = m_StrengthenOpData.m_eCardSortType == Common.UICardSortType.OrderByAttackDown
            ||
            m_StrengthenOpData.m_eCardSortType == Common.UICardSortType.OrderByCostDown
            ||
            m_StrengthenOpData.m_eCardSortType == Common.UICardSortType.OrderByHpDown
            ||
            m_StrengthenOpData.m_eCardSortType == Common.UICardSortType.OrderByLevelDown;


        int n32Num = 0;
        int n32Begin = bDown ? 0 : szArr.Length - 1;
        int n32End = bDown ? szArr.Length : -1;

        // Registers the tap and details callbacks with the grid before any element is added.
        m_parentGrid.Init(OnSelectCardEquip, OnGUISeeDetails);
        while (n32Begin != n32End)
        {
            UserCardInfo userinfo = UserData.Instance.Cards.GetUserCardInfo(szArr[n32Begin]);
            // Star and race come from the card database entry. Mode rules come from isShowCard.
            // bSelect restores the picked mark from the op data.
            if (isSelectStar(userinfo.CardId, true) && isSelectRace(userinfo.CardId) && isShowCard(userinfo.UserCardId, userinfo.Level))
            {

                bool bSelect = isInSelectCard(userinfo.UserCardId);

                m_parentGrid.addCardElement(szArr[n32Begin], userinfo.Level, bSelect);

                ++n32Num;
            }
            if (bDown)
                ++n32Begin;
            else
                --n32Begin;
        }
        m_parentGrid.Recenter(true);
        // Tests the unfiltered source length, not how many elements passed the filters.
        if (szArr.Length != 0)
            OnGUISeeDetails(true);

        // Pushes the current star and race to the child filter buttons. With RequireReceiver,
        // Unity logs an error if no child handles the message.
        BroadcastMessage("OnGUIStar",m_StrengthenOpData.m_eCardStar, SendMessageOptions.RequireReceiver);
        BroadcastMessage("OnGUICardRace",m_StrengthenOpData.m_eCardRace, SendMessageOptions.RequireReceiver);
    }  

    /// <summary>
    /// Rune counterpart of setUserCards with the same walk. Only OrderByLevelDown and
    /// OrderByStarDown walk forward from index 0.
    /// </summary>
    void setUserRunes()
    {
        string[] szArr = null;

        // As with cards, the card group's rune list is used only in eRune with the show-only
        // filter on.
        if (m_InterfaceType == InterfaceType.eRune)
        {
            if (m_bShowEquipRune == false)
            {
                szArr = UserData.Instance.Runes.GetUserRuneIDs();
            }
            else
            {
                szArr = UserData.Instance.CardGroup.GetUserRuneIDs();
            }
        }
        else
        {
            szArr = UserData.Instance.Runes.GetUserRuneIDs();
        }

        bool bDown = m_StrengthenOpData.m_eRuneSortType == Common.UIRuneSortType.OrderByLevelDown ||
            m_StrengthenOpData.m_eRuneSortType == Common.UIRuneSortType.OrderByStarDown;

        int n32Num = 0;

        int n32Begin = bDown? 0 :szArr.Length - 1;
        int n32End = bDown ? szArr.Length : -1;

        m_parentGrid.Init(OnSelectCardEquip, OnGUISeeDetails);
        while (n32Begin != n32End)
        {

            UserRuneInfo userinfo = UserData.Instance.Runes.GetUserRuneInfo(szArr[n32Begin]);
            if (isSelectStar(userinfo.RuneId, false) && isSelectProperty(userinfo.RuneId) && isShowRune(userinfo.UserRuneId, userinfo.Level))
            {

                bool bSelect = isInSelectRune(userinfo.UserRuneId);

                m_parentGrid.addCardElement(szArr[n32Begin], userinfo.Level, bSelect);

                ++n32Num;
            }

            if (bDown)
                ++n32Begin;
            else
                --n32Begin;
        }
        m_parentGrid.Recenter(false);
        if (szArr.Length != 0)
            OnGUISeeDetails(true);

        BroadcastMessage("OnGUIStar", m_StrengthenOpData.m_eRuneStar, SendMessageOptions.RequireReceiver);
        BroadcastMessage("OnGUIRuneProperty", m_StrengthenOpData.m_eRuneProperty, SendMessageOptions.RequireReceiver);
    }

    /// <summary>
    /// Empties the grid and hides the details button. ReShowCardsRunes calls it before rebuilding.
    /// </summary>
    void ClearCardsRunes()
    {
        m_parentGrid.Clear();
        OnGUISeeDetails(false);
    }

    /// <summary>
    /// Callback from the grid when an element is toggled; isEquip tells whether it was marked or
    /// unmarked. In single-pick modes a new pick broadcasts a down message with the old ID so its
    /// element unmarks, and then the old ID is replaced. Unmarking clears the ID. Material modes
    /// add to or remove from the list. The result is always true, and the picked count is
    /// refreshed.
    /// </summary>
    public bool OnSelectCardEquip(string id, bool isEquip)
    {
        if (m_InterfaceType == InterfaceType.eCard)
        {
            if (isEquip)
            {
                if (!string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
                {
                    BroadcastMessage("OnGUIDownCardEquip", m_StrengthenOpData.m_strSelectID, SendMessageOptions.DontRequireReceiver);
                }
                m_StrengthenOpData.m_strSelectID = id;
            }
            else
            {
                m_StrengthenOpData.m_strSelectID = null;
            }
        }
        else if (m_InterfaceType == InterfaceType.eCardMaterial)
        {
            if (isEquip)
            {
                // Evolution and wash allow one material card. For example, with materials ["A"],
                // tapping B unmarks A, removes it and leaves ["B"].
                if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardEvolution ||
                    m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardWash)
                {
                    if (m_StrengthenOpData.m_strIDsMaterial.Count > 0)
                    {
                        BroadcastMessage("OnGUIDownCardEquip", m_StrengthenOpData.m_strIDsMaterial[0], SendMessageOptions.DontRequireReceiver);
                        m_StrengthenOpData.m_strIDsMaterial.Remove(m_StrengthenOpData.m_strIDsMaterial[0]);
                    }
                }

                m_StrengthenOpData.m_strIDsMaterial.Add(id);

            }
            else
            {
                m_StrengthenOpData.m_strIDsMaterial.Remove(id);
            }
        }
        else if (m_InterfaceType == InterfaceType.eRune)
        {
            if (isEquip)
            {
                if (!string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
                {
                    BroadcastMessage("OnGUIDownRuneEquip", m_StrengthenOpData.m_strSelectID, SendMessageOptions.DontRequireReceiver);
                }
                m_StrengthenOpData.m_strSelectID = id;
            }
            else
            {

                m_StrengthenOpData.m_strSelectID = null;
            }
        }
        else if (m_InterfaceType == InterfaceType.eRuneMaterial)
        {
            if (isEquip)
            {
                // Rune materials have no limit. The ID is appended as reported by the grid.
                m_StrengthenOpData.m_strIDsMaterial.Add(id);
            }
            else
            {
                m_StrengthenOpData.m_strIDsMaterial.Remove(id);
            }
        }       

        setSelectNum();

        return true;
    }

    /// <summary>
    /// With no current element it hides the details button and the experience widgets. Otherwise it
    /// shows progress within the current level, computed as (Exp - ExpArray[Level]) /
    /// (ExpArray[Level+1] - ExpArray[Level]). For example, ExpArray[3]=100, ExpArray[4]=250 and
    /// Exp=160 at level 3 give "60/150" and a fill of 0.4.
    /// </summary>
    void OnDragFinished()
    {
        if (m_parentGrid.SelectCardObj == null)
        {
            OnGUISeeDetails(false);
            m_labeExpNum.gameObject.SetActive(false);
            m_uisprExpRed.gameObject.SetActive(false);
            return;
        }
        OnGUISeeDetails(true);
        m_labeExpNum.gameObject.SetActive(true);
        m_uisprExpRed.gameObject.SetActive(true);

        if (m_bIsEditCards)
        {
            UICardElement uicard = m_parentGrid.SelectCardObj.GetComponent<UICardElement>();
            UserCardInfo userCardInfo = UserData.Instance.Cards.GetUserCardInfo(uicard.ID);
            CardInfo cardInfo = CardDataBase.Instance.GetCardForID(userCardInfo.CardId);
            // A card missing from the database shows an empty bar with "0/0" instead of reading
            // ExpArray.
            if (cardInfo == null)
            {
                DebugLog.LogWarning("CardId not find:" + userCardInfo.CardId.ToString());
                m_uisprExpRed.fillAmount = 0;
                m_labeExpNum.text = "0/0";
                return;
            }

            // Cards that are not evolved cap at m_cn32MaxLevel and evolved ones at
            // m_cn32MaxLevel2. ExpArray is read at Level+1 only below the matching cap.
            if (userCardInfo.Level >= CardInfo.m_cn32MaxLevel && !userCardInfo.Evolution)
            {
                m_uisprExpRed.fillAmount = 1.0f;
                m_labeExpNum.text = "max";
            }
            else if (userCardInfo.Level >= CardInfo.m_cn32MaxLevel2 && userCardInfo.Evolution)
            {
                m_uisprExpRed.fillAmount = 1.0f;
                m_labeExpNum.text = "max";
            }
            else
            {
                m_labeExpNum.text = (userCardInfo.Exp - cardInfo.ExpArray[userCardInfo.Level]).ToString() +
                    "/" +
                    (cardInfo.ExpArray[userCardInfo.Level + 1] - cardInfo.ExpArray[userCardInfo.Level]).ToString();
                m_uisprExpRed.fillAmount = ((float)(userCardInfo.Exp - cardInfo.ExpArray[userCardInfo.Level]))
                    / ((float)(cardInfo.ExpArray[userCardInfo.Level + 1] - cardInfo.ExpArray[userCardInfo.Level]));

            }


        }
        else
        {
            UIRuneElement uirune = m_parentGrid.SelectCardObj.GetComponent<UIRuneElement>();
            UserRuneInfo userRuneInfo = UserData.Instance.Runes.GetUserRuneInfo(uirune.ID);
            RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(userRuneInfo.RuneId);
            if (runeInfo == null)
            {
                DebugLog.LogWarning("RuneId not find:" + userRuneInfo.RuneId.ToString());
                m_uisprExpRed.fillAmount = 0;
                m_labeExpNum.text = "0/0";
                return;
            }
            //查详细经验
            if (userRuneInfo.Level + 1 >= RuneInfo.m_cn32MaxLevel)
            {
                m_uisprExpRed.fillAmount = 1.0f;
                m_labeExpNum.text = "max";
            }
            else
            {
                m_uisprExpRed.fillAmount = ((float)(userRuneInfo.Exp - runeInfo.ExpArray[userRuneInfo.Level]))
                    / ((float)(runeInfo.ExpArray[userRuneInfo.Level + 1] - runeInfo.ExpArray[userRuneInfo.Level]));
                m_labeExpNum.text = (userRuneInfo.Exp - runeInfo.ExpArray[userRuneInfo.Level]).ToString() +
                    "/" +
                    (runeInfo.ExpArray[userRuneInfo.Level + 1] - runeInfo.ExpArray[userRuneInfo.Level]).ToString();
            }
        }
    }

    /// <summary>
    /// Public, and handed to the grid in setUserCards and setUserRunes so the grid can toggle the
    /// details button itself.
    /// </summary>
    public void OnGUISeeDetails(bool bShow)
    {
        m_objCardSeeDetails.SetActive(bShow);
    }

    /// <summary>
    /// Opens the details popup for the current element. It does so only when the user-owned entry
    /// and its database entry both exist, and it passes the user-owned ID.
    /// </summary>
    void OnGUIClickDefDetails()
    {
        if (m_parentGrid.SelectCardObj)
        {

            if (m_bIsEditCards)
            {


                UICardElement uicard = m_parentGrid.SelectCardObj.GetComponent<UICardElement>();
                UserCardInfo userCardInfo = UserData.Instance.Cards.GetUserCardInfo(uicard.ID);
                if (userCardInfo == null)
                {
                    DebugLog.LogWarning("not find usercard...");
                }
                else
                {
                    CardInfo cardInfo = CardDataBase.Instance.GetCardForID(userCardInfo.CardId);
                    if (cardInfo != null)
                    {
                        TiptopCardDetails.CreateCardID(uicard.ID);
                    }
                }
            }
            else
            {
                UIRuneElement uirune = m_parentGrid.SelectCardObj.GetComponent<UIRuneElement>();
                UserRuneInfo userRuneInfo = UserData.Instance.Runes.GetUserRuneInfo(uirune.ID);
                if (userRuneInfo == null)
                {
                    DebugLog.LogWarning("not find usercard...");
                }
                else
                {
                    RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(userRuneInfo.RuneId);
                    if (runeInfo != null)
                    {
                        TiptopCardDetails.CreateRuneID(uirune.ID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only navigates back. Picks were written into the op data as each tap arrived, so nothing is
    /// committed here.
    /// </summary>
    void OnGUIClickOk()
    {
        UISystem.Instance.Backward(gameObject);
    }

    /// <summary>
    /// Builds the sort popup with the card or rune choices and marks the current type. The chosen
    /// value comes back as an int to OnClickCardSortElement or OnClickRuneSortElement.
    /// </summary>
    void OnGUIClickSoft()
    {
        UISystem.Instance.CreateMessageBox("CommonWindows/SelectGroup", delegate(GameObject layer)
        {
            SelectGroup selectGroup = layer.GetComponent<SelectGroup>();
            if (m_bIsEditCards)
            {
                selectGroup.AddElement("cardArrange_1", (int)Common.UICardSortType.OrderByGetTime);
                selectGroup.AddElement("cardArrange_6", (int)Common.UICardSortType.OrderByAttackUp);
                selectGroup.AddElement("cardArrange_7", (int)Common.UICardSortType.OrderByHpUp);
                selectGroup.AddElement("cardArrange_8", (int)Common.UICardSortType.OrderByLevelUp);
                selectGroup.AddElement("cardArrange_8_5", (int)Common.UICardSortType.OrderByCostUp);
                selectGroup.AddElement("cardArrange_9", (int)Common.UICardSortType.OrderByAttackDown);
                selectGroup.AddElement("cardArrange_10", (int)Common.UICardSortType.OrderByHpDown);
                selectGroup.AddElement("cardArrange_2", (int)Common.UICardSortType.OrderByLevelDown);
                selectGroup.AddElement("cardArrange_3", (int)Common.UICardSortType.OrderByCostDown);

                selectGroup.setSelectElement((int)m_StrengthenOpData.m_eCardSortType);
                selectGroup.ShowGroup(OnClickCardSortElement);
            }
            else
            {
                selectGroup.AddElement("cardArrange_1", (int)Common.UIRuneSortType.OrderByGetTime);
                selectGroup.AddElement("cardArrange_11", (int)Common.UIRuneSortType.OrderByStarUp);
                selectGroup.AddElement("cardArrange_12", (int)Common.UIRuneSortType.OrderByLevelUp);
                selectGroup.AddElement("cardArrange_4", (int)Common.UIRuneSortType.OrderByStarDown);
                selectGroup.AddElement("cardArrange_5", (int)Common.UIRuneSortType.OrderByLevelDown);
                selectGroup.setSelectElement((int)m_StrengthenOpData.m_eRuneSortType);
                selectGroup.ShowGroup(OnClickRuneSortElement);               
            }
        }
        );
    }

    /// <summary>
    /// setCardSort must run before ReShowCardsRunes so that UserData's lists are re-sorted before
    /// setUserCards reads them.
    /// </summary>
    void OnClickCardSortElement(int  id)
    {
        if (m_bIsEditCards)
        {
            m_StrengthenOpData.m_eCardSortType = (Common.UICardSortType)id;
            setCardSort();
            ReShowCardsRunes();
        }
    }

    /// <summary>
    /// Maps each Up/Down pair to one UserData sort key and applies it to both Cards and CardGroup,
    /// since setUserCards may read either list. The direction is not passed on; setUserCards
    /// applies it by its walk order. Any other value falls back to get-time order and is written
    /// back, so the menu then marks get time.
    /// </summary>
    void setCardSort()
    {
        switch (m_StrengthenOpData.m_eCardSortType)
        {
            case Common.UICardSortType.OrderByAttackUp:
            case Common.UICardSortType.OrderByAttackDown:
                UserData.Instance.Cards.SetCardsSortType(CardSortType.OrderByAttack);
                UserData.Instance.CardGroup.SetCardsSortType(CardSortType.OrderByAttack);
                break;
            case Common.UICardSortType.OrderByHpUp:
            case Common.UICardSortType.OrderByHpDown:
                UserData.Instance.Cards.SetCardsSortType(CardSortType.OrderByHp);
                UserData.Instance.CardGroup.SetCardsSortType(CardSortType.OrderByHp);
                break;
            case Common.UICardSortType.OrderByCostUp:
            case Common.UICardSortType.OrderByCostDown:
                UserData.Instance.Cards.SetCardsSortType(CardSortType.OrderByCost);
                UserData.Instance.CardGroup.SetCardsSortType(CardSortType.OrderByCost);
                break;
            case Common.UICardSortType.OrderByLevelUp:
            case Common.UICardSortType.OrderByLevelDown:
                UserData.Instance.Cards.SetCardsSortType(CardSortType.OrderByLevel);
                UserData.Instance.CardGroup.SetCardsSortType(CardSortType.OrderByLevel);
                break;
            default:
                UserData.Instance.Cards.SetCardsSortType(CardSortType.OrderByGetTime);
                UserData.Instance.CardGroup.SetCardsSortType(CardSortType.OrderByGetTime);
                m_StrengthenOpData.m_eCardSortType = Common.UICardSortType.OrderByGetTime;
                break;
        }

    }

    /// <summary>
    /// Ignored in card mode, so a stale rune sort choice cannot change the rune sort type while
    /// cards are shown.
    /// </summary>
    void OnClickRuneSortElement(int id)
    {
        if (!m_bIsEditCards)
        {
            m_StrengthenOpData.m_eRuneSortType = (Common.UIRuneSortType)id;
            setRuneSort();
            ReShowCardsRunes();
        }
    }

    /// <summary>
    /// Rune counterpart of setCardSort, with the same fallback to get-time order.
    /// </summary>
    void setRuneSort()
    {
        switch (m_StrengthenOpData.m_eRuneSortType)
        {
            case Common.UIRuneSortType.OrderByStarUp:
            case Common.UIRuneSortType.OrderByStarDown:
                UserData.Instance.Runes.SetRunesSortType(RuneSortType.OrderByStar);
                UserData.Instance.CardGroup.SetRunesSortType(RuneSortType.OrderByStar);
                break;
            case Common.UIRuneSortType.OrderByLevelUp:
            case Common.UIRuneSortType.OrderByLevelDown:
                UserData.Instance.Runes.SetRunesSortType(RuneSortType.OrderByLevel);
                UserData.Instance.CardGroup.SetRunesSortType(RuneSortType.OrderByLevel);
                break;
            default:
                UserData.Instance.Runes.SetRunesSortType(RuneSortType.OrderByGetTime);
                UserData.Instance.CardGroup.SetRunesSortType(RuneSortType.OrderByGetTime);
                m_StrengthenOpData.m_eRuneSortType = Common.UIRuneSortType.OrderByGetTime;
                break;
        }

    }
    /// <summary>
    /// One star list serves both modes. The preselected entry comes from the card or rune star,
    /// depending on the mode.
    /// </summary>
    void OnGUIClickStar()
    {
        UISystem.Instance.CreateMessageBox("CommonWindows/SelectGroup", delegate(GameObject layer)
        {
            SelectGroup selectGroup = layer.GetComponent<SelectGroup>();
            selectGroup.AddElement("allStartLv", (int)Common.UIStar.eAll);
            selectGroup.AddElement("startLv_1", (int)Common.UIStar.eStar1);
            selectGroup.AddElement("startLv_2", (int)Common.UIStar.eStar2);
            selectGroup.AddElement("startLv_3", (int)Common.UIStar.eStar3);
            selectGroup.AddElement("startLv_4", (int)Common.UIStar.eStar4);
            selectGroup.AddElement("startLv_5", (int)Common.UIStar.eStar5);
            if (m_bIsEditCards)
                selectGroup.setSelectElement((int)m_StrengthenOpData.m_eCardStar);
            else
                selectGroup.setSelectElement((int)m_StrengthenOpData.m_eRuneStar);
            selectGroup.ShowGroup(OnClickStarElement);
        }
        );

    }

    /// <summary>
    /// The int is cast back to UIStar for the current mode. The grid is rebuilt and select-all is
    /// cleared, because the shown set changed.
    /// </summary>
    void OnClickStarElement(int id)
    {
        if (m_bIsEditCards)
            m_StrengthenOpData.m_eCardStar = (Common.UIStar)id;
        else
            m_StrengthenOpData.m_eRuneStar = (Common.UIStar)id;
        ReShowCardsRunes();
        m_bEquipAll = false;
        m_AllSelect.isChecked = false;
    }
    /// <summary>
    /// Cards get race choices and runes get element choices. Each result goes to its own handler.
    /// </summary>
    void OnGUIClickRaceProperty()
    {
        UISystem.Instance.CreateMessageBox("CommonWindows/SelectGroup", delegate(GameObject layer)
        {
            SelectGroup selectGroup = layer.GetComponent<SelectGroup>();
            if (m_bIsEditCards)
            {
                selectGroup.AddElement("all_races", (int)Common.UICardRace.AllRace);
                selectGroup.AddElement("kindom", (int)Common.UICardRace.KingdomRace);
                selectGroup.AddElement("senlin", (int)Common.UICardRace.ForestRace);
                selectGroup.AddElement("hell", (int)Common.UICardRace.HellRace);
                selectGroup.AddElement("manghuan", (int)Common.UICardRace.SavageRace);
                selectGroup.setSelectElement((int)m_StrengthenOpData.m_eCardRace);
                selectGroup.ShowGroup(OnClickCardRaceElement);
            }
            else
            {
                selectGroup.AddElement("all_qua", (int)Common.UICardProperty.PropertyALL);
                selectGroup.AddElement("g_qua", (int)Common.UICardProperty.PropertyEath);
                selectGroup.AddElement("w_qua", (int)Common.UICardProperty.PropertyWind);
                selectGroup.AddElement("wi_qua", (int)Common.UICardProperty.PropertyWater);
                selectGroup.AddElement("f_qua", (int)Common.UICardProperty.PropertyFire);
                selectGroup.setSelectElement((int)m_StrengthenOpData.m_eRuneProperty);
                selectGroup.ShowGroup(OnClickRunePropertyElement);
            }
        }
        );
    }
    /// <summary>
    /// Stores the race, rebuilds the grid and clears select-all. It does nothing in rune mode.
    /// </summary>
    void OnClickCardRaceElement(int id)
    {
        if (m_bIsEditCards)
        {
            m_StrengthenOpData.m_eCardRace = (Common.UICardRace)id;
            ReShowCardsRunes();
            m_bEquipAll = false;
            m_AllSelect.isChecked = false;
        }       
    }

    /// <summary>
    /// Rune counterpart of OnClickCardRaceElement. It does nothing in card mode.
    /// </summary>
    void OnClickRunePropertyElement(int id)
    {
        if (!m_bIsEditCards)
        {
            m_StrengthenOpData.m_eRuneProperty = (Common.UIRuneProperty)id;
            ReShowCardsRunes();
            m_bEquipAll = false;
            m_AllSelect.isChecked = false;
        }
    }

    /// <summary>
    /// The single rebuild path for sort, filter and select-all changes. It clears the grid, refills
    /// it for the current mode and refreshes the count.
    /// </summary>
    void ReShowCardsRunes()
    {
        ClearCardsRunes();

        if (m_bIsEditCards)
            setUserCards();
        else
            setUserRunes();

        setSelectNum();
    }

    /// <summary>
    /// Single-pick modes show 0 or 1 depending on whether m_strSelectID is set. Material modes show
    /// the material list's count.
    /// </summary>
    void setSelectNum()
    {
        string[] numArr = new string[1];

        if (m_InterfaceType == InterfaceType.eCard)
        {
            if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
                numArr[0] = "0";
            else
                numArr[0] = "1";
        }
        else if (m_InterfaceType == InterfaceType.eCardMaterial)
        {
            numArr[0] = m_StrengthenOpData.m_strIDsMaterial.Count.ToString(); 
        }
        else if (m_InterfaceType == InterfaceType.eRune)
        {
            if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
                numArr[0] = "0";
            else
                numArr[0] = "1";
        }
        else if (m_InterfaceType == InterfaceType.eRuneMaterial)
        {
            numArr[0] = m_StrengthenOpData.m_strIDsMaterial.Count.ToString();
        }
        m_SelectNum.Format(numArr);
    }

    /// <summary>
    /// 风格项过滤
    /// </summary>
    bool isSelectStar(string id, bool isCard)
    {
        if (isCard)
        {
            if (m_StrengthenOpData.m_eCardStar == Common.UIStar.eAll)
                return true;

            CardInfo cardInfo = CardDataBase.Instance.GetCardForID(id);
            if (cardInfo == null)
                return false;
            if (m_StrengthenOpData.m_eCardStar == (Common.UIStar)cardInfo.Star)
                return true;
        }
        else
        {
            if (m_StrengthenOpData.m_eRuneStar == Common.UIStar.eAll)
                return true;

            RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(id);
            if (m_StrengthenOpData.m_eRuneStar == (Common.UIStar)runeInfo.Star)
                return true;
        }


        return false;
    }

    /// <summary>
    /// 种族项过滤
    /// </summary>
    bool isSelectRace(string cardId)
    {
        // AllRace means no race filter.
        if (m_StrengthenOpData.m_eCardRace == Common.UICardRace.AllRace)
            return true;

        CardInfo cardInfo = CardDataBase.Instance.GetCardForID(cardId);
        if (cardInfo == null)
            return false;
        // Race is held as text and parsed, then compared with the enum's numeric value.
        if (int.Parse(cardInfo.Race) == (int)m_StrengthenOpData.m_eCardRace)
            return true;
        return false;
    }

    /// <summary>
    /// Rune element filter. AllProperty passes every rune; otherwise the parsed Property text must
    /// equal the enum's numeric value.
    /// </summary>
    bool isSelectProperty(string runeId)
    {
        if (m_StrengthenOpData.m_eRuneProperty == Common.UIRuneProperty.AllProperty)
            return true;

        RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(runeId);
        if (int.Parse(runeInfo.Property) == (int)m_StrengthenOpData.m_eRuneProperty)
            return true;
        return false;
    }

    /// <summary>
    /// Decides whether a card belongs in the list for the current mode and operation. It is called
    /// only from card code, and any non-card mode falls through to true. Star, race and selection
    /// are handled elsewhere.
    /// </summary>
    bool isShowCard(string userID, int level)
    {
        if (m_InterfaceType == InterfaceType.eCard)
        {
            UserCardInfo userInfo = UserData.Instance.Cards.GetUserCardInfo(userID);
            CardInfo cardInfo = CardDataBase.Instance.GetCardForID(userInfo.CardId);
            // An evolution target must be within m_n32MaxStar, exactly at m_cn32MaxLevel and not
            // yet evolved. A wash target must be within m_n32MaxStar, at or above m_cn32MaxLevel
            // and already evolved.
            if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardEvolution)
            {
                if (cardInfo.Star > m_StrengthenOpData.m_n32MaxStar)
                    return false;
                if (level == CardInfo.m_cn32MaxLevel && userInfo.Evolution == false)
                    return true;
                else
                    return false;
            }
            else if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardWash)
            {
                if (cardInfo.Star > m_StrengthenOpData.m_n32MaxStar)
                    return false;
                if (level >= CardInfo.m_cn32MaxLevel && userInfo.Evolution == true)
                    return true;
                else
                    return false;
            }


            // For other operations a card is hidden once it reaches the level cap for its
            // evolution state.
            if (userInfo.Evolution && level >= CardInfo.m_cn32MaxLevel2)
                return false;
            if (!userInfo.Evolution && level >= CardInfo.m_cn32MaxLevel)
                return false;


        }
        else if (m_InterfaceType == InterfaceType.eCardMaterial)
        {
            if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardEvolution)
            {

                // An evolution material must be outside the card group, not evolved and within
                // m_n32MaxStar. It must share the target's CardId, sit exactly at m_cn32MaxLevel
                // and not be the target itself. With no resolvable target (mainInfo null), no
                // material is shown.
                if (UserData.Instance.CardGroup.GetUserCardInfo(userID) != null)
                    return false;

                UserCardInfo mainInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
                UserCardInfo materialInfo = UserData.Instance.Cards.GetUserCardInfo(userID);

                if (materialInfo.Evolution == true)
                    return false;
                else
                {

                    if (mainInfo != null && materialInfo != null)
                    {
                        CardInfo mainCard = CardDataBase.Instance.GetCardForID(mainInfo.CardId);
                        CardInfo materialCard = CardDataBase.Instance.GetCardForID(materialInfo.CardId);
                        if (materialCard.Star > m_StrengthenOpData.m_n32MaxStar)
                            return false;
                        if (mainCard != null && materialCard != null && mainCard.CardId == materialCard.CardId 
                            && level == CardInfo.m_cn32MaxLevel && m_StrengthenOpData.m_strSelectID != userID)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                    
                }
                
            }
            else if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardWash)
            {
                // A wash material only has to be outside the card group, share the target's CardId
                // and differ from the target. Level and evolution are not checked.
                if (UserData.Instance.CardGroup.GetUserCardInfo(userID) != null)
                    return false;

                UserCardInfo mainInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
                UserCardInfo materialInfo = UserData.Instance.Cards.GetUserCardInfo(userID);

                {
                    if (mainInfo != null && materialInfo != null)
                    {
                        CardInfo mainCard = CardDataBase.Instance.GetCardForID(mainInfo.CardId);
                        CardInfo materialCard = CardDataBase.Instance.GetCardForID(materialInfo.CardId);

                        if (mainCard != null && materialCard != null && mainCard.CardId == materialCard.CardId
                             && m_StrengthenOpData.m_strSelectID != userID)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;

                }
            }
            else
            {
                // For ordinary strengthening, the material cannot be the target or be in the card
                // group. With the show-only filter on, only level 0 cards remain.
                if (m_bShowEquipCard && level > 0)
                    return false;

                if (userID.Equals(m_StrengthenOpData.m_strSelectID))
                    return false;

                if (UserData.Instance.CardGroup.GetUserCardInfo(userID) != null)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// eRune hides runes at level m_cn32MaxLevel-1 or above. eRuneMaterial applies the same three
    /// exclusions as plain card materials: level 0 only under the filter, not the target and not in
    /// the card group.
    /// </summary>
    bool isShowRune(string userID, int level)
    {
        if (m_InterfaceType == InterfaceType.eRune && level >= RuneInfo.m_cn32MaxLevel - 1)
            return false;

        if (m_InterfaceType == InterfaceType.eRuneMaterial)
        {
            if (m_bShowEquipRune && level > 0)
                return false;

            if (userID.Equals(m_StrengthenOpData.m_strSelectID))
                return false;

            if (UserData.Instance.CardGroup.GetUserRuneInfo(userID) != null)
                return false;
            
        }
        return true;
    }

    /// <summary>
    /// Gives the initial marked state when an element is added. The single target is compared in
    /// eCard, and material list membership is checked in eCardMaterial.
    /// </summary>
    bool isInSelectCard(string userID)
    {
        if (m_InterfaceType == InterfaceType.eCard)
            return userID.Equals(m_StrengthenOpData.m_strSelectID);
        else if (m_InterfaceType == InterfaceType.eCardMaterial)
        {
            return m_StrengthenOpData.m_strIDsMaterial.Contains(userID);
        }
        else
            return false;
    }
    /// <summary>
    /// Rune counterpart of isInSelectCard. It compares with the single target in eRune and checks
    /// the material list in eRuneMaterial.
    /// </summary>
    bool isInSelectRune(string userID)
    {
        if (m_InterfaceType == InterfaceType.eRune)
            return userID.Equals(m_StrengthenOpData.m_strSelectID);
        else if (m_InterfaceType == InterfaceType.eRuneMaterial)
        {
            return m_StrengthenOpData.m_strIDsMaterial.Contains(userID);
        }
        else
            return false;
    }


    /// <summary>
    /// Select-all eligibility applies only in eCardMaterial. For example, a level 4 three-star card
    /// qualifies, while a card missing from the database is skipped.
    /// </summary>
    bool isAllSelectCard(string cardId, int level)
    {
        if (m_InterfaceType != InterfaceType.eCardMaterial)
            return false;
        if (level >= 5)
            return false;
        CardInfo cardInfo = CardDataBase.Instance.GetCardForID(cardId);
        if (cardInfo == null)
            return false;
        if (cardInfo.Star >= 4)
            return false;
        return true;
    }

    /// <summary>
    /// Rune select-all allows only levels below 4 and stars below 4, and only in eRuneMaterial.
    /// </summary>
    bool isAllSelectRune(string runeId, int level)
    {
        if (m_InterfaceType != InterfaceType.eRuneMaterial)
            return false;
        if (level >= 4)
            return false;
        RuneInfo runeInfo = RuneDataBase.Instance.GetRuneForID(runeId);
        if (runeInfo.Star >= 4)
            return false;
        return true;
    }
}
