/*
 * Runs a Unity screen with two modes: evolving a card or washing an evolved card, each with one
 * target card and exactly one material card. OnLoad calls Init, which sets evolution mode, asks
 * the server for a Color value and then requests the user's card group. The selection layers
 * opened by OnClickSelectCard and OnClickSelectMaterial hand the shared StrengthenOpData back to
 * SetStrengthenOpData, which checks it and rebuilds the left (target) and right (material) card
 * views. The action button sends an evolution or wash request by m_StrengthenOpData.m_Type, and
 * the reply deducts coins, opens a result layer and clears the material. m_strSkillNew caches a
 * preview so OnButtonPreview can skip a request.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CardEvolutionWash : MonoBehaviour
{
    public Transform m_CardparentLeft;
    public Transform m_CardparentRight;
    /// <summary>
    /// Prefab cloned for both card views; showLeftElement and showRightElement call
    /// GetComponent&lt;UICardElement&gt; on the clone and use it without a null check, so the
    /// prefab must carry that component.
    /// </summary>
    public GameObject m_objCardElement;
	public GameObject m_objRuneElement;

    public GameObject m_objCardLeftDetails;
    public GameObject m_objCardRightDetails;

    public GameObject m_objMaterialCard;
    public UIGrid m_MaterialCardGrid;

    public GameObject m_objExpLine;
    public UISprite m_uisprExpRed;
    public UILabel m_uilabLevel;
	public UILabel m_labeExpNum;
	public UILabel m_uilabCoin;
	public UILabel m_uilabPrice;

    private float m_f32Price = 0.0f;
    private Int32 m_n32LegionExpAdd = 0;

    /// <summary>
    /// Clone owned by this component, destroyed and nulled in clearLeftElement;
    /// OnGUIClickDefDetailsLeft reads its card ID, so it must stay null whenever no target is
    /// shown.
    /// </summary>
    private GameObject m_pobjLeftElement;
    private GameObject m_pobjRightElement;

    public UISprite m_uisprEvolution;
    public UISprite m_uisprXujinbi;
    public StringIDLabel m_uisprSelectCard;

    public StringIDLabel m_coins;
    public StringIDLabel m_skillName;
    public StringIDLabel m_washLevel;
    public StringIDLabel m_washTime;

    /// <summary>
    /// Selection shared with the SelectInterface layers; SetStrengthenOpData replaces this
    /// reference with whatever object the layer hands back.
    /// </summary>
    private StrengthenOpData m_StrengthenOpData = new StrengthenOpData();
    /// <summary>
    /// A non-empty value means a preview or result is cached and OnButtonPreview shows it without a
    /// request; clearLeftElement and a failed preview reset it to null.
    /// </summary>
    private string m_strSkillNew;
    private string m_strCoins;
    private string m_strSkillLevel;

    private StrengthenOpData.Type m_EvolutionType;

    /// <summary>
    /// Entry point from OnLoad; the loading state stays open until RNetColor or OnGetUserCardGroup
    /// calls OnLoadOK.
    /// </summary>
    public void Init()
    {
        m_EvolutionType = StrengthenOpData.Type.eCardEvolution;
        m_StrengthenOpData.m_Type = StrengthenOpData.Type.eCardEvolution;
        // DontRequireReceiver keeps the broadcast from logging an error when no child handles
        // OnMsgType.
        gameObject.BroadcastMessage("OnMsgType", 0, SendMessageOptions.DontRequireReceiver);
        HttpClient.Instance.Request("evolution.php?do=getcolor", null, RNetColor);
    }

    /// <summary>
    /// On success stores the server's Color as m_n32MaxStar (int.Parse throws if the value is not
    /// an integer) and goes on to request the card group; on failure it ends loading and leaves the
    /// screen.
    /// </summary>
    private void RNetColor(Response ret)
    {
        if (ret.Success)
        {
            m_StrengthenOpData.m_n32MaxStar = int.Parse(ret.Data["Color"].ToString());
            UserData.Instance.RequestUserCardGroup();
        }
        else
        {
            UISystem.Instance.OnLoadOK(base.gameObject);
            UISystem.Instance.Backward(base.gameObject);
            return;
        }
    }

    private void OnLoad(UISystem.LoadOperation op)
    {
        // Keeps the load pending so the screen is not shown as ready before the server replies
        // arrive.
        op.bInLoading = true;
        Init();
    }

    /// <summary>
    /// Reapplies the current selection through SetStrengthenOpData, which may drop an invalid
    /// target or material before the preview check below reads them.
    /// </summary>
    private void OnRefresh(UISystem.LoadOperation op)
    {
        SetStrengthenOpData(m_StrengthenOpData);

        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthCard);

        // Only preview when a target and exactly one material are present, as SendPreview sends
        // nothing (and never calls back) otherwise.
        if (!String.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID) && m_StrengthenOpData.m_strIDsMaterial.Count == 1)
        {
            // The load stays open until the preview callback calls OnLoadOK.
            op.bInLoading = true;
            SendPreview((ret) =>
            {
                UISystem.Instance.OnLoadOK(gameObject);
                Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthCard);

                // Success shows the cost and skill level at once; failure clears the cache so
                // OnButtonPreview asks the server again.
                if (ret.Success)
                {
                    m_strSkillNew = ret.Data["SkillNew"].ToString();
                    m_strCoins = ret.Data["Coins"].ToString();
                    m_strSkillLevel = ret.Data["SkillLevel"].ToString();
                    m_coins.text = m_strCoins;
                    m_washLevel.text = m_strSkillLevel;
                }
                else
                {
                    m_strSkillNew = null;
                    m_strCoins = null;
                    m_strSkillLevel = null;
                }
            });
        }
    }

    /// <summary>
    /// Ends loading in every case, and leaves the screen on a network error or a server-side
    /// failure.
    /// </summary>
    private void OnGetUserCardGroup(Response ret)
    {
        UISystem.Instance.OnLoadOK(base.gameObject);
        if (ret.NetError || !ret.Success)
        {
            UISystem.Instance.Backward(base.gameObject);
            return;
        }
    }

    /// <summary>
    /// Checks the selection in order: target lookup, mode rule, self-use, then material. The target
    /// is looked up in UserData.Cards when that is non-null, otherwise in CardGroup. Evolution
    /// needs a card at or above CardInfo.m_cn32MaxLevel that has not evolved yet; wash needs an
    /// evolved card. Any failed rule resets target and materials. A material counts only if it
    /// exists and has the same CardId as the target; otherwise the material list is emptied.
    /// </summary>
    public void SetStrengthenOpData(StrengthenOpData opData)
    {
        m_StrengthenOpData = opData;
        // Both views are cleared first so a rejected selection leaves nothing stale on screen.
        clearLeftElement();
        clearRightElement();
        if (!String.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UserCardInfo userCardInfo = null;
            if (UserData.Instance.Cards != null)
            {
                userCardInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
            }
            else if (UserData.Instance.CardGroup != null)
            {
                userCardInfo = UserData.Instance.CardGroup.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
            }

            // An unknown target ID returns early and, unlike the mode checks, leaves the ID and
            // materials in the data.
            if (userCardInfo == null)
            {
                DebugLog.LogError("userCard == null");
                return;
            }

            if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardEvolution)
            {
                // For example, a card one level below m_cn32MaxLevel, or any card with Evolution
                // already set, is rejected here.
                if (userCardInfo.Level<CardInfo.m_cn32MaxLevel || 
                        userCardInfo.Evolution)
                {
                    m_StrengthenOpData.m_strSelectID = null;
                    m_StrengthenOpData.m_strIDsMaterial.Clear();
                    return;
                }
            }

            if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardWash)
            {
                if (!userCardInfo.Evolution)
                {
                    m_StrengthenOpData.m_strSelectID = null;
                    m_StrengthenOpData.m_strIDsMaterial.Clear();
                    return;
                }
            }

            showLeftElement(userCardInfo);

            // Stops a card being its own material: with target A and materials [A], the list
            // becomes empty and falls through to the final else.
            if (m_StrengthenOpData.m_strIDsMaterial.Contains(m_StrengthenOpData.m_strSelectID))
            {
                m_StrengthenOpData.m_strIDsMaterial.Remove(m_StrengthenOpData.m_strSelectID);
            }
            // With two or more materials only an error is logged; the list is kept, no right card
            // is shown, and SendPreview and the action buttons refuse it because they need a count
            // of exactly one.
            if (m_StrengthenOpData.m_strIDsMaterial.Count > 1)
            {
                DebugLog.LogError("have err..card Evolution Wash");
            }
            else if (m_StrengthenOpData.m_strIDsMaterial.Count == 1)
            {
                UserCardInfo materialCardInfo = null;
                if (UserData.Instance.Cards != null)
                {
                    materialCardInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strIDsMaterial[0]);
                }
                else if (UserData.Instance.CardGroup != null)
                {
                    materialCardInfo = UserData.Instance.CardGroup.GetUserCardInfo(m_StrengthenOpData.m_strIDsMaterial[0]);
                }

                if (materialCardInfo == null)
                {
                    DebugLog.LogError("userCard == null: " + m_StrengthenOpData.m_strIDsMaterial[0]);
                    m_StrengthenOpData.m_strIDsMaterial.Clear();
                    return;
                }

                // Cards with different CardId values cannot pair, so the material is dropped and
                // the right view stays empty.
                if (materialCardInfo.CardId != userCardInfo.CardId)
                {
                    m_StrengthenOpData.m_strIDsMaterial.Clear();
                    return;
                }

                showRightElement(materialCardInfo);
            }
            else
            {
                m_StrengthenOpData.m_strIDsMaterial.Clear();
            }
        }
        else
        {
            m_StrengthenOpData.m_strSelectID = null;
            m_StrengthenOpData.m_strIDsMaterial.Clear();
        }
    }

    /// <summary>
    /// The coin and wash-level labels show the preview for the current pair, so they are emptied
    /// along with the target.
    /// </summary>
    void clearLeftElement()
    {
        m_objCardLeftDetails.SetActive(false);
        if (m_pobjLeftElement != null)
        {
            UnityEngine.Object.Destroy(m_pobjLeftElement);
            m_pobjLeftElement = null;
        }
        m_coins.text = string.Empty;
        m_washLevel.text = string.Empty;
        // The preview those labels showed goes with them, so OnButtonPreview asks anew.
        m_strSkillNew = null;
    }

    /// <summary>
    /// Also empties the skill-name and wash-count labels, which showLeftElement fills in wash mode;
    /// SetStrengthenOpData calls this before showLeftElement, so those values survive a refresh.
    /// </summary>
    void clearRightElement()
    {
        m_objCardRightDetails.SetActive(false);
        if (m_pobjRightElement != null)
        {
            UnityEngine.Object.Destroy(m_pobjRightElement);
            m_pobjRightElement = null;
        }
        m_skillName.text = string.Empty;
        m_washTime.text = string.Empty;
    }

    /// <summary>
    /// A null card does nothing, leaving the details panel hidden by an earlier clearLeftElement.
    /// </summary>
    void showLeftElement(UserCardInfo usercardInfo)
    {
        if (usercardInfo == null)
        {
            return;
        }

        m_objCardLeftDetails.SetActive(true);
        GameObject objCard = UnityEngine.Object.Instantiate(m_objCardElement) as GameObject;
        m_pobjLeftElement = objCard;
        objCard.transform.parent = m_CardparentLeft;
        objCard.transform.localPosition = new Vector3(0f, 0f, -1f);
        objCard.transform.localScale = new Vector3(1f, 1f, 1f);
        // The name carries the UserCardId, so each clone is unique under its parent.
        objCard.name = "CardElement_" + usercardInfo.UserCardId;
        UICardElement cardElement = objCard.GetComponent<UICardElement>();
        cardElement.setCard(usercardInfo.UserCardId, usercardInfo.Level, false);

        // Wash mode also shows the card's current new skill, but only when SkillDataBase knows
        // that skill ID, and the number of washes done so far.
        if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardWash)
        {
            if (!string.IsNullOrEmpty(usercardInfo.SkillNew) &&
                Singleton<SkillDataBase>.Instance.GetSkillData(usercardInfo.SkillNew) != null)
            {
                m_skillName.text = Singleton<SkillDataBase>.Instance.GetSkillData(usercardInfo.SkillNew).Name;
            }
            m_washTime.text = usercardInfo.WashTime.ToString();
        }
    }

    /// <summary>
    /// Builds the material view the same way as the target view, without the wash-only labels.
    /// </summary>
    void showRightElement(UserCardInfo usercardInfo)
    {
        if (usercardInfo == null)
        {
            return;
        }
        m_objCardRightDetails.SetActive(true);
        GameObject objCard = UnityEngine.Object.Instantiate(m_objCardElement) as GameObject;
        m_pobjRightElement = objCard;
        objCard.transform.parent = m_CardparentRight;
        objCard.transform.localPosition = new Vector3(0f, 0f, -1f);
        objCard.transform.localScale = new Vector3(1f, 1f, 1f);
        objCard.name = "CardElement_" + usercardInfo.UserCardId;
        UICardElement cardElement = objCard.GetComponent<UICardElement>();
        cardElement.setCard(usercardInfo.UserCardId, usercardInfo.Level, false);
    }

    /// <summary>
    /// Opens the details for the ID stored on the shown card element; does nothing while no target
    /// is shown.
    /// </summary>
    void OnGUIClickDefDetailsLeft()
    {
        if (m_pobjLeftElement != null)
        {
            UICardElement cardElement = m_pobjLeftElement.GetComponent<UICardElement>();
            TiptopCardDetails.CreateCardID(cardElement.ID, null, null, null);
        }
    }

    void OnGUIClickDefDetailsRight()
    {
        if (m_pobjRightElement != null)
        {
            UICardElement cardElement = m_pobjRightElement.GetComponent<UICardElement>();
            TiptopCardDetails.CreateCardID(cardElement.ID, null, null, null);
        }
    }

    /// <summary>
    /// The layer gets the shared data and SetStrengthenOpData as its callback, so a pick goes
    /// through the same checks as a refresh.
    /// </summary>
    private void OnClickSelectCard()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/SelectInterface", (layer) =>
        {
            SelectInterface selectInterface = layer.GetComponent<SelectInterface>();
            selectInterface.Init(m_StrengthenOpData, SelectInterface.InterfaceType.eCard, SetStrengthenOpData);
        });
    }

    /// <summary>
    /// A material can only be chosen after a target, because SetStrengthenOpData matches the
    /// material's CardId against the target's.
    /// </summary>
    private void OnClickSelectMaterial()
    {
        if (String.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("evoNoTarget", "dialog_sclose");
            });
        }
        else
        {
            UISystem.Instance.CreateLayer("StrengthenRoom/SelectInterface", (layer) =>
            {
                SelectInterface selectInterface = layer.GetComponent<SelectInterface>();
                selectInterface.Init(m_StrengthenOpData, SelectInterface.InterfaceType.eCardMaterial, SetStrengthenOpData);
            });
        }
    }

    private void OnClickBackButton()
    {
        UISystem.Instance.Backward(base.gameObject);
    }

    /// <summary>
    /// Any type other than the two modes does nothing.
    /// </summary>
    private void OnButtonEvolution()
    {
        if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardEvolution)
        {
            OnButtonEvolutionCard();
        }
        else if (m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardWash)
        {
            OnButtonWashCard();
        }
    }

    /// <summary>
    /// Uses the cached preview when there is one, otherwise requests it. The target is looked up
    /// only in UserData.Cards, not in CardGroup. The result layer gets true as its last argument
    /// here, while the evolution and wash replies pass false.
    /// </summary>
    private void OnButtonPreview()
    {
        if (!String.IsNullOrEmpty(m_strSkillNew))
        {
            UserCardInfo cardInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", (layer) =>
            {
                StrengthenResult strengthenResult = layer.GetComponent<StrengthenResult>();
                strengthenResult.InitEvolutionCard(cardInfo.UserCardId, m_strSkillNew, m_strSkillLevel, cardInfo.SkillNew, cardInfo.WashTime, true);
            });
        }
        else
        {
            // SendPreview opens the loading state, so this callback closes it before anything
            // else.
            SendPreview((ret) =>
            {
                DebugLog.Log("PreviewCard " + ret.ToJson());
                UISystem.Instance.OnLoadOK(gameObject);
                if (ret.Success)
                {
                    UserCardInfo cardInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);
                    m_strSkillNew = ret.Data["SkillNew"].ToString();
                    m_strCoins = ret.Data["Coins"].ToString();
                    m_strSkillLevel = ret.Data["SkillLevel"].ToString();

                    UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", (layer) =>
                    {
                        StrengthenResult strengthenResult = layer.GetComponent<StrengthenResult>();
                        strengthenResult.InitEvolutionCard(cardInfo.UserCardId, m_strSkillNew, m_strSkillLevel, cardInfo.SkillNew, cardInfo.WashTime, true);
                    });
                }
            });
        }
    }

    /// <summary>
    /// Shows a message and returns without calling the callback when there is no target or the
    /// material count is not exactly one, so the callback runs only after a request is sent. Once a
    /// request goes out, the callback must call OnLoadOK to end the loading that starts here.
    /// </summary>
    private void SendPreview(HttpClient.OnResponse callback)
    {
        if (String.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("evoNoTarget", "dialog_sclose");
            });
            return;
        }
        if (m_StrengthenOpData.m_strIDsMaterial.Count != 1)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("rushNoStuff", "dialog_sclose");
            });
            return;
        }
        UISystem.Instance.ShowLoading(gameObject);
        WWWForm w = new WWWForm();
        // The material goes as UserCardId2 and the target as UserCardId1, the same order as in the
        // evolution and wash requests.
        w.AddField("UserCardId2", m_StrengthenOpData.m_strIDsMaterial[0]);
        w.AddField("UserCardId1", m_StrengthenOpData.m_strSelectID);
        // Type is 1 in evolution mode and 2 otherwise, so wash mode sends 2.
        w.AddField("Type",
                    m_StrengthenOpData.m_Type == StrengthenOpData.Type.eCardEvolution ?
                    1 : 2);
        HttpClient.Instance.Request("evolution.php?do=Preview", w, callback);
    }

    /// <summary>
    /// Repeats the SendPreview checks, so the server only gets a request with a target and exactly
    /// one material.
    /// </summary>
    private void OnButtonEvolutionCard()
    {
        if (String.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("evoNoTarget", "dialog_sclose");
            });
            return;
        }
        if (m_StrengthenOpData.m_strIDsMaterial.Count != 1)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("rushNoStuff", "dialog_sclose");
            });
            return;
        }
        UISystem.Instance.ShowLoading(gameObject);
        WWWForm w = new WWWForm();
        w.AddField("UserCardId2", m_StrengthenOpData.m_strIDsMaterial[0]);
        w.AddField("UserCardId1", m_StrengthenOpData.m_strSelectID);
        // The evolution request has no do parameter, unlike the preview and wash requests.
        HttpClient.Instance.Request("evolution.php?", w, OnAckEvolutionCard);
    }

    /// <summary>
    /// Same checks and form as the evolution request, posted to the Wash action.
    /// </summary>
    private void OnButtonWashCard()
    {
        if (String.IsNullOrEmpty(m_StrengthenOpData.m_strSelectID))
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("evoNoTarget", "dialog_sclose");
            });
            return;
        }
        if (m_StrengthenOpData.m_strIDsMaterial.Count != 1)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (layer) =>
            {
                Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
                msgBox.Init("rushNoStuff", "dialog_sclose");
            });
            return;
        }
        UISystem.Instance.ShowLoading(gameObject);
        WWWForm w = new WWWForm();
        w.AddField("UserCardId2", m_StrengthenOpData.m_strIDsMaterial[0]);
        w.AddField("UserCardId1", m_StrengthenOpData.m_strSelectID);
        HttpClient.Instance.Request("evolution.php?do=Wash", w, OnAckWashCard);
    }

    /// <summary>
    /// On success the reply's Coins value is subtracted from the local balance (a balance of 1000
    /// and Coins of 200 leave 800). The old skill and wash count are saved in locals before
    /// UpdateCard, so the result layer gets the values from before this update. Clearing the
    /// material means the next action needs a new material pick. On failure it only ends loading.
    /// </summary>
    private void OnAckEvolutionCard(Response ret)
    {
        UISystem.Instance.OnLoadOK(base.gameObject);
        DebugLog.Log("UserCards " + ret.ToJson());
        if (ret.Success)
        {
            // int.Parse throws if Coins is not an integer, and then the result layer and card
            // update below are skipped.
            UserData.Instance.Info.Coins -= int.Parse(ret.Data["Coins"].ToString());
            UserCardInfo cardInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);

            m_strSkillNew = ret.Data["SkillNew"].ToString();
            m_strCoins = ret.Data["Coins"].ToString();
            m_strSkillLevel = ret.Data["SkillLevel"].ToString();
            string skillOld = cardInfo.SkillNew;
            int washTime = cardInfo.WashTime;

            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", (layer) =>
            {
                StrengthenResult strengthenResult = layer.GetComponent<StrengthenResult>();
                strengthenResult.InitEvolutionCard(cardInfo.UserCardId, m_strSkillNew, m_strSkillLevel, skillOld, washTime, false);
            });

            UserData.Instance.UpdateCard(cardInfo.UserCardId, m_strSkillNew);
            m_StrengthenOpData.m_strIDsMaterial.Clear();
        }
    }

    /// <summary>
    /// Handles the wash reply the same way as the evolution reply: deduct coins, save the old skill
    /// and wash count, show the result, update the card, clear the material.
    /// </summary>
    private void OnAckWashCard(Response ret)
    {
        DebugLog.Log("UserCards " + ret.ToJson());
        UISystem.Instance.OnLoadOK(base.gameObject);
        if (ret.Success)
        {
            UserData.Instance.Info.Coins -= int.Parse(ret.Data["Coins"].ToString());
            // The target is looked up only in UserData.Cards; the lookup result is used without a
            // null check.
            UserCardInfo cardInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpData.m_strSelectID);

            m_strSkillNew = ret.Data["SkillNew"].ToString();
            m_strCoins = ret.Data["Coins"].ToString();
            m_strSkillLevel = ret.Data["SkillLevel"].ToString();
            string skillOld = cardInfo.SkillNew;
            int washTime = cardInfo.WashTime;

            UISystem.Instance.CreateLayer("StrengthenRoom/StrengthenResult", (layer) =>
            {
                StrengthenResult strengthenResult = layer.GetComponent<StrengthenResult>();
                strengthenResult.InitEvolutionCard(cardInfo.UserCardId, m_strSkillNew, m_strSkillLevel, skillOld, washTime, false);
            });

            UserData.Instance.UpdateCard(cardInfo.UserCardId, m_strSkillNew);
            m_StrengthenOpData.m_strIDsMaterial.Clear();
        }
    }

    /// <summary>
    /// Toggle handler that acts only when checked. It drops the whole selection, because a target
    /// valid in one mode fails the other's rule (evolution needs an unevolved card, wash an evolved
    /// one), then switches the sprites and the select-button label to evolution.
    /// </summary>
    private void OnEvolution(bool mChecked)
    {
        if (mChecked)
        {
            m_StrengthenOpData.m_strSelectID = null;
            m_StrengthenOpData.m_strIDsMaterial.Clear();

            clearLeftElement();
            clearRightElement();

            m_StrengthenOpData.m_Type = StrengthenOpData.Type.eCardEvolution;
            m_uisprEvolution.spriteName = "round_jinhua";
            m_uisprXujinbi.spriteName = "bencijinhuaxujinbi";
            m_uisprSelectCard.stringID = "choiceBtn_evoTargetLabel";

            m_coins.text = string.Empty;
            m_skillName.text = string.Empty;
            m_washLevel.text = string.Empty;
            m_washTime.text = string.Empty;
        }
    }

    /// <summary>
    /// Same reset as OnEvolution, but it sets wash mode and the wash sprites and label; later
    /// SetStrengthenOpData calls use the wash rule.
    /// </summary>
    private void OnWash(bool mChecked)
    {
        if (mChecked)
        {
            m_StrengthenOpData.m_strSelectID = null;
            m_StrengthenOpData.m_strIDsMaterial.Clear();

            clearLeftElement();
            clearRightElement();

            m_StrengthenOpData.m_Type = StrengthenOpData.Type.eCardWash;
            m_uisprEvolution.spriteName = "round_xilian";
            m_uisprXujinbi.spriteName = "bencixilianxujinbi";
            m_uisprSelectCard.stringID = "choiceBtn_rushTargetLabel";

            m_coins.text = string.Empty;
            m_skillName.text = string.Empty;
            m_washLevel.text = string.Empty;
            m_washTime.text = string.Empty;
        }
    }
}
