/*
 * Drives a screen showing two parallel tournaments, a coin one and a cash one, from one GetInfo
 * request sent when the screen opens. OnAckMeleeInfo reads each section's isApply code and picks
 * the status and button sprites. For codes 1 and 2 it also shows the winner panel and starts a
 * one-second countdown. The button's sprite name is then the state the click handlers branch on:
 * fetch the record, view entered cards, or pass the level check and confirm an application. The
 * coin and cash paths mirror each other with their own fields and JSON key, and both write the
 * type and status into the shared TournamentLogicData singleton.
 */
using UnityEngine;

public class TournamentMainInterface : MonoBehaviour
{
    // 大师赛状态label
    public UISprite m_uiSpriteStatusCoin;
    public UISprite m_uiSpriteStatusCash;

    //金币大师赛，现金大师赛报名所需
    public UILabel m_labelCoins;
    public UILabel m_labelCash;

    // 按钮对应图片
    public UISprite m_uiSpriteRedButtonCoin;
    public UISprite m_uiSpriteRedButtonCash;

    // 获奖者相关信息
    public GameObject m_objWinnerCoin;
    public GameObject m_objWinnerCash;
    public UILabel m_labelNameCoin;
    public UILabel m_labelNameCash;
    public UISprite m_uiSpritePicCoin;
    public UISprite m_uiSpritePicCash;
    public UITexture m_uiTexturePicCoin;
    public UITexture m_uiTexturePicCash;
    public UILabel m_labelWinnerCoin;
    public UILabel m_labelWinnerCash;
    public UILabel m_labelCountDownCoin;
    public UILabel m_labelCountDownCash;

    /// <summary>
    /// Seconds left on each countdown, taken from the server's CountDown field. RefreshCoinTime and
    /// RefreshCashTime decrement them once per second.
    /// </summary>
    private int m_n32CountDownCoin;
    private int m_n32CountDownCash;
    
    /// <summary>
    /// The Details text of each section, kept for the detail popups. It stays null when the
    /// response lacked that section.
    /// </summary>
    private string m_strContentCoin;
    private string m_strContentCash;

    /// <summary>
    /// The whole GetInfo payload, kept so the click handlers can re-read isApply later. It is set
    /// only after a successful response, so the click handlers expect that response to have
    /// arrived.
    /// </summary>
    private LitJson.JsonData m_JsData;

    /// <summary>
    /// Set only when a winner name leads to a head texture load. That is why OnApplicationPause
    /// null-checks both before reloading.
    /// </summary>
    private ResourceSystem.Loader m_pobjLoader;
    private ResourceSystem.Loader m_pobjLoaderCash;

    //打开界面
    void OnLoad(UISystem.LoadOperation op)
    {
        // Marks the screen as still loading; OnAckMeleeInfo ends that with OnLoadOK once the info
        // request answers.
        op.bInLoading = true;
        HttpClient.Instance.Request("melee.php?do=GetInfo", null, OnAckMeleeInfo);
     }

    //拉数据
    void OnAckMeleeInfo(Response res)
    {
        // Loading is ended before the success check, so a failed request still clears the loading
        // state before Backward closes the screen.
        UISystem.Instance.OnLoadOK(gameObject);
        if (!res.Success || res.NetError)
        {
            UISystem.Instance.Backward(gameObject);
            return;
        }
        m_JsData = res.Data;
        // Each section is optional; a missing key leaves that half of the screen with its prefab
        // defaults. isApply 0, 3 and 4 show a status sprite and the same button sprite, which
        // later routes clicks to the record request. Codes 1 and 2 show the winner panel instead.
        // Code 5 shows a status sprite but leaves the button sprite as it was.
        if (res.Data.Contains("coins"))//金币大师赛数据
        {
            m_strContentCoin = res.Data["coins"]["Details"].ToString();
            if (res.Data["coins"]["isApply"].ToString() == "0")
            {
                m_uiSpriteStatusCoin.spriteName = "bisaireliejinxingzhong";
                m_uiSpriteStatusCoin.gameObject.SetActive(true);
                m_uiSpriteRedButtonCoin.spriteName = "rect_liaojiesaikuang";
            }
            else if (res.Data["coins"]["isApply"].ToString() == "1")
            {
                // int.Parse throws on a non-numeric CountDown. It must run before ShowResultCoin,
                // which formats this field rather than its string argument.
                m_n32CountDownCoin = int.Parse(res.Data["coins"]["CountDown"].ToString());
                ShowResultCoin(res.Data["coins"]["Winner"].ToString(), res.Data["coins"]["Avatar"].ToString(), res.Data["coins"]["Sex"].ToString(), res.Data["coins"]["Bonus"].ToString(), res.Data["coins"]["CountDown"].ToString());
                m_uiSpriteRedButtonCoin.spriteName = "rect_mashangbaoming";
            }
            else if (res.Data["coins"]["isApply"].ToString() == "2")
            {
                m_n32CountDownCoin = int.Parse(res.Data["coins"]["CountDown"].ToString());
                ShowResultCoin(res.Data["coins"]["Winner"].ToString(), res.Data["coins"]["Avatar"].ToString(), res.Data["coins"]["Sex"].ToString(), res.Data["coins"]["Bonus"].ToString(), res.Data["coins"]["CountDown"].ToString());
                m_uiSpriteRedButtonCoin.spriteName = "rect_chakancansaikazu";
            }
            else if (res.Data["coins"]["isApply"].ToString() == "3")
            {
                m_uiSpriteStatusCoin.spriteName = "bisaiyijieshu";
                m_uiSpriteStatusCoin.gameObject.SetActive(true);
                m_uiSpriteRedButtonCoin.spriteName = "rect_liaojiesaikuang";
            }
            else if (res.Data["coins"]["isApply"].ToString() == "4")
            {
                m_uiSpriteStatusCoin.spriteName = "bisaiweikaiqi";
                m_uiSpriteStatusCoin.gameObject.SetActive(true);
                m_uiSpriteRedButtonCoin.spriteName = "rect_liaojiesaikuang";
            }
            else if (res.Data["coins"]["isApply"].ToString() == "5")
            {
                m_uiSpriteStatusCoin.spriteName = "bisaiweikaiqi";
                m_uiSpriteStatusCoin.gameObject.SetActive(true);
            }
            // EntryFee is shown as text here and later parsed back from the label in
            // OnAckApplyCoin to deduct coins. It must therefore be an integer string.
            m_labelCoins.text = res.Data["coins"]["EntryFee"].ToString();
        }

        if (res.Data.Contains("cash"))//现金大师赛数据
        {
            m_strContentCash = res.Data["cash"]["Details"].ToString();
            if (res.Data["cash"]["isApply"].ToString() == "0")
            {
                m_uiSpriteStatusCash.spriteName = "bisaireliejinxingzhong";
                m_uiSpriteStatusCash.gameObject.SetActive(true);
                m_uiSpriteRedButtonCash.spriteName = "rect_liaojiesaikuang";
            }
            else if (res.Data["cash"]["isApply"].ToString() == "1")
            {
                m_n32CountDownCash = int.Parse(res.Data["cash"]["CountDown"].ToString());
                ShowResultCash(res.Data["cash"]["Winner"].ToString(), res.Data["cash"]["Avatar"].ToString(), res.Data["cash"]["Sex"].ToString(), res.Data["cash"]["Bonus"].ToString(), res.Data["cash"]["CountDown"].ToString());
                m_uiSpriteRedButtonCash.spriteName = "rect_mashangbaoming";
            }
            else if (res.Data["cash"]["isApply"].ToString() == "2")
            {
                m_n32CountDownCash = int.Parse(res.Data["cash"]["CountDown"].ToString());
                ShowResultCash(res.Data["cash"]["Winner"].ToString(), res.Data["cash"]["Avatar"].ToString(), res.Data["cash"]["Sex"].ToString(), res.Data["cash"]["Bonus"].ToString(), res.Data["cash"]["CountDown"].ToString());
                m_uiSpriteRedButtonCash.spriteName = "rect_chakancansaikazu";
            }
            else if (res.Data["cash"]["isApply"].ToString() == "3")
            {
                m_uiSpriteStatusCash.spriteName = "bisaiyijieshu";
                m_uiSpriteStatusCash.gameObject.SetActive(true);
                m_uiSpriteRedButtonCash.spriteName = "rect_liaojiesaikuang";
            }
            else if (res.Data["cash"]["isApply"].ToString() == "4")
            {
                m_uiSpriteStatusCash.spriteName = "bisaiweikaiqi";
                m_uiSpriteStatusCash.gameObject.SetActive(true);
                m_uiSpriteRedButtonCash.spriteName = "rect_liaojiesaikuang";
            }
            else if (res.Data["cash"]["isApply"].ToString() == "5")
            {
                m_uiSpriteStatusCash.spriteName = "bisaiweikaiqi";
                m_uiSpriteStatusCash.gameObject.SetActive(true);
            }
            m_labelCash.text = res.Data["cash"]["EntryFee"].ToString();
        }

        // Runs after all sprite names have changed, so sprites from the ui_text atlas are resized
        // to their new images. Sprites from other atlases keep their set size.
        UISprite[] _objUIsprites = transform.GetComponentsInChildren<UISprite>();
        foreach (UISprite item in _objUIsprites)
        {
            if (item.atlas.name != "ui_text")
            {
                continue;
            }
            item.MakePixelPerfect();
        }
    }
    #region
    //显示金币大师赛冠军信息
    private void ShowResultCoin(string name, string avatar, string sex, string bonus, string countdown)
    {
        // The countdown label is filled at once and then refreshed by InvokeRepeating, first after
        // one second and then every second.
        m_objWinnerCoin.SetActive(true);
        m_labelWinnerCoin.text = bonus;
        m_labelCountDownCoin.text = ShowTime(m_n32CountDownCoin);
        InvokeRepeating("RefreshCoinTime", 1, 1);
        // With no winner name, the texture is hidden and the placeholder sprite stays. With a
        // name, the sprite is hidden and the head texture is loaded in its place.
        if (string.IsNullOrEmpty(name))
        {
            m_labelNameCoin.text = string.Empty;
            m_uiTexturePicCoin.gameObject.SetActive(false);
            return;
        }
        m_labelNameCoin.text = name;
        m_uiSpritePicCoin.gameObject.SetActive(false);
        // Coin and cash load through loaders of their own, so OnApplicationPause reloads both.
        ResourceSystem.Load(Common.GetCardHeadPath(avatar, sex), ref m_pobjLoader, (asset) =>
          {
              m_uiTexturePicCoin.mainTexture = asset as Texture;

          });
    }
    #endregion

    /// <summary>
    /// Unity calls this with true on pause and false on resume. Only a resume reloads, and only
    /// loaders that a winner head load actually created.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null) m_pobjLoader.Reload();
        if (m_pobjLoaderCash != null) m_pobjLoaderCash.Reload();
    }
    
    /// <summary>
    /// Mirrors ShowResultCoin for the cash section, using its own countdown field and loader so the
    /// two head images load independently.
    /// </summary>
    private void ShowResultCash(string name, string avatar, string sex, string bonus, string countdown)
    {
        m_objWinnerCash.SetActive(true);
        m_labelWinnerCash.text = bonus;
        m_labelCountDownCash.text = ShowTime(m_n32CountDownCash);
        InvokeRepeating("RefreshCashTime", 1, 1);
        if (string.IsNullOrEmpty(name))
        {
            m_labelNameCash.text = string.Empty;
            m_uiTexturePicCash.gameObject.SetActive(false);
            return;
        }
        m_labelNameCash.text = name;
        m_uiSpritePicCash.gameObject.SetActive(false);
        ResourceSystem.Load(Common.GetCardHeadPath(avatar, sex), ref m_pobjLoaderCash,(asset) =>
            {
                m_uiTexturePicCash.mainTexture = asset as Texture;
              
            });
        
    }

    /// <summary>
    /// Decrements before formatting, so a count of 2 shows 00:01, then 00:00, and the next tick
    /// cancels the repeat once the count reaches 0.
    /// </summary>
    private void RefreshCashTime()
    {  //现金大师赛倒计時
        if (m_n32CountDownCash > 0)
        {
            m_labelCountDownCash.text = ShowTime(--m_n32CountDownCash);
        }
        else
        {
            CancelInvoke("RefreshCashTime");
        }

    }
    /// <summary>
    /// Same as RefreshCashTime for the coin countdown. Each timer is cancelled by its own method
    /// name, so stopping one leaves the other running.
    /// </summary>
    private void RefreshCoinTime()
    {//金币大师赛倒计時
        if (m_n32CountDownCoin > 0)
        {
            m_labelCountDownCoin.text = ShowTime(--m_n32CountDownCoin);
        }
        else
        {
            CancelInvoke("RefreshCoinTime");
        }
    }

    //显示比赛倒计时
    private string ShowTime(int t)
    {
        // Splits seconds into hours, minutes and seconds and pads each part to two digits. For
        // example, 3725 gives "01:02:05", 65 gives "01:05" with no hour part, and 36000 gives
        // "10:00:00".
        string Result = null;
        string Hour = ((t / 3600)).ToString();//小时
        string Min = ((t % 3600) / 60).ToString();//分钟
        string Sec = ((t % 3600) % 60).ToString();//秒
        // Result starts as null, and the += below treats null as empty, so a zero hour still yields
        // a valid "mm:ss" string.
        if (Hour.Length >= 2)
        {
            Result = Hour + ":";
        }
        else if (Hour != "0" && Hour.Length == 1)
        {
            Result = "0" + Hour + ":";
        }
        if (Min.Length == 2)
        {
            Result += Min + ":";
        }
        else
        {
            Result += "0" + Min + ":";
        }
        if (Sec.Length == 2)
        {
            Result += Sec;
        }
        else
        {
            Result += "0" + Sec;
        }

        return Result;
    }

    //报名条件
    private bool JoinLimit()
    {
        // Players below level 15 get a message box and the apply confirmation never opens. Both
        // apply paths use this same threshold.
        if (UserData.Instance.Info.Level < 15)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
            {
                Alpha_MsgBox alpha = layer.GetComponent<Alpha_MsgBox>();
                alpha.Init("cardfightLevelReject", "dialog_sclose");

            });

            return false;
        }

        return true;
    }

    #region
    //报名-阅卷-金币大师赛
    void OnClickCheckInCoin()
    {
        // The type is written to the shared singleton before branching, so later screens and the
        // record request see "1" for the coin tournament.
        Singleton<TournamentLogicData>.Instance.type = "1";
        // The button sprite name set in OnAckMeleeInfo or OnAckApplyCoin decides the action here.
        // Any sprite other than these two falls through to the apply path.
        if (m_uiSpriteRedButtonCoin.spriteName == "rect_liaojiesaikuang")
        {
            //比赛人数不足
            if (m_JsData["coins"]["isApply"].ToString() == "4")
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                    {
                        Alpha_MsgBox alpha = layer.GetComponent<Alpha_MsgBox>();
                        alpha.Init("cardFightNotEnoughPeople", "dialog_sclose");

                    });

                return;
            }
            WWWForm form = new WWWForm();
            form.AddField("type", Singleton<TournamentLogicData>.Instance.type);
            HttpClient.Instance.Request("melee.php?do=GetRecord", form, OnAckCheckInCoin);
            UISystem.Instance.ShowLoading(gameObject);
        }
        else if (m_uiSpriteRedButtonCoin.spriteName == "rect_chakancansaikazu")
        {

            // Opens the current user's card group for type "1". The status is set to ViewCards
            // only after the layer has been created.
            UISystem.Instance.CreateLayer("Arena/Tournament/TournamentCardGroupInterface", obj =>
            {
                obj.GetComponent<TournamentCardGroupInterface>().Init(UserData.Instance.Info.UID, "1", false);
                Singleton<TournamentLogicData>.Instance.status = Definition.CardFightStatus.ViewCards;

            });
        }
        else
        {
            // The else branch covers isApply 1, and code 5 if its button sprite was not one of the
            // two above.
            if (!JoinLimit())
            {
                return;
            }
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", layer =>
            {
                Agree_Cancel_MsgBox agree = layer.GetComponent<Agree_Cancel_MsgBox>();
                agree.Init("goldCardFightApplyConfirm");
                agree.SetCallback(OnClickSureCoin);
            });

        }
    }

    //报名确认
    void OnClickSureCoin(int ret)
    {
        // The confirmation box calls back with 1 to apply. Any other value is ignored and nothing
        // is sent.
        if (ret == 1)  //金币大师赛确认
        {
            WWWForm form = new WWWForm();
            form.AddField("type", "1");
            HttpClient.Instance.Request("melee.php?do=Apply", form, OnAckApplyCoin);
            UISystem.Instance.ShowLoading(gameObject);
            
        }
    }

    //报名
    void OnAckApplyCoin(Response res)
    {
        // On failure nothing changes, so the button keeps its apply sprite and the player can try
        // again.
        UISystem.Instance.OnLoadOK(gameObject);
        if (res.NetError || !res.Success)
        {

            return;
        }
        // The coin balance is reduced locally by the fee shown in the label, without re-reading it
        // from the server. A non-integer label makes int.Parse throw.
        UserData.Instance.Info.Coins -= int.Parse(m_labelCoins.text);
        // Switching the button sprite moves the next click to the view-cards branch of
        // OnClickCheckInCoin.
        m_uiSpriteRedButtonCoin.spriteName = "rect_chakancansaikazu";
        Singleton<TournamentLogicData>.Instance.status = Definition.CardFightStatus.Apply;

        var data = res.Data;
        // Shows the dealt cards from CardAll. The callback then opens ChangeCardsInterface with
        // the same cards plus ResetTime and ResetPrice, which must parse as integers.
        TiptopCardDetails.CreateTournamentCards(data["CardAll"].ToString(), "10", null, (id, btnid) =>
        {
            
            UISystem.Instance.CreateLayer("Arena/Tournament/ChangeCardsInterface", layer =>
            {
                ChangeCardsInterface change = layer.GetComponent<ChangeCardsInterface>();
                change.SetCards("1", data["CardAll"].ToString(), int.Parse(data["ResetTime"].ToString()), int.Parse(data["ResetPrice"].ToString()));
            });

        });
    }

    //阅卷
    void OnAckCheckInCoin(Response res)
    {
        // An empty record array means there are no results to show. The tip appears only if the
        // button is still in the record-request state.
        UISystem.Instance.OnLoadOK(gameObject);
        if (res.NetError || !res.Success)
        {
            return;
        }
        if (res.Data.Count == 0)
        {
            if (m_uiSpriteRedButtonCoin.spriteName == "rect_liaojiesaikuang")
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                    {
                        Alpha_MsgBox alpha = layer.GetComponent<Alpha_MsgBox>();
                        //  您还没有报名参加所有赛事
                        alpha.Init("noCardFightTips", "dialog_sclose");

                    });
            }
            return;
        }

        // Status becomes Play before the info layer opens, and that layer receives the raw record
        // data with type "1".
        Singleton<TournamentLogicData>.Instance.status = Definition.CardFightStatus.Play;

        UISystem.Instance.CreateLayer("Arena/Tournament/TournamentInfoInterface", obj =>
        {
            obj.GetComponent<TournamentInfoInterface>().Init(res.Data, "1");
        });
    }
    #endregion

    #region
    //报名-阅卷-现金大师赛
    void OnClickCheckInCash()
    {
       
        // Cash counterpart of OnClickCheckInCoin. It writes type "2" to the shared singleton and
        // branches on the same three button sprite names.
        Singleton<TournamentLogicData>.Instance.type = "2";
        if (m_uiSpriteRedButtonCash.spriteName == "rect_liaojiesaikuang")
        {
            //比赛人数不足
            if (m_JsData["cash"]["isApply"].ToString() == "4")
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                {
                    Alpha_MsgBox alpha = layer.GetComponent<Alpha_MsgBox>();
                    alpha.Init("cardFightNotEnoughPeople", "dialog_sclose");

                });
                return;
            }
            WWWForm form = new WWWForm();
            form.AddField("type", Singleton<TournamentLogicData>.Instance.type);
            HttpClient.Instance.Request("melee.php?do=GetRecord", form, OnAckCheckInCash);
            UISystem.Instance.ShowLoading(gameObject);
        }
        else if (m_uiSpriteRedButtonCash.spriteName == "rect_chakancansaikazu")
        {

            UISystem.Instance.CreateLayer("Arena/Tournament/TournamentCardGroupInterface", obj =>
            {
                obj.GetComponent<TournamentCardGroupInterface>().Init(UserData.Instance.Info.UID, "2", false);
                Singleton<TournamentLogicData>.Instance.status = Definition.CardFightStatus.ViewCards;

            });
        }
        else
        {
            // Reaches the level check and the cash apply confirmation when the button shows
            // neither the record nor the view-cards sprite.
            if (!JoinLimit())
            {
                return;
            }
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", layer =>
            {
                Agree_Cancel_MsgBox agree = layer.GetComponent<Agree_Cancel_MsgBox>();
                agree.Init("cashCardFightApplyConfirm");
                agree.SetCallback(OnClickSureCash);
            });

        }
    }

    //报名确认
    void OnClickSureCash(int ret)
    {
        // Sends the cash application with type "2" only when the box returns 1; the loading
        // overlay stays until OnAckApplyCash.
        if (ret == 1)  //现金大师赛确认
        {
            WWWForm form = new WWWForm();
            form.AddField("type", "2");
            HttpClient.Instance.Request("melee.php?do=Apply", form, OnAckApplyCash);
            UISystem.Instance.ShowLoading(gameObject);
           
        }
    }

    //报名
    void OnAckApplyCash(Response res)
    {
        // Any failure returns with the loading cleared and no change to cash, status or button.
        UISystem.Instance.OnLoadOK(gameObject);
        if (res.NetError || !res.Success)
        {

            return;
        }
        // Deducts the cash label's value from the local balance and flips the button to view
        // cards, as the coin path does.
        UserData.Instance.Info.Cash -= int.Parse(m_labelCash.text);
        Singleton<TournamentLogicData>.Instance.status = Definition.CardFightStatus.Apply;
        m_uiSpriteRedButtonCash.spriteName = "rect_chakancansaikazu";

        var data = res.Data;
        // The card-change screen is opened with type "2", so resets apply to the cash tournament.
        TiptopCardDetails.CreateTournamentCards(data["CardAll"].ToString(), "10", null, (id, btnid) =>
        {
            UISystem.Instance.CreateLayer("Arena/Tournament/ChangeCardsInterface", layer =>
            {
                ChangeCardsInterface change = layer.GetComponent<ChangeCardsInterface>();
                change.SetCards("2", data["CardAll"].ToString(), int.Parse(data["ResetTime"].ToString()), int.Parse(data["ResetPrice"].ToString()));

            });

        });
    }


    //阅卷
    void OnAckCheckInCash(Response res)
    {
        // Cash counterpart of OnAckCheckInCoin: an empty record shows a tip, otherwise it opens
        // the info layer with type "2".
        UISystem.Instance.OnLoadOK(gameObject);
        if (res.NetError || !res.Success)
        {
            return;
        }
        if (res.Data.Count == 0)
        {
            if (m_uiSpriteRedButtonCash.spriteName == "rect_liaojiesaikuang")
            {
                UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
                    {
                        Alpha_MsgBox alpha = layer.GetComponent<Alpha_MsgBox>();
                        //  您还没有报名参加所有赛事
                        alpha.Init("noCardFightTips", "dialog_sclose");

                    });
            }
            return;
        }

        Singleton<TournamentLogicData>.Instance.status = Definition.CardFightStatus.Play;
        UISystem.Instance.CreateLayer("Arena/Tournament/TournamentInfoInterface", obj =>
        {
            obj.GetComponent<TournamentInfoInterface>().Init(res.Data, "2");
        });
    }
    #endregion

    #region
    //右上角详情
    void OnClickDetailCoin()
    {
        // The popup is created under this screen, reset to unit scale, and placed at z -15
        // relative to it. It shows m_strContentCoin, which is null if the info response had no
        // coins section.
        ResourceSystem.Load("GUI/Arena/Tournament/EventDetailInterface", (prefab) =>
        {
            GameObject obj = Instantiate(prefab) as GameObject;
            EventDetailInterface detail = obj.GetComponent<EventDetailInterface>();
            detail.Init(m_strContentCoin);

            obj.transform.parent = gameObject.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(0, 0, -15);
        });
    }

    //右上角详情
    void OnClickDetailCash()
    {
        // Same popup as the coin detail but filled with the cash section's Details text.
        ResourceSystem.Load("GUI/Arena/Tournament/EventDetailInterface", (prefab) =>
        {
            GameObject obj = Instantiate(prefab) as GameObject;
            EventDetailInterface detail = obj.GetComponent<EventDetailInterface>();
            detail.Init(m_strContentCash);

            obj.transform.parent = gameObject.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(0, 0, -15);
        });
    }
    #endregion

    //返回
    void OnBackButton()
    {
        // Closes this screen through UISystem, the same call OnAckMeleeInfo makes when the info
        // request fails.
        UISystem.Instance.Backward(gameObject);
    }
}
