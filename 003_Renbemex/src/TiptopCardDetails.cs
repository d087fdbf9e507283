/*
 * Shows a popup with the details of one card or rune, or steps through several cards given as one
 * underscore-separated id string. The static Create methods ask UISystem to build the prefab box,
 * then configure its buttons with SetBtnSprite and call one of the Show methods on the new
 * instance. A tap on the box either closes it or, during a card sequence, plays the black fade
 * tween; the fade's finish handler OnBlackAlphaFinish1 shows the next id and fades back in. Static
 * fields written by the Create methods tell that handler which ShowBaseCards form to continue
 * with. Every closing path destroys the box first and then reports a button code to
 * m_onClickCallBack and a separate code to the inherited m_pfunCallback.
 */
using System;
using UnityEngine;

public class TiptopCardDetails : MessageBox
{
    /// <summary>
    /// Resource path passed by every Create method to UISystem.CreateMessageBox. The created layer
    /// must carry a TiptopCardDetails component, because each creation callback uses the result of
    /// GetComponent directly.
    /// </summary>
    private const string m_cstrPrefabSelf = "CommonWindows/TiptopCardDetails";

    public GameObject m_TipCardObj;
    public GameObject m_TipRuneObj;
    public TipCardMsg m_TipCardMsg;
    public TipRuneMsg m_TipRuneMsg;

    /// <summary>
    /// Id reported to m_onClickCallBack when the box closes. ShowCardID and ShowRuneID set it on a
    /// successful lookup, and the ShowBase*ID methods always set it. ShowBaseCards never sets it,
    /// so a card sequence reports whatever value it held before.
    /// </summary>
    public string m_strID;//点OK后返回的ID
    /// <summary>
    /// Ids still to show in a card sequence, or the single remaining id once no underscore is left.
    /// OnBlackAlphaFinish1 feeds it back into ShowBaseCards.
    /// </summary>
    public string m_strIDs;
    /// <summary>
    /// Set to true the first time ShowBaseCards meets more than one id, and never reset.
    /// OnBlackAlphaFinish1 reads it to decide between advancing to the next card and closing.
    /// </summary>
    private bool m_bIsShowCards = false;
    // 最后一个ID标识
    private bool m_bLastCard = true;
    // 最后一个ID显示的时间
    public float m_fDuration = 2.0f;

    // 主框显示的文本
    public StringIDLabel m_strIDTxt1;

    public UIButton m_BtnDown;
    public UIButton m_BtnUp;
    public UIButton m_BtnSkip;

    /// <summary>
    /// btnid codes as the handlers below pass them: 0 is the up button, 1 the down button, 2 a
    /// background tap or Cancel, and 3 skip.
    /// </summary>
    public delegate void OnClickBtn(string id, int btnid);
    public OnClickBtn m_onClickCallBack;

    public TweenAlpha m_texBlackPlane;

    private bool m_bSkip = false;
    /// <summary>
    /// Static, so the value is shared by every instance. It records which Create method ran last,
    /// and OnBlackAlphaFinish1 reads it to choose the ShowBaseCards overload. m_strlevel and
    /// m_strexp likewise keep the tournament level and exp strings for the later cards of a
    /// sequence. Creating another box overwrites all three for any box that is still open.
    /// </summary>
    private static string m_strSource = "base";
    static String m_strlevel;
    static String m_strexp;
    private void Awake()
    {
        m_strIDTxt1.stringID = "请点击屏幕";
    }

    /// <summary>
    /// Creation is asynchronous: the lambda captures the arguments and runs once UISystem has built
    /// the layer. It sets up the buttons first, then shows the user card found by userID.
    /// </summary>
    public static void CreateCardID( string userID, string btnUp, string btnDown, OnClickBtn callback )
    {
        
				UISystem.Instance.CreateMessageBox( m_cstrPrefabSelf, delegate(GameObject layer) {
						  TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
                          o.SetBtnSprite(btnUp, btnDown, callback);
                  o.ShowCardID(userID);
                    
                });
    }
    /// <summary>
    /// 符文版
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="btnUp"></param>
    /// <param name="btnDown"></param>
    /// <param name="callback"></param>
    public static void CreateRuneID(string userID, string btnUp, string btnDown, OnClickBtn callback)
    {

        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
            TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
            o.SetBtnSprite(btnUp, btnDown, callback);
            o.ShowRuneID(userID);

        });
    }
    /// <summary>
    /// These short overloads pass null sprite names, so both buttons are hidden and no click
    /// callback is stored. The base forms also use level 0, exp 0 and a hidden exp display, except
    /// the level overload, which keeps the given level.
    /// </summary>
    public static void CreateCardID(string userID) { CreateCardID(userID, null, null, null); }
    public static void CreateRuneID(string userID) { CreateRuneID(userID, null, null, null); }
    public static void CreateBaseCardID(string id) { CreateBaseCardID(id, null, null, null, false); }
    public static void CreateBaseRuneID(string id) { CreateBaseRuneID(id, null, null, null, false); }
    public static void CreateBaseCardID(string id, int level) { CreateBaseCardID(id, level, 0, null, null, null, false); }

    public static void CreateBaseCardID(string id, string btnUp, string btnDown, OnClickBtn callback, bool showExp)
    {
        CreateBaseCardID(id, 0, 0, btnUp, btnDown, callback, showExp);
    }

    public static void CreateBaseRuneID(string id, string btnUp, string btnDown, OnClickBtn callback, bool showExp)
    {
        CreateBaseRuneID(id, 0, 0, btnUp, btnDown, callback, showExp);
    }

    /// <summary>
    /// Shows a card by its definition id with the caller's level and exp, without looking up any
    /// user card.
    /// </summary>
    public static void CreateBaseCardID(string id, int level, int exp,string btnUp, string btnDown, OnClickBtn callback, bool showExp)
    {

        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
                          TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
                          o.SetBtnSprite(btnUp, btnDown, callback);
                          o.ShowBaseCardID(id, level, exp, showExp);
        });
    }

    public static void CreateBaseRuneID(string id, int level, int exp,string btnUp, string btnDown, OnClickBtn callback, bool showExp)
    {

        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
                          TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
                          o.SetBtnSprite(btnUp, btnDown, callback);
                          o.ShowBaseRuneID(id, level, exp, showExp);
        });
    }
    public static void CreateBaseCards(string ids, OnClickBtn callback)
    {
        CreateBaseCards(ids, false, callback);
    }
    /// <summary>
    /// showSkip 是否显示skip按键
    /// </summary>
    /// <param name="ids"></param>
    /// <param name="callback"></param>
    public static void CreateBaseCards(string ids, bool showSkip, OnClickBtn callback)
    {
        // Resets the shared source, so a tournament sequence run earlier does not make
        // OnBlackAlphaFinish1 continue with the tournament overload.
        m_strSource = "base";
        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
                          TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
                          o.SetBtnSprite(null, null, callback);
                          o.ShowBaseCards(ids, showSkip);
            
        });
    }
    /// <summary>
    /// Tournament sequence: level and exp are stored statically, so every later card in ids is
    /// shown at the same level. An empty exp makes ShowBaseCards take each card's exp from its own
    /// ExpArray.
    /// </summary>
    public static void CreateTournamentCards(string ids, String level, string exp, OnClickBtn callback)
    {
        m_strSource = "Tournament";
        m_strlevel = level;
        m_strexp = exp;
        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
            				  TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
                          o.SetBtnSprite(null, null, callback);
                          o.ShowBaseCards(ids, level, exp);
        });
        
    }
    /// <summary>
    /// 竞技场结果
    /// </summary>
    /// <param name="cardid"></param>
    /// <param name="level"></param>
    /// <param name="callback"></param>
    public static void CreateTournamentCard(string cardid,string btnUp,string btnDown,String level,String exp, OnClickBtn callback,bool showExp)
    {
        m_strSource = "Tournament";
        m_strlevel = level;
        m_strexp = exp;
        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
            TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
            o.SetBtnSprite(btnUp, btnDown, callback);
            // Here level and exp must both be integer strings. int.Parse throws on an empty or
            // non-numeric value, and this method does not fill in an empty exp the way
            // ShowBaseCards does.
            o.ShowBaseCardID(cardid, int.Parse(level), int.Parse(exp), showExp);
        });
        
    }
    public static void CreateBaseCardID(string id, int level, int exp, string btnUp,string btnDown, bool showExp, bool evolution, int washTime, string skillNew, OnClickBtn callback)
    {

        UISystem.Instance.CreateMessageBox(m_cstrPrefabSelf, delegate(GameObject layer)
        {
            TiptopCardDetails o = layer.GetComponent<TiptopCardDetails>();
            o.SetBtnSprite(btnUp, btnDown, callback);
            o.ShowBaseCardID(id, level, exp, showExp, evolution, washTime, skillNew);
        });
    }
    /// <summary>
    /// A null or empty sprite name hides that button; otherwise the name goes on the first UISprite
    /// under the button. The callback is stored even when it is null, replacing any earlier one.
    /// </summary>
    public void SetBtnSprite(string btnUp, string btnDown, OnClickBtn callback)
    {
        if (string.IsNullOrEmpty(btnUp))
        {
            m_BtnUp.gameObject.SetActive(false);
        }
        else
        {
            UISprite spr = m_BtnUp.GetComponentInChildren<UISprite>();
            spr.spriteName = btnUp;
        }
        if (string.IsNullOrEmpty(btnDown))
        {
            m_BtnDown.gameObject.SetActive(false);
        }
        else
        {
            var spr = m_BtnDown.GetComponentInChildren<UISprite>();
            spr.spriteName = btnDown;
        }
        m_onClickCallBack = callback;
    }
    /// <summary>
    /// Looks the user card up in CardGroup first and falls back to Cards. With no match both panels
    /// are hidden and m_strID is left unchanged.
    /// </summary>
    public void ShowCardID(string userID)
    {
        UserCardInfo uci = null;
        if (UserData.Instance.CardGroup != null)
        {
            uci = UserData.Instance.CardGroup.GetUserCardInfo(userID.ToString());
        }
        if (uci == null && UserData.Instance.Cards != null)
        {
            uci = UserData.Instance.Cards.GetUserCardInfo(userID.ToString());
        }
        if (uci == null)
        {
            m_TipCardMsg.gameObject.SetActive(false);
            m_TipRuneMsg.gameObject.SetActive(false);
            return;
        }
        CardInfo ci = CardDataBase.Instance.GetCardForID(uci.CardId);
        // Without a card definition the card is still shown, but with level and exp forced to 0
        // and m_strID not set.
        if (ci == null)
        {
            m_TipCardMsg.setCardID(uci.CardId, 0, 0, uci.Evolution, uci.WashTime, uci.SkillNew);
            m_TipCardMsg.gameObject.SetActive(true);
            m_TipRuneMsg.gameObject.SetActive(false);
            m_texBlackPlane.gameObject.SetActive(false);
            m_BtnSkip.gameObject.SetActive(false);
            return;
        }
        m_strID = userID;
        int level = uci.Level;
        int exp = uci.Exp;
        m_TipCardMsg.setCardID(uci.CardId, level, exp, uci.Evolution, uci.WashTime, uci.SkillNew);
        m_TipCardMsg.gameObject.SetActive(true);
        m_TipRuneMsg.gameObject.SetActive(false);
        m_texBlackPlane.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);
    }
    /// <summary>
    /// 单个符文
    /// </summary>
    /// <param name="userID"></param>
    public void ShowRuneID(string userID)
    {
        // Uses the same lookup order as ShowCardID, with Runes as the fallback. With no match both
        // panels are hidden and m_strID is not set.
        UserRuneInfo userRune = null;
        if (UserData.Instance.CardGroup != null)
        {
            userRune = UserData.Instance.CardGroup.GetUserRuneInfo(userID);
        }
        if (userRune == null && UserData.Instance.Runes != null)
        {
            userRune = UserData.Instance.Runes.GetUserRuneInfo(userID);
        }
        if (userRune == null)
        {
            m_TipCardMsg.gameObject.SetActive(false);
            m_TipRuneMsg.gameObject.SetActive(false);
            return;
        }
        m_strID = userID;
        m_TipRuneMsg.setRuneID(userRune.RuneId, userRune.Level, userRune.Exp);
        m_TipCardMsg.gameObject.SetActive(false);
        m_TipRuneMsg.gameObject.SetActive(true);
        m_texBlackPlane.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);

    }
    /// <summary>
    /// 显示指定的卡牌信息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    public void ShowBaseCardID(string id, int level, int exp, bool showExp)
    {
        // Unlike ShowCardID, the id here is passed straight to TipCardMsg together with the
        // caller's level and exp. No user data is consulted.
        m_strID = id;

        m_TipCardMsg.setCardID(m_strID, level, exp);//查表获取卡牌信息
        m_TipCardMsg.showExp(showExp);

        m_TipCardMsg.gameObject.SetActive(true);
        m_TipRuneMsg.gameObject.SetActive(false);

        m_texBlackPlane.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);
    }
    /// <summary>
    /// evolution, washTime and skillNew are forwarded so that TipCardMsg can show the same values
    /// ShowCardID reads from a user card.
    /// </summary>
    public void ShowBaseCardID(string id, int level, int exp, bool showExp, bool evolution, int washTime, string skillNew)
    {
        m_strID = id;

        m_TipCardMsg.setCardID(m_strID, level, exp, evolution, washTime, skillNew);//查表获取卡牌信息
        m_TipCardMsg.showExp(showExp);

        m_TipCardMsg.gameObject.SetActive(true);
        m_TipRuneMsg.gameObject.SetActive(false);

        m_texBlackPlane.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);
    }
    /// <summary>
    /// 查看符文
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    /// <param name="exp"></param>
    /// <param name="showExp"></param>
    public void ShowBaseRuneID(string id, int level, int exp, bool showExp)
    {
        // Rune counterpart of ShowBaseCardID: it shows the rune panel, hides the card panel, and
        // uses the id directly without any user lookup.
        m_strID = id;

        m_TipRuneMsg.setRuneID(m_strID, level, exp);//查表获取符文信息
        m_TipRuneMsg.showExp(showExp);

        m_TipCardMsg.gameObject.SetActive(false);
        m_TipRuneMsg.gameObject.SetActive(true);

        m_texBlackPlane.gameObject.SetActive(false);
        m_BtnSkip.gameObject.SetActive(false);

    }
    public void ShowBaseCards(string ids)
    {
        ShowBaseCards(ids, false);
    }
    /// <summary>
    /// showSkip 是否显示skip键
    /// </summary>
    /// <param name="ids"></param>
    public void ShowBaseCards(string ids, bool showSkip)
    {
        // The skip setting is remembered so that later cards, shown from OnBlackAlphaFinish1, keep
        // it. The skip button is only ever turned on here, never off, so once visible it stays for
        // the rest of the sequence.
        m_bSkip = showSkip;
        if (showSkip)
        {
            m_BtnSkip.gameObject.SetActive(true);
        }
        // Worked example for ids "101_202_303". The first call shows 101 and stores "202_303", and
        // m_bLastCard becomes false. After the next tap and fade, it shows 202 and stores "303".
        // The call after that finds no underscore, so it shows 303 with m_bLastCard true, and the
        // following tap closes the box.
        int index = ids.IndexOf('_');
        // Only an index above 0 counts as a separator. A leading underscore (index 0), as in "_5",
        // and a string with no underscore (index -1) both take the last-card path, which shows the
        // whole string.
        if (index > 0)
        {
            //多个id，先显示第一个
            m_bIsShowCards = true;
            m_bLastCard = false;
            string id = ids.Substring(0, index);
            m_strIDs = ids.Substring(index + 1);
            m_TipCardMsg.setCardID(id, 0, 0);
            m_TipCardMsg.gameObject.SetActive(true);
            m_TipRuneMsg.gameObject.SetActive(false);
        }
        else
        {
            //只剩最后一个id
            m_bLastCard = true;
            m_strIDs = ids;
            m_TipCardMsg.setCardID(m_strIDs, 0, 0);
            m_TipCardMsg.gameObject.SetActive(true);
            m_TipRuneMsg.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Tournament form of the sequence: it splits ids the same way, but shows every card at the
    /// given level. It leaves m_bSkip and the skip button alone.
    /// </summary>
    public void ShowBaseCards(string ids, String level, string exp)
    {
        int index = ids.IndexOf('_');
        if (index > 0)
        {
            //多个id，先显示第一个
            m_bIsShowCards = true;
            m_bLastCard = false;
            string id = ids.Substring(0, index);
            m_strIDs = ids.Substring(index + 1);
            // An empty exp is read from the card's ExpArray at index level; for example, level "3"
            // gives ExpArray[3]. For this, level must parse as an integer that is a valid index,
            // and the card must exist in CardDataBase.
            if (string.IsNullOrEmpty(exp))
            {
                CardInfo ci = CardDataBase.Instance.GetCardForID(id);
                exp = ci.ExpArray[int.Parse(level)].ToString();
            }
            m_TipCardMsg.setCardID(id, int.Parse(level), int.Parse(exp));
            m_TipCardMsg.gameObject.SetActive(true);
            m_TipRuneMsg.gameObject.SetActive(false);
        }
        else
        {
            //只剩最后一个id
            m_bLastCard = true;
            m_strIDs = ids;
            if (string.IsNullOrEmpty(exp))
            {
                CardInfo ci = CardDataBase.Instance.GetCardForID(m_strIDs);
                exp = ci.ExpArray[int.Parse(level)].ToString();
            }
            m_TipCardMsg.setCardID(m_strIDs, int.Parse(level), int.Parse(exp));
            m_TipCardMsg.gameObject.SetActive(true);
            m_TipRuneMsg.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// On the last card the tap destroys the box, reports btnid 2 and passes 4 to m_pfunCallback.
    /// Otherwise it shows the black plane and plays its alpha tween forward. The tween calls
    /// OnBlackAlphaFinish1 by its name string, so renaming that method stops the sequence.
    /// </summary>
    private void OnClick()
    {
        if (m_bLastCard)
        {
            UISystem.Instance.DestroyMessageBox(this.gameObject);
            if (m_onClickCallBack != null)
            {
                m_onClickCallBack(m_strID, 2);// 2: 点击背景
            }
            if (m_pfunCallback != null)
            {
                m_pfunCallback(4);
            }
        }
        else
        {
            m_texBlackPlane.gameObject.SetActive(true);
            m_texBlackPlane.callWhenFinished = "OnBlackAlphaFinish1";
            m_texBlackPlane.Play(true);
        }
    }

    /// <summary>
    /// Runs when the forward fade ends: the next id is shown while the screen is covered.
    /// callWhenFinished is cleared before the tween is played in reverse, so finishing the reverse
    /// fade does not re-enter this method and skip a card.
    /// </summary>
    private void OnBlackAlphaFinish1()
    {
        if (m_bIsShowCards)
        {
            if (m_strSource == "Tournament")
            {
                ShowBaseCards(m_strIDs, m_strlevel, m_strexp);
            }
            else
            {
                ShowBaseCards(m_strIDs,m_bSkip);
            }
            m_texBlackPlane.callWhenFinished = null;
            m_texBlackPlane.Play(false);
        }
        else
        {
            UISystem.Instance.DestroyMessageBox(this.gameObject);
            if (m_onClickCallBack != null)
            {
                m_onClickCallBack(m_strID, 2);// 2: 点击背景
            }
            if (m_pfunCallback != null)
            {
                m_pfunCallback(4);
            }
        }
    }
    /// <summary>
    /// Ends the whole sequence at once, reporting btnid 3 and passing 2 to m_pfunCallback.
    /// </summary>
    private void OnGUIClickSkip()
    {
        UISystem.Instance.DestroyMessageBox(this.gameObject);
        if (m_onClickCallBack != null)
        {
            m_onClickCallBack(m_strID, 3);
        }
        if (m_pfunCallback != null)
        {
            m_pfunCallback(2);
        }
    }
    /// <summary>
    /// Up button: reports btnid 0 to the click callback and passes 2 to m_pfunCallback.
    /// </summary>
    private void OnGUIClickBtnUp()
    {
        UISystem.Instance.DestroyMessageBox(this.gameObject);
        if (m_onClickCallBack != null)
        {
            m_onClickCallBack(m_strID, 0);
        }
        if (m_pfunCallback != null)
        {
            m_pfunCallback(2);
        }
    }
    /// <summary>
    /// Down button: reports btnid 1 and passes 3 to m_pfunCallback.
    /// </summary>
    private void OnGUIClickBtnDown()
    {
        UISystem.Instance.DestroyMessageBox(this.gameObject);
        if (m_onClickCallBack != null)
        {
            m_onClickCallBack(m_strID, 1);
        }
        if (m_pfunCallback != null)
        {
            m_pfunCallback(3);
        }
    }

    /// <summary>
    /// Reports btnid 2 like a background tap, but passes 0 to m_pfunCallback. It then clears
    /// m_pfunCallback so this box cannot call it again.
    /// </summary>
    public override void Cancel(bool bDestroy)
    {
        UISystem.Instance.DestroyMessageBox(this.gameObject);
        if (m_onClickCallBack != null)
        {
            m_onClickCallBack(m_strID, 2);
        }
        if (m_pfunCallback != null)
        {
            m_pfunCallback(0);
        }
        m_pfunCallback = null;
    }
}
