/*
 * Detail view of one thief: SetThief fills the type, level, flee timer, HP text and bar, and
 * cooldown, and OnFight opens a battle layer against the stored ID. After a win the view is marked
 * caught and known award cards are shown, with a share box when a high-star card is among them;
 * closing that view refreshes the thief list and leaves the layer. After a loss the thief is
 * reloaded from the server and drawn again. Cooldown can be bought through UserData.
 */
using UnityEngine;

public class ThieveWar : MonoBehaviour
{
	public enum ThieveType
	{
		eMysticThief,
		eEliteThief
	}

	public StringIDLabel m_strIDThieveType = null;
	public StringIDLabel m_strIDRunaway = null;
	public UILabel m_labelLevel = null;
	public UILabel m_labelAttack = null;
	public TimeCountdown m_labelRunawayTime = null;
	public TimeCountdown m_labelCDTime = null;
	public Transform m_haemalTrans = null;

	/// <summary>
	/// Server ID of the shown thief. It is kept after m_thief is cleared, so later requests still
	/// target this thief.
	/// </summary>
	private string m_n32ID = null;
	/// <summary>
	/// Full bar width, taken from the scene in Awake; setHp scales the bar against it.
	/// </summary>
	private float m_fHaemalLength = 0;
	/// <summary>
	/// Set by SetThief and cleared after a win, which makes UpdateThief do nothing.
	/// </summary>
	private Thief m_thief = null;

	void Awake()
	{
		m_fHaemalLength = m_haemalTrans.localScale.x;
	}

	public void SetThief(Thief thief, int countdown)
	{
		m_thief = thief;
		
		m_n32ID = thief.ID;
		
		// Type 1 is labelled as mystic; every other value uses the elite text with an NGUI colour
		// prefix.
		if(thief.Type == 1)
		{
			m_strIDThieveType.text = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("mysticThief");
		}
		else
		{
			m_strIDThieveType.text = "[8D4BBB]" + Singleton<LanguageSystem>.Instance.IDTable.GetUIString("eliteThief");
		}
		m_labelLevel.text = "LEVEL."+thief.TypeID;
		m_labelRunawayTime.setTime(thief.FleeTime);
		
		setHp(thief.HP, thief.HPMax);
		
		m_labelCDTime.setTime(countdown);
	}

	public void UpdateThief()
	{
		if(m_thief == null)
		{
			return;
		}

		// Shows the thief as caught: empty HP, a stopped flee timer and the catched string ID.
		setHp(0, m_thief.HPMax);

		m_labelRunawayTime.setTime(0);
		m_strIDRunaway.stringID = "catched";
	}

	private void setHp(int curHp, int maxHp)
	{
		// A ratio above 0.2 and below 0.5 is yellow, 0.2 or less is red, anything else is plain:
		// 30/100 is yellow, 20/100 red, 50/100 plain.
		if(maxHp > 0 && (float)curHp / (float)maxHp < 0.5f && (float)curHp / (float)maxHp > 0.2f)
		{
			m_labelAttack.text = "[ffff00]" + curHp.ToString() + "[-]/" + maxHp.ToString();
		}
		else if(maxHp > 0 && (float)curHp / (float)maxHp <= 0.2f)
		{
			m_labelAttack.text = "[ff0000]" + curHp.ToString() + "[-]/" + maxHp.ToString();
		}
		else
		{
			m_labelAttack.text = curHp.ToString() + "/" + maxHp.ToString();
		}
		 
		Vector3 localScale = m_haemalTrans.localScale;

		// Bar width is proportional to HP, e.g. a full width of 200 at 30/100 gives 60; it is
		// capped at full width and hidden at zero or below.
		localScale.x = m_fHaemalLength * curHp / maxHp;
		if(localScale.x > m_fHaemalLength)
		{
			localScale.x = m_fHaemalLength;
		}
		if(localScale.x <= 0)
		{
			m_haemalTrans.gameObject.SetActive(false);
		}
		else
		{
			m_haemalTrans.localScale = localScale;
			m_haemalTrans.gameObject.SetActive(true);
		}
	}

	private void NetSThievesFight()
	{
		UISystem.Instance.CreateLayer("Battle/BattleGround",
			delegate(GameObject layer)
		{
			BattleGround battleLayer = layer.GetComponent<BattleGround>();

			battleLayer.StartThiefBattle(m_n32ID, OnBattleResult);
		});
	}

	private void OnBattleResult(bool bWin, LitJson.JsonData result)
	{
		if(result == null)
		{
			return;
		}

		if(result.Contains("Award") && result["Award"].Contains("Coins"))
		{
			UserData.Instance.Info.Coins += int.Parse(result["Award"]["Coins"].ToString());
		}

		if(result.Contains("User"))
		{
			UserData.Instance.Info.Exp = int.Parse(result["User"]["Exp"].ToString());
			UserData.Instance.Info.PrevExp = int.Parse(result["User"]["PrevExp"].ToString());
			UserData.Instance.Info.NextExp = int.Parse(result["User"]["NextExp"].ToString());

			// 升级刷新
			if(UserData.Instance.Info.Level != int.Parse(result["User"]["Level"].ToString()))
			{
				UserData.Instance.RequestUserInfo();
			}
		}

		// 显示 血海宝石类卡牌
		if(bWin)
		{
			// 刷新盗贼数据
			UpdateThief();

			if(result.Contains("AwardCards"))
			{
				bool bshow = false;
				// Records a card of 4 stars or more; if several qualify, the last one's star and
				// name, plus the user's invite code, fill the share parameters.
				bool haveElite = false;
				string[] paramList = {
					"",
					"",
					"",
				};

				for(int i = 0; i < result["AwardCards"].Count; i++)
				{
					CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(result["AwardCards"][i].ToString());
					
					if(info != null)
					{
						if(info.Star >= 4)
						{
							haveElite = true;
							paramList[0] = info.Star.ToString();
							paramList[1] = info.CardName;
							paramList[2] = UserData.Instance.Info.InviteCode;
						}

						bshow = true;

						string index = "Card_" + result["AwardCards"][i].ToString();
						BonusShow.AddBonus(index);
					}
				}
				
				if(bshow)
				{
					// Navigation happens only after the bonus view reports back: first the share
					// box when an elite card came, then a thieves refresh and leaving this layer.
					BonusShow.Show( delegate(int res) { 
						if(haveElite)
						{
							UISystem.Instance.CreateMessageBox("CommonWindows/SoftBlogMsgBox", UISystem.Layer.Layer_MessageBox_High,
								delegate(GameObject layer) {
								
								SoftBlogMsgBox msgBox = layer.GetComponent<SoftBlogMsgBox>();
								msgBox.Init("Push_weibo2", paramList);
								msgBox.SetCallback(delegate(int ret) { 
									// 重新调用一次 服务器刷新
									UserData.Instance.RequestThieves();
									UISystem.Instance.Backward(this.gameObject);
								});
							});
						}
						else
						{
					// 重新调用一次 服务器刷新
					UserData.Instance.RequestThieves();
					UISystem.Instance.Backward(this.gameObject);
						}
					});
				}
			}

			// 盗贼对象清零
			m_thief = null;
		}
		else
		{
			// A loss reloads this thief's current state under a loading overlay.
			UISystem.Instance.ShowLoading(this.gameObject);

			NetSGetThievesInfo();
		}
	}

	private void NetSGetThievesInfo()
	{
		// Posts the thief ID to the arena endpoint; NetRGetThievesInfo closes the overlay and
		// redraws the view from ThievesInfo and Countdown.
		WWWForm form = new WWWForm();
		form.AddField("UserThievesId", m_n32ID);
		
		HttpClient.Instance.Request("arena.php?do=GetThievesInfo", form, NetRGetThievesInfo);
	}
	
	private void NetRGetThievesInfo(Response ret)
	{
		UISystem.Instance.OnLoadOK(this.gameObject);

		if(ret.Success)
		{
			Thief thief = new Thief(ret.Data["ThievesInfo"]);
			
			SetThief(thief, int.Parse(ret.Data["Countdown"].ToString()));
		}
	}

	private void NetSAwardThieves()
	{
		UISystem.Instance.ShowLoading(this.gameObject);
		
		WWWForm form = new WWWForm();
		form.AddField("UserThievesId", m_n32ID);
		
		HttpClient.Instance.Request("arena.php?do=AwardThieves", form, NetRGetThievesInfo);
	}
	
	private void NetRAwardThieves(Response ret)
	{
		UISystem.Instance.OnLoadOK(this.gameObject);
		
		if(ret.Success)
		{
			UnityEngine.Debug.Log("====: "+ ret.Data.ToJson());
		}
	}
	
	private void OnFight()
	{
		NetSThievesFight();
	}
	
	private void OnAddFriend()
	{
		UISystem.Instance.CreateLayer("Society/friend/FriendListInterface");
	}

	private void OnBuyTime()
	{
		UserData.Instance.RequestBuyTime(UserData.ECoolTimeType.ThievesTime, m_labelCDTime.NowTime);
	}
	
	private void OnBuyThievesTime(Response ret)
	{
		if(ret.Success)
		{
			m_labelCDTime.setTime(0);
		}
	}

	private void OnReturn()
	{
		// Requests a fresh thief list before stepping back.
		UserData.Instance.RequestThieves();
		UISystem.Instance.Backward(this.gameObject);
	}
}
