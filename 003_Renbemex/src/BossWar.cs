/*
 * Drives the boss battle screen: on load it fetches the boss state, then fills the HP bar, the two
 * countdowns, the status markers and the card slots from the reply. A fight request starts a
 * status poll that repeats every m_fWaitTime seconds through Invoke. When the server reports the
 * fight ready, or OnFightEnd arrives first, the battle layer opens once, guarded by m_bInWaiting.
 * The battle result starts a fresh boss fetch and copies coins, experience and level changes into
 * the user data.
 */
using UnityEngine;
using LitJson;

public class BossWar : MonoBehaviour {
    public FeebleCard m_BossFeebleCard;
    public UITexture m_texBossHeader;
    public UILabel m_labelBossName;
    public UISprite m_spriteOver;
    public GameObject m_spriteOver1;
    public GameObject m_spriteOver2;
    public GameObject m_spriteOver3;
    public Transform m_haemalTrans;
    /// <summary>
    /// Full x-scale of the HP bar, captured in OnLoad; setHp scales the bar as a fraction of this
    /// width.
    /// </summary>
    float m_fHaemalLength;
    public TimeCountdown m_BossOverTime;
    public UILabel m_labelOverTime;
    public UILabel m_labelCDTime;
    public UILabel m_labelHP;
    public UILabel m_labelMyHonor;
    public FeebleCard[] m_FeebleCards;
    public TimeCountdown m_TimeCount;
    //轮询计数
    int m_n32LoopNum = 0;
    int m_n32FleeTime;
    int m_n32MaxHp;
    int m_n32MyHonor;
    /// <summary>
    /// True from a successful fight request until the battle layer is opened or polling gives up,
    /// so the battle layer is opened only once per fight.
    /// </summary>
    bool m_bInWaiting = false;
    /// <summary>
    /// Seconds between status polls scheduled by waitServerFight.
    /// </summary>
    float m_fWaitTime = 10f;
    /// <summary>
    /// Award data cached from the last successful boss fetch and handed to the ranking screen;
    /// these stay null until that first fetch succeeds.
    /// </summary>
    JsonData m_pobjRankAwards;
    JsonData m_pobjWinAward;
    JsonData m_pobjHonorAwards;

    private void OnLoad(UISystem.LoadOperation op)
    {
        // Read before the first setHp call, so the full width comes from the prefab's scale and
        // not from a bar that has already been shrunk.
        m_fHaemalLength = m_haemalTrans.localScale.x;
        // Keeps the layer in its loading state until NetRGetBoss calls OnLoadOK.
        op.bInLoading = true;
        NetSGetBoss();
    }
    private void NetSGetBoss()
    {
        HttpClient.Instance.Request("boss.php?do=GetBoss", null, NetRGetBoss);
    }
    void NetRGetBoss(Response ret)
    {
        // A failed fetch closes the loading state and leaves the screen, so the player is not left
        // on an empty boss screen.
        if (ret.NetError || !ret.Success)
        {
            UISystem.Instance.OnLoadOK(gameObject);
            UISystem.Instance.Backward(gameObject);
            return;
        }

        m_pobjRankAwards = ret.Data["Boss"]["RankAwards"];
        m_pobjWinAward = ret.Data["Boss"]["WinAward"];
        m_pobjHonorAwards = ret.Data["Boss"]["HonorAwards"];
        

        m_labelMyHonor.text = ret.Data["MyHonor"].ToString();
        // Kept as an int so OnRanking can pass it on to the ranking screen.
        m_n32MyHonor = int.Parse(ret.Data["MyHonor"].ToString());

        // The max HP is stored before setHp because OnBossHPChange reuses it later, when only the
        // current HP arrives.
        m_n32MaxHp = int.Parse(ret.Data["Boss"]["BossHp"].ToString());
        setHp(int.Parse(ret.Data["Boss"]["BossCurrentHp"].ToString()), m_n32MaxHp);
        // CanFightTime drives the fight cooldown countdown, and BossFleeTime below drives
        // m_BossOverTime.
        m_TimeCount.setTime(int.Parse(ret.Data["CanFightTime"].ToString()));
        
        m_n32FleeTime = int.Parse(ret.Data["BossFleeTime"].ToString());
        m_BossOverTime.setTime(m_n32FleeTime);

        // A boss with HP left shows the third marker while its flee time runs and the second once
        // it has fled; a boss with no HP shows the first.
        if (int.Parse(ret.Data["Boss"]["BossCurrentHp"].ToString()) > 0)
        {
            if (m_n32FleeTime > 0)
            {
                m_spriteOver1.SetActive(false);
                m_spriteOver2.SetActive(false);
                m_spriteOver3.SetActive(true);
            }
            else
            {
                m_spriteOver1.SetActive(false);
                m_spriteOver2.SetActive(true);
                m_spriteOver3.SetActive(false);
            }
        }
        else
        {
            m_spriteOver1.SetActive(true);
            m_spriteOver2.SetActive(false);
            m_spriteOver3.SetActive(false);
        }
        // Each slot reads FeebleCardId at its own index and is shown at level 0, while the boss
        // card is shown at level 10.
        for (int i = 0; i < m_FeebleCards.Length; ++i)
        {
            m_FeebleCards[i].SetCard(ret.Data["Boss"]["FeebleCardId"][i].ToString(), 0);
        }
        m_BossFeebleCard.SetCard(ret.Data["Boss"]["BossCardId"].ToString(), 10);

        UISystem.Instance.OnLoadOK(gameObject);
    }

    /// <summary>
    /// Scales the bar by curHp / maxHp and clamps it to full width; e.g. full width 200, cur 500,
    /// max 2000 gives 200 * 500 / 2000 = 50.
    /// </summary>
    void setHp(int curHp,int maxHp)
    {
        m_labelHP.text = curHp.ToString() + "/" + maxHp.ToString();
        Vector3 v3 = m_haemalTrans.localScale;
        v3.x = m_fHaemalLength * curHp / maxHp;
        if (v3.x > m_fHaemalLength) v3.x = m_fHaemalLength;
        // At zero or less the bar is hidden and the user's Boss flag is cleared; the scale is not
        // written in this branch.
        if (v3.x <= 0)
        {
            UserData.Instance.Info.Boss = false;
            m_haemalTrans.gameObject.SetActive(false);
        }
        else
        {
            m_haemalTrans.localScale = v3;
            m_haemalTrans.gameObject.SetActive(true);
        }
    }

    private void NetSFight()
    {
        // The loading overlay opened here is closed by a later OnLoadOK in the fight, poll or
        // battle path.
        UISystem.Instance.ShowLoading(gameObject);
        HttpClient.Instance.Request("boss.php?do=Fight", null, NetRFight);
    }
    void NetRFight(Response ret)
    {
        if (ret.Success)
        {
            int canFightTime = int.Parse(ret.Data["CanFightTime"].ToString());
            m_TimeCount.setTime(canFightTime);
            // The counter is reset so every new fight gets the full six polls.
            m_bInWaiting = true;
            m_n32LoopNum = 0;
            waitServerFight();

        }
        else
        {
            UISystem.Instance.OnLoadOK(gameObject);
            if (ret.ErrorType == "7")
                DebugLog.Log("in wait");
        }
    }

    /// <summary>
    /// Each call raises the counter: calls 1 to 6 schedule NetSGetStatus after m_fWaitTime (10 s by
    /// default), so polling runs about a minute; the seventh call ends waiting and closes loading.
    /// </summary>
    void waitServerFight()
    {
        m_n32LoopNum++;
        if (m_n32LoopNum <= 6)
        {
            // Scheduled by method name, so the CancelInvoke calls with the same name remove any
            // pending poll.
            Invoke("NetSGetStatus", m_fWaitTime);
        }
        else
        {
            UISystem.Instance.OnLoadOK(gameObject);
            m_bInWaiting = false;
            m_n32LoopNum = 0;
        }
    }

    void NetSGetStatus()
    {
        HttpClient.Instance.Request("boss.php?do=GetStatus", null, NetRGetStatus);
    }
    void NetRGetStatus(Response ret)
    {
        if (ret.Success)
        {
            // Status 1 polls again, status 2 opens the battle, and any other value stops polling
            // and closes loading.
            int status = int.Parse(ret.Data["Status"].ToString());

            if (status == 1)
            {
                waitServerFight();
            }
            else if (status == 2)
            {
                // The flag makes sure only the first of this reply and OnFightEnd opens the battle
                // layer.
                if (m_bInWaiting)
                {
                    m_bInWaiting = false;
                    NetSGetFightData();
                }
                CancelInvoke("NetSGetStatus");
                m_n32LoopNum = 0;
            }
            else
            {
                CancelInvoke("NetSGetStatus");
                m_n32LoopNum = 0;
                UISystem.Instance.OnLoadOK(gameObject);
            }
            
        }
        else
        {
            // A failed status reply closes loading without scheduling another poll.
            UISystem.Instance.OnLoadOK(gameObject);
        }
    }


    /// <summary>
    /// Mirrors the status-2 branch, so whichever of the two arrives first opens the battle and
    /// stops polling.
    /// </summary>
    void OnFightEnd()
    {
        if (m_bInWaiting)
        {
            m_bInWaiting = false;
            NetSGetFightData();
        }
        CancelInvoke("NetSGetStatus");
        m_n32LoopNum = 0;
    }

    void OnBossHPChange(string str)
    {
        // The HP arrives as text and is drawn against the max HP from the last boss fetch.
        setHp(int.Parse(str), m_n32MaxHp);
    }

    void NetSGetFightData()
    {
        // Loading is closed before the battle layer is created, and the battle reports back
        // through OnBattleResult.
        UISystem.Instance.OnLoadOK(gameObject);
        UISystem.Instance.CreateLayer("Battle/BattleGround", (GameObject layer) => {
            BattleGround battle = layer.GetComponent<BattleGround>();
            battle.StartBossBattle(OnBattleResult);
        });
    }

    void OnBattleResult(bool bWin, JsonData result)
    {
        // The boss is fetched again before the result is checked, so the screen refreshes even for
        // a null result; NetRGetBoss closes this overlay.
        UISystem.Instance.ShowLoading(gameObject);
        NetSGetBoss();

        if (result == null)
            return;
        if (result.Contains("Award") && result["Award"].Contains("Coins"))
            UserData.Instance.Info.Coins += int.Parse(result["Award"]["Coins"].ToString());

        if (result.Contains("User"))
        {
            UserData.Instance.Info.Exp = int.Parse(result["User"]["Exp"].ToString());
            UserData.Instance.Info.PrevExp = int.Parse(result["User"]["PrevExp"].ToString());
            UserData.Instance.Info.NextExp = int.Parse(result["User"]["NextExp"].ToString());
            // A level change triggers a full user-info request instead of setting the level here.
            if (UserData.Instance.Info.Level != int.Parse(result["User"]["Level"].ToString()))
            {
                UserData.Instance.RequestUserInfo();
            }
        }
    }

    void OnFight()
    {
        NetSFight();
        
    }
	void OnRanking () {
        UISystem.Instance.CreateLayer("BossWar/BossWarRanks", (GameObject layer) =>
            {
                BossWarRanks ranks = layer.GetComponent<BossWarRanks>();
                // Hands over the honor and award data cached by the last boss fetch.
                ranks.Init(m_n32MyHonor, m_pobjRankAwards, m_pobjWinAward, m_pobjHonorAwards);
            });

    }
    void OnReturn()
    {
        UISystem.Instance.Backward(gameObject);
    }
    void OnStore()
    {
        UISystem.Instance.CreateLayer("Store/UIStore");
    }
    void OnCardGroup()
    {
        UISystem.Instance.CreateLayer("CardGroup/CardGroup");
    }
    void OnBuyTime()
    {
        // Sends the time still left on the fight cooldown with the purchase request.
        UserData.Instance.RequestBuyTime(UserData.ECoolTimeType.BossTime, m_TimeCount.NowTime);
    }
    void OnBuyBossTime(Response ret)
    {
        // On success the cooldown is zeroed; error type "7" clears the user's Boss flag instead.
        if (ret.Success)
        {
            m_TimeCount.setTime(0);
        }
        else
        {
            if (ret.ErrorType == "7")
            {
                UserData.Instance.Info.Boss = false;
            }
        }
    }
}
