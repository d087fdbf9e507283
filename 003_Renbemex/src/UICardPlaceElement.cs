/*
 * Manages one deck slot that is either locked, empty, or holding a user card. setLock switches
 * between locked and unlocked, and clears the slot when asked. setCardID unlocks the slot,
 * resolves the user card and its definition, stores the cost, shows stars and wait time, and loads
 * the head image through a loader that is reloaded on resume. Clicking an occupied slot opens
 * TiptopCardDetails with two buttons, and the up button sends OnGUIUnEquipCard upwards with the
 * slot's id.
 */
using System;
using UnityEngine;

public class UICardPlaceElement : MonoBehaviour
{
	public GameObject m_objCardHead;
	public GameObject m_objCardHeadMsg;
    public GameObject m_objLockHead;
	public UITexture m_uitexCardTex;
    public UILabel m_labelNextLevel;
	public UILabel m_labelTimeWait;
	public StarNumManager m_StarNumManager;

	private string m_n32ID;
	private int m_n32Cost;
	/// <summary>
	/// Stays -1 until something assigns Pos.
	/// </summary>
	private int m_n32Pos = -1;

	//是否已装备卡牌
	private bool m_bEquipCard = false;
	private bool m_bIsLock = true;
	private ResourceSystem.Loader m_pobjLoader;

	public string CardID
	{
		get{
			return m_n32ID;
		}
	}

	public int CardCost
	{
		get{
			return m_n32Cost;
		}
	}

	
	public int Pos
	{
		get {
			return m_n32Pos;
		}
		set{
			m_n32Pos = value;
		}
	}
	
	public bool IsEquipCard
	{
		get {
			return m_bEquipCard;
		}
	}

    public bool IsLock
    {
        get
        {
            return m_bIsLock;
        }
    }

    /// <summary>
    /// With clean false, only the flag changes and the visuals stay as they are. With clean true,
    /// the slot is emptied (no id, cost 0, not equipped), and the lock icon follows bLock: an
    /// unlocked slot shows the card head without its details, while a locked one hides the head.
    /// </summary>
    public void setLock(bool bLock,bool clean)
    {
        m_bIsLock = bLock;
        if (clean)
        {
            this.m_objLockHead.SetActive(m_bIsLock);
            if (!m_bIsLock)
            {
                this.m_objCardHead.SetActive(true);
                this.m_objCardHeadMsg.SetActive(false);
            }
            else
            {
                this.m_objCardHead.SetActive(false);
            }
            this.m_labelNextLevel.gameObject.SetActive(false);
            this.m_StarNumManager.gameObject.SetActive(false);
            m_bEquipCard = false;
            m_n32ID = null;
            m_n32Cost = 0;
        }
    }

    public void SetNextLevel( int level )
    {
        m_labelNextLevel.gameObject.SetActive(true);
        m_labelNextLevel.text = "Lv." + level;
    }

    /// <summary>
    /// id 为空时显示空位
    /// </summary>
    /// <param name="id"></param>
	public void setCardID( string id )
    {
        //首先取消上面设置的锁状态
        if (m_bIsLock)
        {
            // setLock(false, true) also clears any earlier card, so a locked slot always starts
            // empty before the new id is applied.
            setLock(false, true);
        }
        if (string.IsNullOrEmpty(id))
        {
            this.m_objCardHead.SetActive(true);
            this.m_objCardHeadMsg.SetActive(false);
            this.m_StarNumManager.gameObject.SetActive(false);
            m_bEquipCard = false;
            m_n32ID = null;
            m_n32Cost = 0;
        }
        else 
        {
            // If neither data source exists, the method returns after the unlock step, leaving any
            // earlier id and visuals as they were.
            if (UserData.Instance.CardGroup == null && UserData.Instance.Cards == null)
            {
                return;
            }
            this.m_objCardHead.SetActive(true);
            this.m_objCardHeadMsg.SetActive(true);
            m_bEquipCard = true;
            m_n32ID = id;

            UserCardInfo userCardInfo = null;
            //先在卡组数据里面查找，找不到再在卡牌数据里面查找。
            if (UserData.Instance.CardGroup != null)
            {
                userCardInfo = UserData.Instance.CardGroup.GetUserCardInfo(this.m_n32ID.ToString());
            }
            if (userCardInfo == null && UserData.Instance.Cards != null)
            {
                userCardInfo = UserData.Instance.Cards.GetUserCardInfo(this.m_n32ID.ToString());
            }
            // A missing user card is logged and leaves the slot empty.
            if (userCardInfo == null)
            {
                DebugLog.LogError("usercardInfo == null---: " + this.m_n32ID.ToString());
                // Recursing with null clears the slot. The lock is already off at this point, so
                // the call does not unlock again.
                setCardID(null);
                return;
            }
            CardInfo cardInfo = CardDataBase.Instance.GetCardForID(userCardInfo.CardId);
            if (cardInfo != null)
            {
                // Evolved cards cost EvoCost and others cost Cost; this value is what CardCost
                // returns.
                if (userCardInfo.Evolution)
                {
                    m_n32Cost = cardInfo.EvoCost;
                }
                else
                {
                    m_n32Cost = cardInfo.Cost;
                }
                this.m_StarNumManager.gameObject.SetActive(true);
                m_StarNumManager.setStarNum(cardInfo.Star);
                m_labelTimeWait.text = cardInfo.Wait;

                ResourceSystem.Load(Common.GetCardHeadPath(cardInfo.CardId), ref m_pobjLoader, delegate(UnityEngine.Object asset)
                {
                    m_uitexCardTex.mainTexture = asset as Texture;
                });
            }
            else
            {
                // A user card without a definition still counts as equipped under this id, but
                // with cost 0, no stars and no image.
                m_n32Cost = 0;
                this.m_StarNumManager.gameObject.SetActive(false);
                m_labelTimeWait.text = "0";
                m_uitexCardTex.mainTexture = null;
                Debug.LogWarning("cardInfo not find : " + userCardInfo.CardId);
            }
        }
    }

    /// <summary>
    /// Only a resume (pause false) acts, reloading the head image if a load was started.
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

    void OnClick()
    {
        if (!string.IsNullOrEmpty(this.m_n32ID))
        {
            UserCardInfo uci = null;
            // Lookup order here is Cards first, with CardGroup used only when Cards is null, which
            // is the reverse of setCardID. The details box itself searches CardGroup first.
            if (UserData.Instance.Cards != null)
            {
                uci = UserData.Instance.Cards.GetUserCardInfo(this.m_n32ID.ToString());
            }
            else if (UserData.Instance.CardGroup != null)
            {
                uci = UserData.Instance.CardGroup.GetUserCardInfo(this.m_n32ID.ToString());
            }
            if (uci != null)
            {
                TiptopCardDetails.CreateCardID(m_n32ID, "round_xiexia", "round_queding", (string id, int btnid) =>
                {
                    // btnid 0 comes from the details box's up button. The other buttons and a
                    // background tap just close the box.
                    if (btnid == 0)//卸下
                    {
                        this.SendMessageUpwards("OnGUIUnEquipCard", m_n32ID);
                    }
                });

            }
        }
    }
}
