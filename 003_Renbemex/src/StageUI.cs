/*
 * Drives one stage's popup. Init reads the player's progress and the stage config to choose the
 * energy cost shown, remove the battle or explore button, spawn one star per earned star and set
 * up the level buttons. Battling hands the stage id to the previous layer, first warning once per
 * star level when owned cards outrank the default group. Exploring posts to the server, and
 * OnGetExplore applies experience, energy and coins, queues rewards for BonusShow and may open a
 * thief battle or a share box. Init must run first, since the other handlers read the id and
 * counts it stores.
 */
using UnityEngine;

public class StageUI : MonoBehaviour {
    public GridAutoCenter m_pobjStarGrid;
    public UISprite m_pobjName;
    public UILabel m_pobjPower;
    public UIButton m_pobjButtonBattle;
    public UIButton m_pobjButtonExplore;
    public GameObject m_pobjStarPrefab;
    public ButtonBattle[] m_szobjButtons;

    private int m_n32BattleEnergy;
    /// <summary>
    /// Explore cost of the highest level cleared; OnGetExplore subtracts it from local energy
    /// without reading a cost from the response.
    /// </summary>
    private int m_n32ExploreEnergy;
    private int m_n32StarCount;

    private string m_strStageID;

	void OnLoad(UISystem.LoadOperation op){
		
	}
	
	public void Init(string stageID)
	{
		m_strStageID = stageID;
        UserStage stage = UserData.Instance.Stages.GetStage(stageID);
        MapDataBase.StageData config = Singleton<MapDataBase>.Instance.GetStageData(stageID);

        // Rank is zero-based here, so MapID 3 with Rank 0 gives the sprite "Crossing3_1".
        m_pobjName.spriteName = "Crossing" + config.MapID + "_" + (config.Rank + 1);
        m_pobjName.MakePixelPerfect();

        int needEnergy = 0;

        // With no saved progress the star count stays at its default of zero, so the first level's
        // battle cost is shown.
        if(stage != null) {
            m_n32StarCount = stage.Star;
            if(m_n32StarCount > 0) {
                // Levels are indexed from zero, so 2 stars reads level 1's explore cost.
                m_n32ExploreEnergy = config.GetLevel(stage.Star - 1).EnergyExplore;
            }
        }

        // Once every level is cleared, the cost shown is the last level's explore cost and a
        // battle costs nothing; otherwise it is the next level's battle cost, e.g. 1 star of 3
        // shows level 1's Energy.
        if(m_n32StarCount >= config.LevelCount) {
            needEnergy = config.GetLevel(config.LevelCount - 1).EnergyExplore;
            m_n32BattleEnergy = 0;
        }
        else {
            needEnergy = config.GetLevel(m_n32StarCount).Energy;
            m_n32BattleEnergy = needEnergy;
        }

        m_pobjPower.text = needEnergy.ToString();

        // 最后战斗
        if(m_n32StarCount >= config.LevelCount) {
            DestroyObject(m_pobjButtonBattle.gameObject);
        }

        // 没开始过，不能探索
        if(m_n32StarCount == 0) {
            DestroyObject(m_pobjButtonExplore.gameObject);
        }

        // Stars are dropped at the grid origin and laid out afterwards by RefreshPosition.
        for(int i = 0; i < m_n32StarCount; i++) {
            GameObject item = GameObject.Instantiate(m_pobjStarPrefab) as GameObject;
            item.transform.parent = m_pobjStarGrid.transform;
            item.transform.localPosition = Vector3.zero;
            item.GetComponent<UISprite>().MakePixelPerfect();
            item.name = "Star";
        }

        m_pobjStarGrid.RefreshPosition();

		for(int i = 0; i < m_szobjButtons.Length; i++){
			m_szobjButtons[i].SetLevel(i);
			m_szobjButtons[i].Init(config, m_n32StarCount);
		}

        // 引导系统
		Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStageUI);
	}

    void OnStartBattle() {
        // Per-user stored value: the highest card star level the player has already been warned
        // about.
        int hintedStar = PlayerPrefs.GetInt(UserData.Instance.Info.UID + "_HasHintBetterCard", 0);
        // Raising it to the default group's best star means the warning only fires for cards
        // better than both the group and the last acknowledged level.
        if(hintedStar < UserData.Instance.CardGroup.GetUserCardGroup(UserData.Instance.Info.DefaultGroup).MaxStar) {
            hintedStar = UserData.Instance.CardGroup.GetUserCardGroup(UserData.Instance.Info.DefaultGroup).MaxStar;
            PlayerPrefs.SetInt(UserData.Instance.Info.UID + "_HasHintBetterCard", hintedStar);
            PlayerPrefs.Save();
        }

        // Example: group max 3, stored 3, collection max 5 shows the warning; agreeing stores 5,
        // so it will not return until a 6-star card is owned.
        if(UserData.Instance.Cards.MaxStar > hintedStar && UserData.Instance.Cards.MaxStar > UserData.Instance.CardGroup.GetUserCardGroup(UserData.Instance.Info.DefaultGroup).MaxStar) {
            UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_MsgBox", delegate(GameObject layer) {
                // 没取得更好的卡片 // 弹出提示
                Agree_Cancel_MsgBox msg = layer.GetComponent<Agree_Cancel_MsgBox>();
                msg.Init("fightWarning");
                msg.SetCallback(delegate(int ret) {
                    // Only result 1 continues to battle; any other result leaves the player on
                    // this screen.
                    if(ret == 1) {
                        PlayerPrefs.SetInt(UserData.Instance.Info.UID + "_HasHintBetterCard", UserData.Instance.Cards.MaxStar);
                        PlayerPrefs.Save();

                        UISystem.Instance.Backward(gameObject).SendMessage("StartBattle", m_strStageID);
                    }
                });
            });
        }
        else {
		    UISystem.Instance.Backward(gameObject).SendMessage("StartBattle", m_strStageID);
        }
	}

    void OnExplore() {
        // 探索
        WWWForm form = new WWWForm();
        form.AddField("MapStageDetailId", m_strStageID);
        // The loading indicator stays until OnGetExplore runs.
        HttpClient.Instance.Request("mapstage.php?do=Explore", form, OnGetExplore);
        UISystem.Instance.ShowLoading(gameObject);
    }

    void OnShowGuide() {
        UISystem.Instance.CreateLayer("MapStage/StageRecord", delegate(GameObject layer) {
            layer.GetComponent<StageRecordUI>().Init(m_strStageID, m_n32StarCount);
        });
    }

    void OnGetExplore(Response ret) {
        // Loading is cleared before the success check so a failed request also removes it.
        UISystem.Instance.OnLoadOK(gameObject);
        if(!ret.Success) {
            return;
        }

        // 肉鸡
        if(ret.Data.Contains("ThievesInfo")) {
            // The thief layer opens on its own callback; reward processing below continues
            // regardless.
            UISystem.Instance.CreateLayer("ThieveWar/ThieveWar", delegate(GameObject layer) {
                ThieveWar war = layer.GetComponent<ThieveWar>();
                Thief thief = new Thief(ret.Data["ThievesInfo"]);
                war.SetThief(thief, int.Parse(ret.Data["Countdown"].ToString()));
            });
        }


        // A higher server level triggers a full user info refresh instead of setting the level
        // locally.
        if(int.Parse(ret.Data["UserLevel"].ToString()) > UserData.Instance.Info.Level) {
            UserData.Instance.RequestUserInfo();
        }

        // 设置角色经验
        UserData.Instance.Info.Exp = int.Parse(ret.Data["Exp"].ToString());
        UserData.Instance.Info.PrevExp = int.Parse(ret.Data["PrevExp"].ToString());
        UserData.Instance.Info.NextExp = int.Parse(ret.Data["NextExp"].ToString());

        UserData.Instance.Info.Energy = UserData.Instance.Info.Energy - m_n32ExploreEnergy;

        string coins = "0";
        string exp = "0";
        CardInfo eliteCard = null;

        // Bonus entries are underscore-separated strings such as "Coins_120"; coins and exp merge
        // into one "CoinsExp_120_30" entry, and only coins are added here, since experience was
        // set from the server fields.
        for(int i = 0; i < ret.Data["Bonus"].Count; i++) {
            string item = ret.Data["Bonus"][i].ToString();
            if(item.StartsWith("Coins")) {
                coins = item.Split('_')[1];
            }
            else if(item.StartsWith("Exp")) {
                exp = item.Split('_')[1];
            }
        }

        UserData.Instance.Info.Coins += int.Parse(coins);

        string bonusString = "CoinsExp_" + coins + "_" + exp;
        BonusShow.AddBonus(bonusString);

        // 添加奖励
        for(int i = 0; i < ret.Data["Bonus"].Count; i++) {
            string item = ret.Data["Bonus"][i].ToString();
            if(item.StartsWith("Coins") || item.StartsWith("Exp")) {
                continue;
            }
            else if(item.StartsWith("Card")) {
                string cardID = item.Split('_')[1];
                CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(cardID);
                if(card != null && card.Star >= 4) {
                    eliteCard = card;
                }
            }

            BonusShow.AddBonus(item);
        }

        // show it
        BonusShow.Show(delegate(int res) {
            if(eliteCard != null) {
                UISystem.Instance.CreateMessageBox("CommonWindows/SoftBlogMsgBox", UISystem.Layer.Layer_MessageBox_High, delegate(GameObject layer) {
                    SoftBlogMsgBox msg = layer.GetComponent<SoftBlogMsgBox>();
                    msg.Init("Push_weibo2", new string[] { eliteCard.Star.ToString(), eliteCard.CardName, UserData.Instance.Info.InviteCode });
                });
            }
        });
    }

    void Backward() {
        UISystem.Instance.Backward(gameObject);
	}
}
