/*
 * Drives a sell screen that keeps two lists of material IDs, one for cards and one for runes, each
 * held in its own StrengthenOpData. A SelectInterface layer edits those lists directly and calls
 * SetStrengthenCard or SetStrengthenRune back, which rebuilds the matching DynamisObj list and
 * recomputes the total price from the card and rune databases. OnSell shows a confirmation box
 * first when any card has 4 or more stars or level 5 or more, or any rune has 4 or more stars.
 * SellCard then posts both ID lists joined with underscores. On success OnSellResult adds the last
 * computed price to the cached coin count and empties both lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SellMsg : MonoBehaviour
{

    /// <summary>
    /// Shows the player's coin count, refreshed from UserData on load, refresh and after a
    /// successful sale.
    /// </summary>
    public UILabel m_uilabCoin;

    /// <summary>
    /// Shows the card price plus the rune price as last summed by SetPrice.
    /// </summary>
    public UILabel m_uilabPrice;

    /// <summary>
    /// Sum of card material prices from the latest SetPrice; OnSellResult adds it to the coin
    /// count, so it must be current before a sale answer arrives.
    /// </summary>
    int m_n32CardPrice;

    int m_n32RunePrice;

    int m_n32Coins;

    /// <summary>
    /// Shared with the SelectInterface layer opened by OnSelectCard, which writes chosen IDs into
    /// m_strIDsMaterial; every list, price and request here reads that same list.
    /// </summary>
    StrengthenOpData m_StrengthenOpCard = new StrengthenOpData();

    StrengthenOpData m_StrengthenOpRune = new StrengthenOpData();

    public StringIDLabel m_strIDLabelCard;
    public StringIDLabel m_strIDLabelRune;

    public DynamisObj m_DynamisObj_Card;
    public DynamisObj m_DynamisObj_Rune;

    void Awake()
    {
        m_strIDLabelCard.stringID = "选择材料卡牌";
        m_strIDLabelRune.stringID = "选择材料符文";
    }

    /// <summary>
    /// The callbacks are hooked up before any Init call on the DynamisObj lists, so each created
    /// row gets filled with its ID. bInLoading keeps the layer loading until OnGetUserCardGroup
    /// calls OnLoadOK.
    /// </summary>
    void OnLoad(UISystem.LoadOperation op)
    {
        m_DynamisObj_Card.m_CreateObjCallback = AddObjCallBack_Card;
        m_DynamisObj_Rune.m_CreateObjCallback = AddObjCallBack_Rune;

        op.bInLoading = true;

        m_n32CardPrice = 0;
        m_n32RunePrice = 0;
        m_uilabCoin.text = UserData.Instance.Info.Coins.ToString();

        UserData.Instance.RequestUserCardGroup();
    }


    void OnRefresh(UISystem.LoadOperation op)
    {
        m_uilabCoin.text = UserData.Instance.Info.Coins.ToString();
        DynamisAddCards();
        DynamisAddRunes();
        SetPrice();
    }

    /// <summary>
    /// The load is reported as finished whatever the result; on a network error or a failed
    /// response the layer is then closed again.
    /// </summary>
    void OnGetUserCardGroup(Response ret)
    {
        UISystem.Instance.OnLoadOK(gameObject);

        if (ret.NetError || !ret.Success)
        {
            UISystem.Instance.Backward(gameObject);
            return;
        }
    }

    // 强化卡牌
    public void SetStrengthenCard(StrengthenOpData opData)
    {
        DynamisAddCards();
        SetPrice();
    }

    // 强化符文
    public void SetStrengthenRune(StrengthenOpData opData)
    {
        DynamisAddRunes();
        SetPrice();
    }


    /// <summary>
    /// Recomputes both totals from scratch on every call, so removals need no subtraction. IDs with
    /// no user record are skipped. Example: cards priced 100 and 250 plus one rune priced 50 give
    /// 350 + 50 and the label reads "400".
    /// </summary>
    void SetPrice()
    {
        m_n32CardPrice = 0;
        foreach (var id in m_StrengthenOpCard.m_strIDsMaterial)
        {
            UserCardInfo userInfo = UserData.Instance.Cards.GetUserCardInfo(id);
            if (userInfo != null)
            {
                CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(userInfo.CardId);

                m_n32CardPrice += cardInfo.Price;
            }
        }

        m_n32RunePrice = 0;
        foreach (var id in m_StrengthenOpRune.m_strIDsMaterial)
        {
            UserRuneInfo userInfo = UserData.Instance.Runes.GetUserRuneInfo(id);
            if (userInfo != null)
            {
                RuneInfo runeInfo = Singleton<RuneDataBase>.Instance.GetRuneForID(userInfo.RuneId);

                m_n32RunePrice += runeInfo.Price;
            }
        }

        m_uilabPrice.text = (m_n32CardPrice + m_n32RunePrice).ToString();
    }


    /// <summary>
    /// Unlike SetPrice, there is no null check here, so an ID missing from UserData.Cards fails on
    /// userInfo.CardId.
    /// </summary>
    int calculateCardCoins(string id)
    {
        UserCardInfo userInfo = UserData.Instance.Cards.GetUserCardInfo(id);
        CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(userInfo.CardId);
        return cardInfo.Price;
    }

    int calculateRuneCoins(string id)
    {
        UserRuneInfo userInfo = UserData.Instance.Runes.GetUserRuneInfo(id);
        RuneInfo runeInfo = Singleton<RuneDataBase>.Instance.GetRuneForID(userInfo.RuneId);
        return runeInfo.Price;
    }

    /// <summary>
    /// Contains guards Remove, which drops only the first matching ID. The list and price are
    /// rebuilt even when the ID was not present.
    /// </summary>
    void OnRemoveCard(string id)
    {
        if (m_StrengthenOpCard.m_strIDsMaterial.Contains(id))
        {
            m_StrengthenOpCard.m_strIDsMaterial.Remove(id);
        }

        DynamisAddCards();
        SetPrice();
    }

    void OnRemoveRune(string id)
    {
        if (m_StrengthenOpRune.m_strIDsMaterial.Contains(id))
        {
            m_StrengthenOpRune.m_strIDsMaterial.Remove(id);
        }

        DynamisAddRunes();
        SetPrice();
    }

    /// <summary>
    /// Only the first warning that applies is shown; both boxes use the same text key and callback.
    /// With no warning, SellCard(1) sends at once as if the box had been agreed.
    /// </summary>
    void OnSell()
    {
        if (haveEliteStarCard())
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate(GameObject layer)
            {
                Agree_Cancel_MsgBox mb = layer.GetComponent<Agree_Cancel_MsgBox>();
                mb.Init("四星符文卡牌出售提示");
                mb.SetCallback(SellCard);
            });
            return;
        }

        if (haveEliteStarRune())
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate(GameObject layer)
            {
                Agree_Cancel_MsgBox mb = layer.GetComponent<Agree_Cancel_MsgBox>();
                mb.Init("四星符文卡牌出售提示");
                mb.SetCallback(SellCard);
            });
            return;
        }

        SellCard(1);
    }

    /// <summary>
    /// Only 1 sends the request; any other value the message box passes back sends nothing.
    /// </summary>
    void SellCard(int ret)
    {
        if (ret == 1)
        {
            WWWForm form = new WWWForm();
            form.AddField("Cards", getPreyCards());
            form.AddField("Runes", getPreyRunes());
            HttpClient.Instance.Request("card.php?do=SaleCardRunes", form, OnSellResult);
        }
    }

    /// <summary>
    /// Coins are added before the prices are reset, because the sum uses m_n32CardPrice and
    /// m_n32RunePrice. The amount comes from the local totals, not from the response.
    /// </summary>
    void OnSellResult(Response ret)
    {
        DebugLog.Log("----------  " + ret.ToJson());
        if (ret.Success)
        {
            UserData.Instance.Info.Coins += m_n32CardPrice + m_n32RunePrice;

            // 清除数据
            m_StrengthenOpCard.m_strIDsMaterial.Clear();
            m_StrengthenOpRune.m_strIDsMaterial.Clear();
            // 重置价格

            m_n32CardPrice = 0;
            m_n32RunePrice = 0;

            // With both lists cleared, these rebuild empty lists and a price of 0; the SetPrice
            // after them repeats that work.
            SetStrengthenCard(m_StrengthenOpCard);
            SetStrengthenRune(m_StrengthenOpRune);

            SetPrice();

            m_uilabCoin.text = UserData.Instance.Info.Coins.ToString();
        }
    }

    //判断是是否4星 或精英开始
    bool haveEliteStarCard()
    {
        for (int i = 0; i < m_StrengthenOpCard.m_strIDsMaterial.Count; i++)
        {
            UserCardInfo userInfo = UserData.Instance.Cards.GetUserCardInfo(m_StrengthenOpCard.m_strIDsMaterial[i]);
            if (userInfo == null)
            {
                continue;
            }
            CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(userInfo.CardId);
            // 4星出售提示
            if (cardInfo.Star >= 4)
            {
                return true;
            }
            // 5级出售提示
            if (userInfo.Level >= 5)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runes are checked for stars only; level does not count here.
    /// </summary>
    bool haveEliteStarRune()
    {
        for (int i = 0; i < m_StrengthenOpRune.m_strIDsMaterial.Count; i++)
        {
            UserRuneInfo userInfo = UserData.Instance.Runes.GetUserRuneInfo(m_StrengthenOpRune.m_strIDsMaterial[i]);
            if (userInfo == null)
            {
                continue;
            }
            RuneInfo runeInfo = Singleton<RuneDataBase>.Instance.GetRuneForID(userInfo.RuneId);
            // 4星出售提示
            if (runeInfo.Star >= 4)
            {
                return true;
            }
        }
        return false;
    }
    //判断是是否4星 或精英结束

    void OnSelectCard()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/SelectInterface", delegate(GameObject layer)
        {
            SelectInterface si = layer.GetComponent<SelectInterface>();
            si.Init(m_StrengthenOpCard, SelectInterface.InterfaceType.eCardMaterial, SetStrengthenCard);
        });
    }

    void OnSelectRune()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/SelectInterface", delegate(GameObject layer)
        {
            SelectInterface si = layer.GetComponent<SelectInterface>();
            si.Init(m_StrengthenOpRune, SelectInterface.InterfaceType.eRuneMaterial, SetStrengthenRune);
        });
    }

    void OnClickBackButton()
    {
        UISystem.Instance.Backward(gameObject);
    }


    /// <summary>
    /// Joins the IDs with '_' and no trailing separator: ["a","b","c"] gives "a_b_c", and an empty
    /// list gives an empty string.
    /// </summary>
    string getPreyCards()
    {
        string strcards = string.Empty;
        for (int i = 0; i < m_StrengthenOpCard.m_strIDsMaterial.Count; i++)
        {
            if (i != 0)
            {
                strcards += '_';
            }
            strcards += m_StrengthenOpCard.m_strIDsMaterial[i];
        }
        return strcards;
    }

    string getPreyRunes()
    {
        string strpreyRunes = string.Empty;
        for (int i = 0; i < m_StrengthenOpRune.m_strIDsMaterial.Count; i++)
        {
            if (i != 0)
            {
                strpreyRunes += '_';
            }
            strpreyRunes += m_StrengthenOpRune.m_strIDsMaterial[i];
        }
        return strpreyRunes;
    }

    /// <summary>
    /// Copies the IDs into a JSON array, one string element per ID. An empty list still passes an
    /// empty array to Init.
    /// </summary>
    void DynamisAddCards()
    {
        LitJson.JsonData jarr = LitJson.JsonMapper.ToObject("[]");

        string[] strcards = null;

        strcards = m_StrengthenOpCard.m_strIDsMaterial.ToArray();

        if (strcards.Length > 0)
        {
            for (int i = 0; i < strcards.Length; i++)
            {
                jarr.Add(strcards[i]);
            }
        }

        m_DynamisObj_Card.Init(jarr);
    }

    void DynamisAddRunes()
    {
        LitJson.JsonData jarr = LitJson.JsonMapper.ToObject("[]");

        string[] strRune = null;


        strRune = m_StrengthenOpRune.m_strIDsMaterial.ToArray();

        if (strRune.Length > 0)
        {
            for (int i = 0; i < strRune.Length; i++)
            {
                jarr.Add(strRune[i]);
            }
        }

        m_DynamisObj_Rune.Init(jarr);
    }

    /// <summary>
    /// Turns the JSON element back into the ID string and hands it to the row's PreyCardRune
    /// component.
    /// </summary>
    void AddObjCallBack_Card(GameObject obj, LitJson.JsonData data)
    {
        string strData = data.ToString();
        PreyCardRune cardRune = obj.GetComponent<PreyCardRune>();
        cardRune.SetCard(strData);
    }

    void AddObjCallBack_Rune(GameObject obj, LitJson.JsonData data)
    {
        string strData = data.ToString();
        PreyCardRune cardRune = obj.GetComponent<PreyCardRune>();
        cardRune.SetRune(strData);
    }
}
