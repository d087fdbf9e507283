/*
 * Drives a strengthening screen that works on either one card or one rune, with the kind fixed by
 * Init. All selection state sits in a StrengthenOpData: m_strSelectID is the target and
 * m_strIDsMaterial holds the materials that will be consumed. SelectInterface layers edit that
 * object and return it through SetStrengthenOpData. That method rebuilds the target element, the
 * exp bar, the material list (DynamisObj calling back into AddObjCallBack) and the price label.
 * The preview and strengthen buttons check the selection, then post the target and the
 * underscore-joined material ids to the server. Their replies open a StrengthenResult layer, and a
 * real strengthen also deducts coins, updates the local card or rune and empties the material
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class CardRuneMsg : MonoBehaviour
{
    /// <summary>
    /// Parent for the displayed target element. The card path tracks its clone in
    /// m_pobjLeftElement, while the rune path removes child 0 instead.
    /// </summary>
    public Transform m_Cardparent;

    public GameObject m_objCardElement;

    public GameObject m_objRuneElement;

    /// <summary>
    /// Details button, shown only while a target element is on screen.
    /// </summary>
    public GameObject m_objCardSeeDetails;

    public GameObject m_objMaterialCard;

    public UIGrid m_MaterialCardGrid;

    /// <summary>
    /// Exp bar group, hidden whenever there is no target or the target is already at its level cap.
    /// </summary>
    public GameObject m_objExpLine;

    /// <summary>
    /// Filled sprite whose fillAmount (0..1) is the fraction of exp earned inside the current
    /// level.
    /// </summary>
    public UISprite m_uisprExpRed;

    public UILabel m_uilabLevel;

    public UILabel m_labeExpNum;

    public UILabel m_uilabCoin;

    public UILabel m_uilabPrice;

    private float m_f32Price;

    /// <summary>
    /// Legion strengthen bonus parsed from the GetUserLegion reply. int.Parse throws if the
    /// StrengExpAdd field is missing or is not an integer.
    /// </summary>
    private int m_n32LegionExpAdd;

    /// <summary>
    /// Card clone currently under m_Cardparent. It is destroyed before a new one is made, so at
    /// most one tracked card element exists.
    /// </summary>
    private GameObject m_pobjLeftElement;

    /// <summary>
    /// Builds one child object per entry of the JSON array it is given, invoking
    /// m_CreateObjCallback (AddObjCallBack) for each one.
    /// </summary>
    public DynamisObj m_DynamisObj;

    public StringIDLabel m_stringIDLab1;

    /// <summary>
    /// Set in Init. Every handler branches on it: eUpgradeCard takes the card path, and any other
    /// value takes the rune path.
    /// </summary>
    private StrengthenOpData.Type m_StrengthenType;

	/// <summary>
	/// Shared selection. SetStrengthenOpData replaces it with whatever object it receives, so the
	/// instance a SelectInterface returns becomes the one this screen reads and mutates.
	/// </summary>
	private StrengthenOpData m_StrengthenOpData = new StrengthenOpData();

    void Awake()
    {
        // Gives the details label its string id.
        m_stringIDLab1.stringID = "查看详情";
    }

    /// <summary>
    /// Fixes the card-or-rune mode and wires the DynamisObj creation callback, so it must be called
    /// before any selection is shown.
    /// </summary>
    public void Init(StrengthenOpData.Type type)
    {
        m_DynamisObj.m_CreateObjCallback = new DynamisObj.CreateObjCallback(AddObjCallBack);
        m_StrengthenType = type;
        int n32Mesg = (type == StrengthenOpData.Type.eUpgradeCard) ? 0 : 1; //1表示符文
        // Lets every child component adapt to the mode. DontRequireReceiver avoids an error when
        // no child handles OnMsgType.
        gameObject.BroadcastMessage("OnMsgType", n32Mesg, SendMessageOptions.DontRequireReceiver);
        m_objCardSeeDetails.SetActive(false);
        m_objExpLine.SetActive(false);

        // Shows the cached coin balance; no request is made here.
        m_uilabCoin.text = UserData.Instance.Info.Coins.ToString();
        m_f32Price = 0;
        m_uilabPrice.text = ((int)m_f32Price).ToString();
    }

    /// <summary>
    /// Asks the server for the user's legion data; the reply goes to NetRGetUserLegion.
    /// </summary>
    void NetSGetUserLegion()
    {
        HttpClient.Instance.Request("legion.php?do=GetUserLegion", null, NetRGetUserLegion);
    }

    void NetRGetUserLegion(Response ret)
    {
        // The card group is re-requested whether or not the legion call succeeded; only the bonus
        // parse depends on success.
        UserData.Instance.RequestUserCardGroup();
        if (ret.Success)
        {
            m_n32LegionExpAdd = int.Parse(ret.Data["StrengExpAdd"].ToString());
        }
    }

    /// <summary>
    /// Marks the load operation as still in progress, then requests the card group.
    /// </summary>
    void OnLoad(UISystem.LoadOperation op)
    {
        op.bInLoading = true;
        UserData.Instance.RequestUserCardGroup();
    }

    /// <summary>
    /// Re-applies the current selection, so the target, the exp bar, the material list and the
    /// price are rebuilt from current UserData. The same happens after a strengthen has changed the
    /// card or cleared the materials.
    /// </summary>
    void OnRefresh(UISystem.LoadOperation op)
    {
        m_uilabCoin.text = UserData.Instance.Info.Coins.ToString();
        SetStrengthenOpData(m_StrengthenOpData);
        //Send Event
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthCard);
    }

    void OnGetUserCardGroup(Response ret)
    {
        // Loading is closed first so that both the failure path and the success path leave no
        // loading state behind.
        UISystem.Instance.OnLoadOK(gameObject);
        // A network error or an unsuccessful reply leaves the screen through Backward, and the
        // guide event is then not sent.
        if (ret.NetError || (!ret.Success))
        {
            UISystem.Instance.Backward(gameObject);
            return;
        }
        //Send Event
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthCard);
    }

	/// <summary>
	/// Stores opData and redraws everything for the current mode. The target is looked up in Cards
	/// (or Runes), falling back to CardGroup. If no entry is found, it logs and returns before the
	/// material list and price are refreshed. A target at its level cap is dropped with a message
	/// box. Otherwise an element is instantiated, the exp bar is filled and the target is removed
	/// from the materials so it cannot consume itself. Whenever the lookup succeeds, the method
	/// ends by rebuilding the material list and the price.
	/// </summary>
	public void SetStrengthenOpData(StrengthenOpData opData)
    {
		m_StrengthenOpData = opData;
        if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
        {
            // Removes the previous card clone right away, so repeated selections do not pile up
            // under m_Cardparent.
            if (m_pobjLeftElement != null)
            {
                Destroy(m_pobjLeftElement);
                m_pobjLeftElement = null;
            }

			if (!string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
            {
                UserCardInfo userCard = null;
                // Cards is preferred. CardGroup is used only when Cards is null, and if both are
                // null userCard stays null and the method returns below.
                if (UserData.Instance.Cards != null)
                {
                    userCard = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
                }
                else if (UserData.Instance.CardGroup != null)
                {
                    userCard = UserData.Instance.CardGroup.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
                }
                if (userCard == null)
                {
                    DebugLog.LogError("userCard == null");
                    return;
                }
                // Unevolved cards cap at m_cn32MaxLevel and evolved ones at m_cn32MaxLevel2. A
                // target already at its cap cannot be strengthened further.
                if (!userCard.Evolution && userCard.Level >= CardInfo.m_cn32MaxLevel)
                {
					// Clearing the target makes calculateCardPrice return "0" further down.
					m_StrengthenOpData.m_strSelectID = null;
                    m_objExpLine.SetActive(false);
                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                        {
                            Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                            mb.Init("card_strengMax", "dialog_sclose");
                        });
                }
                else if (userCard.Evolution && userCard.Level >= CardInfo.m_cn32MaxLevel2)
                {
                    m_StrengthenOpData.m_strSelectID = null;
                    m_objExpLine.SetActive(false);
                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                    {
                        Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                        mb.Init("card_strengMax", "dialog_sclose");
                    });
                }
                else
                {
                    m_objCardSeeDetails.SetActive(true);
                    GameObject objCard = Instantiate(m_objCardElement) as GameObject;
                    m_pobjLeftElement = objCard;
                    objCard.transform.parent = m_Cardparent;
                    // z = -1 places the clone slightly in front of its parent's plane.
                    objCard.transform.localPosition = new Vector3(0, 0, -1);
                    objCard.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    objCard.name = "CardElement_" + m_StrengthenOpData.m_strSelectID;
                    UICardElement card = objCard.GetComponent<UICardElement>();
                    card.setCard(userCard.UserCardId, userCard.Level, false);

                    m_objExpLine.SetActive(true);
                    m_uilabLevel.text = "Lv." + userCard.Level.ToString();

                    CardInfo cardinfo = Singleton<CardDataBase>.Instance.GetCardForID(userCard.CardId);
                    // A card id missing from CardDataBase returns here. The element stays shown,
                    // but the material list and the price are not refreshed.
                    if (cardinfo == null)
                    {
                        return;
                    }
                    // ExpArray[Level] is the cumulative exp at which the current level starts.
                    // Example: Level 3, ExpArray[3] = 100, ExpArray[4] = 250, Exp = 160 gives
                    // fillAmount 60/150 = 0.4 and the label "60/150".
                    m_uisprExpRed.fillAmount = ((float)(userCard.Exp - cardinfo.ExpArray[userCard.Level]) / (float)(cardinfo.ExpArray[userCard.Level + 1] - cardinfo.ExpArray[userCard.Level]));
                    m_labeExpNum.text = (userCard.Exp - cardinfo.ExpArray[userCard.Level]).ToString() + "/" + (cardinfo.ExpArray[userCard.Level + 1] - cardinfo.ExpArray[userCard.Level]).ToString();

                    // The target may already be in the material list from an earlier selection. It
                    // is removed so the request never lists one id as both target and material.
                    if (m_StrengthenOpData.m_strIDsMaterial.Contains(m_StrengthenOpData.m_strSelectID))
                    {
                        m_StrengthenOpData.m_strIDsMaterial.Remove(m_StrengthenOpData.m_strSelectID);
                    }
                }
            }
            else
            {
                m_objCardSeeDetails.SetActive(false);
                m_objExpLine.SetActive(false);
            }

            // Runs both with and without a target, so the material list and price always reflect
            // the stored data.
            DynamisAddCards();
            m_uilabPrice.text = calculateCardPrice();
        }
        else
        {
            // The rune path keeps no reference to its element, so it removes the first child of
            // m_Cardparent.
            if (m_Cardparent.childCount > 0)
            {
                Destroy(m_Cardparent.GetChild(0).gameObject);
            }

			if (!string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
            {
                UserRuneInfo userRune = null;
                if (UserData.Instance.Runes != null)
                {
                    userRune = UserData.Instance.Runes.GetUserRuneInfo(m_StrengthenOpData.m_strSelectID);
                }
                else if (UserData.Instance.CardGroup != null)
                {
                    userRune = UserData.Instance.CardGroup.GetUserRuneInfo(m_StrengthenOpData.m_strSelectID);
                }
                if (userRune == null)
                {
                    DebugLog.LogError("userruneInfo == null");
                    return;
                }
                // Runes count as maxed one level below m_cn32MaxLevel. For example, if
                // m_cn32MaxLevel were 10, a rune at level 9 would be rejected here.
                if (userRune.Level >= RuneInfo.m_cn32MaxLevel - 1)
                {
					m_StrengthenOpData.m_strSelectID = null;
                    m_objExpLine.SetActive(false);
                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                    {
                        Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                        mb.Init("rune_strengMax", "dialog_sclose");
                    });
                }
                else
                {
                    m_objCardSeeDetails.SetActive(true);
                    GameObject objCard = Instantiate(m_objRuneElement) as GameObject;
                    objCard.transform.parent = m_Cardparent;
                    objCard.transform.localPosition = new Vector3(0, 0, -1);
                    objCard.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    objCard.name = "RuneElement_" + m_StrengthenOpData.m_strSelectID;
                    UIRuneElement card = objCard.GetComponent<UIRuneElement>();
                    card.setRune(userRune.UserRuneId, userRune.Level, false);

                    m_objExpLine.SetActive(true);
                    m_uilabLevel.text = "Lv." + userRune.Level.ToString();

                    RuneInfo runeinfo = Singleton<RuneDataBase>.Instance.GetRuneForID(userRune.RuneId);
                    // At the top level there is no next ExpArray step to divide by, so the bar is
                    // shown full and labelled "max".
                    if (userRune.Level + 1 >= RuneInfo.m_cn32MaxLevel)
                    {
                        m_uisprExpRed.fillAmount = 1;
                        m_labeExpNum.text = "max";
                    }
                    else
                    {
                        // Same cumulative-exp calculation as for cards: progress inside the level
                        // divided by the width of the level.
                        m_uisprExpRed.fillAmount = ((float)(userRune.Exp - runeinfo.ExpArray[userRune.Level]) / (float)(runeinfo.ExpArray[userRune.Level + 1] - runeinfo.ExpArray[userRune.Level]));
                        m_labeExpNum.text = (userRune.Exp - runeinfo.ExpArray[userRune.Level]).ToString() + "/" + (runeinfo.ExpArray[userRune.Level + 1] - runeinfo.ExpArray[userRune.Level]).ToString();
                    }

                    if (m_StrengthenOpData.m_strIDsMaterial.Contains(m_StrengthenOpData.m_strSelectID))
                    {
                        m_StrengthenOpData.m_strIDsMaterial.Remove(m_StrengthenOpData.m_strSelectID);
                    }
                }
            }
            else
            {
                m_objCardSeeDetails.SetActive(false);
                m_objExpLine.SetActive(false);
            }

            DynamisAddCards();
            m_uilabPrice.text = calculateRunePrice();
        }
    }

    /// <summary>
    /// Removes one material card by id, then recomputes the price before the list is rebuilt
    /// without that card.
    /// </summary>
    void OnRemoveCard(string id)
    {
		if (m_StrengthenOpData.m_strIDsMaterial.Contains(id))
        {
			m_StrengthenOpData.m_strIDsMaterial.Remove(id);
        }
        m_uilabPrice.text = calculateCardPrice();
        DynamisAddCards();
    }

    /// <summary>
    /// Rune counterpart of OnRemoveCard.
    /// </summary>
    void OnRemoveRune(string id)
    {
		if (m_StrengthenOpData.m_strIDsMaterial.Contains(id))
        {
			m_StrengthenOpData.m_strIDsMaterial.Remove(id);
        }
        m_uilabPrice.text = calculateRunePrice();
        DynamisAddCards();
    }

    /// <summary>
    /// Fetches the user's cards; the reply is only written to the log.
    /// </summary>
    void RequestUserCards()
    {
        HttpClient.Instance.Request("card.php?do=GetUserCards", null, OnAckGetUserCards);
    }

    void OnAckGetUserCards(Response ret)
    {
        DebugLog.Log("UserCards " + ret.ToJson());
    }

    #region Callback
    /// <summary>
    /// Opens the details view for the displayed element, reading its ID from whichever element
    /// component matches the mode. Nothing happens when m_Cardparent has no children.
    /// </summary>
    void OnGUIClickDefDetails()
    {
        if (m_Cardparent.childCount > 0)
        {
            if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
            {
                UICardElement card = m_Cardparent.GetChild(0).GetComponent<UICardElement>();
                TiptopCardDetails.CreateCardID(card.ID, null, null, null);
            }
            else
            {
                UIRuneElement card = m_Cardparent.GetChild(0).GetComponent<UIRuneElement>();
                TiptopCardDetails.CreateRuneID(card.ID, null, null, null);
            }
        }
    }

    /// <summary>
    /// Opens the selector in target mode, passing the shared data and SetStrengthenOpData so that
    /// the choice comes back into this screen.
    /// </summary>
    void OnClickSelectCard()
    {
		UISystem.Instance.CreateLayer("StrengthenRoom/SelectInterface", layer =>
        {
			SelectInterface si = layer.GetComponent<SelectInterface>();
			if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
            {
                si.Init(m_StrengthenOpData, SelectInterface.InterfaceType.eCard, SetStrengthenOpData);
            }
            else
            {
                si.Init(m_StrengthenOpData, SelectInterface.InterfaceType.eRune, SetStrengthenOpData);
            }
        });
    }

    /// <summary>
    /// Same as OnClickSelectCard, but the selector edits the material list instead of the target.
    /// </summary>
    void OnClickSelectMaterial()
    {
		UISystem.Instance.CreateLayer("StrengthenRoom/SelectInterface", layer =>
        {
			SelectInterface si = layer.GetComponent<SelectInterface>();

			if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
            {
				si.Init(m_StrengthenOpData, SelectInterface.InterfaceType.eCardMaterial, SetStrengthenOpData);
            }
            else
            {
				si.Init(m_StrengthenOpData, SelectInterface.InterfaceType.eRuneMaterial, SetStrengthenOpData);
            }
        });
    }

    void OnClickBackButton()
    {
        UISystem.Instance.Backward(gameObject);
        
    }
    #endregion

    /// <summary>
    /// Routes to the card or rune strengthen handler according to the mode.
    /// </summary>
    void OnButtonStrengthen()
    {
        if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
        {
            OnButtonStrengthenCard();
        }
        else
        {
            OnButtonStrengthenRune();
        }
    }

    /// <summary>
    /// Routes to the card or rune preview handler according to the mode.
    /// </summary>
    void OnButtonPreview()
    {
        if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
        {
            OnButtonPreviewCard();
        }
        else
        {
            OnButtonPreviewRune();
        }
    }

    /// <summary>
    /// Asks the server for the result of strengthening without applying it. It needs a target and
    /// at least one material; otherwise a message box is shown and nothing is sent.
    /// </summary>
    void OnButtonPreviewCard()
    {
		if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                {
                    Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                    mb.Init("没有强化目标", "dialog_sclose");
                });
            return;
        }
		if (m_StrengthenOpData.m_strIDsMaterial.Count <= 0)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                {
                    Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                    mb.Init("没有强化材料", "dialog_sclose");
                });
            return;
        }

        // Starts the loading state, which OnAckPreviewCard ends with OnLoadOK.
        UISystem.Instance.ShowLoading(gameObject);
        WWWForm form = new WWWForm();
		// Materials go in UserCardId2 as one underscore-joined string, and the target goes in
		// UserCardId1.
		form.AddField("UserCardId2", getPreyCards());
		form.AddField("UserCardId1", m_StrengthenOpData.m_strSelectID);
        HttpClient.Instance.Request("streng.php?do=CardPreview", form, OnAckPreviewCard);
    }

    /// <summary>
    /// Validates like the preview. When haveEliteStarCard finds a valuable material, it asks for
    /// confirmation first and hands the dialog's answer to SendStrengthCard. Otherwise it sends
    /// straight away with 1, meaning agreed.
    /// </summary>
    void OnButtonStrengthenCard()
    {
		if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
            {
                Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                mb.Init("没有强化目标", "dialog_sclose");
            });
            return;
        }
		if (m_StrengthenOpData.m_strIDsMaterial.Count <= 0)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
            {
                Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                mb.Init("没有强化材料", "dialog_sclose");
            });
            return;
        }

        if (haveEliteStarCard())
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", layer =>
            {
                Agree_Cancel_MsgBox mb = layer.GetComponent<Agree_Cancel_MsgBox>();
                mb.Init("强化材料包含4星卡牌提示");
                mb.SetCallback(SendStrengthCard);
            });
            return;
        }

        SendStrengthCard(1);
    }

    /// <summary>
    /// Only a value of 1 sends the request, so a cancelled confirmation dialog does nothing.
    /// </summary>
    void SendStrengthCard(int ret)
    {
        if (ret == 1)
        {
            UISystem.Instance.ShowLoading(gameObject);
            WWWForm form = new WWWForm();
            form.AddField("UserCardId2", getPreyCards());
            form.AddField("UserCardId1", m_StrengthenOpData.m_strSelectID);
            HttpClient.Instance.Request("streng.php?do=Card", form, OnAckStrengthenCard);
        }
    }

    /// <summary>
    /// Rune preview. It uses the same checks as the card preview, with fields
    /// UserRuneId1/UserRuneId2 and OnAckPreviewRune as the reply handler.
    /// </summary>
    void OnButtonPreviewRune()
    {
		if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                {
                    Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                    mb.Init("没有强化目标", "dialog_sclose");
                });
            return;
        }
		if (m_StrengthenOpData.m_strIDsMaterial.Count <= 0)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                {
                    Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                    mb.Init("没有强化材料", "dialog_sclose");
                });
            return;
        }

        UISystem.Instance.ShowLoading(gameObject);
        WWWForm form = new WWWForm();
		form.AddField("UserRuneId2", getPreyRunes());
		form.AddField("UserRuneId1", m_StrengthenOpData.m_strSelectID);
        HttpClient.Instance.Request("streng.php?do=RunePreview", form, OnAckPreviewRune);
    }

    /// <summary>
    /// Rune strengthen. It asks for confirmation when haveEliteStarRune finds a material of 4 stars
    /// or more.
    /// </summary>
    void OnButtonStrengthenRune()
    {
		if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
            {
                Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                mb.Init("没有强化目标", "dialog_sclose");
            });
            return;
        }
		if (m_StrengthenOpData.m_strIDsMaterial.Count <= 0)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
            {
                Alpha_MsgBox mb = layer.GetComponent<Alpha_MsgBox>();
                mb.Init("没有强化材料", "dialog_sclose");
            });
            return;
        }

        if (haveEliteStarRune())
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", layer =>
            {
                Agree_Cancel_MsgBox mb = layer.GetComponent<Agree_Cancel_MsgBox>();
                mb.Init("材料包含4星或以上符文提示");
                mb.SetCallback(SendStrengthRune);
            });
            return;
        }
        SendStrengthRune(1);
    }

    /// <summary>
    /// Sends the rune strengthen only when ret is 1, the same rule as SendStrengthCard.
    /// </summary>
    void SendStrengthRune(int ret)
    {
        if (ret == 1)
        {
            UISystem.Instance.ShowLoading(gameObject);
            WWWForm form = new WWWForm();
            form.AddField("UserRuneId2", getPreyRunes());
            form.AddField("UserRuneId1", m_StrengthenOpData.m_strSelectID);
            HttpClient.Instance.Request("streng.php?do=Rune", form, OnAckStrengthenRune);
        }
    }

    /// <summary>
    /// Closes loading before checking success, so a failed reply still clears the loading state.
    /// </summary>
    void OnAckStrengthenCard(Response ret)
    {
        UISystem.Instance.OnLoadOK(gameObject);
        DebugLog.Log("UserCards " + ret.ToJson());
        if (ret.Success)
        {
            // The reply's Coins value is treated as the cost and subtracted from the cached
            // balance, not stored as a new balance.
            UserData.Instance.Info.Coins -= int.Parse(ret.Data["Coins"].ToString());

            // Looks the target up in Cards only. The result layer receives the new Exp, the Level
            // the card had before the update, and the new CardLevel from the reply.
            UserCardInfo userCard = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", layer =>
            {
                StrengthenResult sr = layer.GetComponent<StrengthenResult>();
                sr.InitCard(userCard.UserCardId, int.Parse(ret.Data["Exp"].ToString()), userCard.Level, int.Parse(ret.Data["CardLevel"].ToString()));
            });

            // Writes the server's new level and exp into the local card data.
            UserData.Instance.UpdateCard(userCard.UserCardId, int.Parse(ret.Data["CardLevel"].ToString()),
                int.Parse(ret.Data["Exp"].ToString()));

			// Only the data is cleared here. The material list and price on screen change the next
			// time SetStrengthenOpData runs, for example through OnRefresh.
			m_StrengthenOpData.m_strIDsMaterial.Clear();
        }
    }

    /// <summary>
    /// Shows the same result layer as a real strengthen, but changes no coins, card data or
    /// materials.
    /// </summary>
    void OnAckPreviewCard(Response ret)
    {
        DebugLog.Log("PreviewCard " + ret.ToJson());
        UISystem.Instance.OnLoadOK(gameObject);
        if (ret.Success)
        {
            UserCardInfo userCard = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", layer =>
            {
                StrengthenResult sr = layer.GetComponent<StrengthenResult>();
                sr.InitCard(userCard.UserCardId, int.Parse(ret.Data["Exp"].ToString()), userCard.Level, int.Parse(ret.Data["CardLevel"].ToString()));
            });
        }
    }

    /// <summary>
    /// Rune counterpart of OnAckStrengthenCard, reading RuneLevel instead of CardLevel.
    /// </summary>
    void OnAckStrengthenRune(Response ret)
    {
        DebugLog.Log("UserCards " + ret.ToJson());
        UISystem.Instance.OnLoadOK(gameObject);
        if (ret.Success)
        {
            UserData.Instance.Info.Coins -= int.Parse(ret.Data["Coins"].ToString());

            UserRuneInfo userrune = UserData.Instance.Runes.GetUserRuneInfo(m_StrengthenOpData.m_strSelectID);
            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", layer =>
            {
                StrengthenResult sr = layer.GetComponent<StrengthenResult>();
                sr.InitRune(userrune.UserRuneId, int.Parse(ret.Data["Exp"].ToString()), userrune.Level, int.Parse(ret.Data["RuneLevel"].ToString()));
            });

            UserData.Instance.UpdateRune(userrune.UserRuneId, int.Parse(ret.Data["RuneLevel"].ToString()),
                int.Parse(ret.Data["Exp"].ToString()));

			m_StrengthenOpData.m_strIDsMaterial.Clear();
        }
    }

    /// <summary>
    /// Rune counterpart of OnAckPreviewCard; local data is left unchanged.
    /// </summary>
    void OnAckPreviewRune(Response ret)
    {
        DebugLog.Log("PreviewCard " + ret.ToJson());
        UISystem.Instance.OnLoadOK(gameObject);
        if (ret.Success)
        {
            UserRuneInfo userRune = UserData.Instance.Runes.GetUserRuneInfo(m_StrengthenOpData.m_strSelectID);
            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", layer =>
            {
                StrengthenResult sr = layer.GetComponent<StrengthenResult>();
                sr.InitRune(userRune.UserRuneId, int.Parse(ret.Data["Exp"].ToString()), userRune.Level, int.Parse(ret.Data["RuneLevel"].ToString()));
            });
        }
    }

    /// <summary>
    /// Returns true at the first material card with 4 or more stars or at level 5 or above. An
    /// empty material list returns false.
    /// </summary>
    private bool haveEliteStarCard()
    {
        for (int i = 0; i < m_StrengthenOpData.m_strIDsMaterial.Count; ++i)
        {
            UserCardInfo userCard = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strIDsMaterial[i]);
            CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(userCard.CardId);
            if (card.Star >= 4)
            {
                return true;
            }
            if (userCard.Level >= 5)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For runes only the star count triggers the confirmation; the rune's level is not checked.
    /// </summary>
    private bool haveEliteStarRune()
    {
        for (int i = 0; i < m_StrengthenOpData.m_strIDsMaterial.Count; ++i)
        {
            UserRuneInfo userRune = UserData.Instance.Runes.GetUserRuneInfo(m_StrengthenOpData.m_strIDsMaterial[i]);
            RuneInfo rune = Singleton<RuneDataBase>.Instance.GetRuneForID(userRune.RuneId);
            if (rune.Star >= 4)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Joins the material ids with underscores, for example ["a", "b", "c"] becomes "a_b_c". An
    /// empty list gives an empty string.
    /// </summary>
    private string getPreyCards()
    {
        string ret = string.Empty;
		for (int i = 0; i < m_StrengthenOpData.m_strIDsMaterial.Count; ++i)
        {
            if (i != 0)
            {
                ret += "_";
            }
			ret += m_StrengthenOpData.m_strIDsMaterial[i];
        }
        return ret;
    }

    /// <summary>
    /// Produces the same joined string as getPreyCards, used for the rune request fields.
    /// </summary>
    private string getPreyRunes()
    {
        string ret = string.Empty;
		for (int i = 0; i < m_StrengthenOpData.m_strIDsMaterial.Count; ++i)
        {
            if (i != 0)
            {
                ret += "_";
            }
			ret += m_StrengthenOpData.m_strIDsMaterial[i];
        }
        return ret;
    }

    /// <summary>
    /// Per-card estimate: (BaseExp + Exp) times the star-indexed coefficient times 3. Star is used
    /// as a 1-based index into m_zn32CardBaseChg.
    /// </summary>
    private float calculateCardPrice(string id)
    {
        UserCardInfo userCard = UserData.Instance.Cards.GetUserCardInfo(id);

        CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(userCard.CardId);

        float price = ((card.BaseExp + userCard.Exp) * CardInfo.m_zn32CardBaseChg[card.Star-1] * 3);
        return price;
    }

    /// <summary>
    /// Per-rune estimate: the rune's own exp plus its base exp.
    /// </summary>
    private float calculateRunePrice(string id)
    {
        UserRuneInfo userRune = UserData.Instance.Runes.GetUserRuneInfo(id);

        RuneInfo rune = Singleton<RuneDataBase>.Instance.GetRuneForID(userRune.RuneId);

        float price = (userRune.Exp + rune.BaseExp);
        return price;
    }

    /// <summary>
    /// Returns "0" when there is no target. Otherwise it sums each material's legion-boosted exp,
    /// each multiplied by its star coefficient, then scales the sum by the target's star
    /// coefficient. Integer division by 10 followed by multiplying by 10 rounds the result down to
    /// a multiple of 10.
    /// </summary>
    private string calculateCardPrice()
    {
		if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            return "0";
        }

        int legionaddpercent = UserData.Instance.Legion.StrengExpAdd;

        int ret = 0;

		foreach (var id in m_StrengthenOpData.m_strIDsMaterial)
        {
            UserCardInfo userCard = UserData.Instance.Cards.GetUserCardInfo(id);

            CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(userCard.CardId);
            // Example: BaseExp 50, Exp 30 and a legion bonus of 10 give (int)(80 * 1.1) = 88.
            int teammatecardexp = (int)((card.BaseExp + userCard.Exp) * (1f + (legionaddpercent / 100f)));
            int materialPrice = (int)(teammatecardexp * CardInfo.m_zn32CardBaseExp[card.Star - 1]);
            ret += materialPrice;
        }

        //强化价格=(1+膜拜加成百分比)*强化材料的经验*(等级系数)
		UserCardInfo selectuserCard = UserData.Instance.Cards != null ? UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID) : UserData.Instance.CardGroup.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
		CardInfo selectCardInfo = Singleton<CardDataBase>.Instance.GetCardForID(selectuserCard.CardId);

        // Example: ret = 176 and a coefficient of 3 give 528 / 10 = 52, and 52 * 10 = 520.
        int price = ret * CardInfo.m_zn32CardBaseChg[selectCardInfo.Star - 1] / 10;
        price *= 10;

        return price.ToString();
    }

    /// <summary>
    /// Same shape as the card price, except that each material adds only its legion-boosted exp,
    /// with no per-material star coefficient.
    /// </summary>
    private string calculateRunePrice()
    {
		if (string.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            return "0";
        }

        int legionaddpercent = UserData.Instance.Legion.StrengExpAdd;

        m_f32Price = 0f;

        int ret = 0;

		foreach (var id in m_StrengthenOpData.m_strIDsMaterial)
        {
            UserRuneInfo userRune = UserData.Instance.Runes.GetUserRuneInfo(id);

            RuneInfo rune = Singleton<RuneDataBase>.Instance.GetRuneForID(userRune.RuneId);

            // Example: Exp 40, BaseExp 60 and a legion bonus of 5 give (int)(100 * 1.05) = 105.
            ret += (int)((userRune.Exp + rune.BaseExp) * (1 + legionaddpercent * 0.01f));
        }

        //强化价格=(1+膜拜加成百分比)*强化材料的经验*(等级系数)
		UserRuneInfo selectUserRune = UserData.Instance.Runes != null ? UserData.Instance.Runes.GetUserRuneInfo(m_StrengthenOpData.m_strSelectID) : UserData.Instance.CardGroup.GetUserRuneInfo(m_StrengthenOpData.m_strSelectID);
		RuneInfo selectRuneInfo = Singleton<RuneDataBase>.Instance.GetRuneForID(selectUserRune.RuneId);

        // Scales by the target rune's star coefficient, then rounds down to a multiple of 10 as
        // the card price does.
        int price = ret * RuneInfo.m_zn32RuneBaseChg[selectRuneInfo.Star-1] / 10;
        price *= 10;

        return price.ToString();
    }

    /// <summary>
    /// Turns the material ids into a JSON array of strings and hands it to DynamisObj. An empty
    /// list gives an empty array, so the previous children are replaced by nothing.
    /// </summary>
    void DynamisAddCards()
    {
        JsonData data = JsonMapper.ToObject("[]");
        string[] cards = null;
        if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
        {
			cards = m_StrengthenOpData.m_strIDsMaterial.ToArray();
        }
        else
        {
			cards = m_StrengthenOpData.m_strIDsMaterial.ToArray();
        }

        if (cards.Length > 0)
        {
            for (int i = 0; i < cards.Length; ++i)
            {
                data.Add(cards[i]);
            }
        }
        m_DynamisObj.Init(data);
    }

    /// <summary>
    /// Each array element is one material id string. The mode decides whether the created
    /// PreyCardRune shows it as a card or as a rune.
    /// </summary>
    void AddObjCallBack(GameObject obj, JsonData data)
    {
        string id = data.ToString();
        if (m_StrengthenType == StrengthenOpData.Type.eUpgradeCard)
        {
            PreyCardRune cardRune = obj.GetComponent<PreyCardRune>();
            cardRune.SetCard(id);
        }
        else
        {
            PreyCardRune cardRune = obj.GetComponent<PreyCardRune>();
            cardRune.SetRune(id);
        }
    }
}
