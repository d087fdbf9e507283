/*
 * Manages the row of card slots on a deck screen and keeps a running cost total against the
 * player's leadership value. Init locks every slot and reads the cap, setMaxEquipNum unlocks the
 * first slots up to a limit, and EquipCard and UnEquipCard fill or empty slots while adjusting the
 * total. A dictionary maps each equipped card id to its slot index so that unequipping can find
 * the slot. The current-cost label turns red whenever the total exceeds the cap.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICardPlaceMain : MonoBehaviour {
    private int m_n32MaxEquipNum;
    public UICardPlaceElement[] m_UICardPlaceElements;

    /// <summary>
    /// Maps a card id to its slot index. A later equip of the same id overwrites the earlier index.
    /// </summary>
    private Dictionary<string, int> m_dicEquipCards = new Dictionary<string, int>();

    private int m_n32NowCost;
    private int m_n32AllCost;

    public UILabel m_uilabNowCost;
    public UILabel m_uilabAllCost;

    public int NowCost {
        get { return m_n32NowCost; }
    }
    public int AllCost {
        get { return m_n32AllCost; }
    }

    public void Init() {
        for (int i = 0; i < m_UICardPlaceElements.Length; i++) {
            m_UICardPlaceElements[i].setLock(true, true);
            m_UICardPlaceElements[i].Pos = i;
        }

        m_n32NowCost = 0;
        m_uilabNowCost.text = m_n32NowCost.ToString();

        //玩家领导力设置
        if (UserData.Instance.Info != null) {
            // If Info is null, the cap keeps its previous value, which is zero on first use.
            m_n32AllCost = UserData.Instance.Info.LeaderShip;
            m_uilabAllCost.text = m_n32AllCost.ToString();
        }

        if (m_n32NowCost > m_n32AllCost) {
            m_uilabNowCost.color = Color.red;
        } else {
            m_uilabNowCost.color = Color.white;
        }
    }

    /// <summary>
    /// Only the first m_n32MaxEquipNum slots are searched, so this returns false until
    /// setMaxEquipNum has run.
    /// </summary>
    public bool FindCard(string id) {
        for (int i = 0; i < m_n32MaxEquipNum; i++) {
            if (!m_UICardPlaceElements[i].IsLock
                && m_UICardPlaceElements[i].IsEquipCard
                && m_UICardPlaceElements[i].CardID == id) {

                return true;
            }
        }
        return false;
    }

    public bool EquipCard(string id) {
        // Takes the first unlocked, empty slot in array order. CardCost is read only after
        // setCardID has been called on that slot. Returns false and logs a warning when every slot
        // is locked or full.
        for (int i = 0; i < m_UICardPlaceElements.Length; i++) {
            if (!m_UICardPlaceElements[i].IsLock &&
                 !m_UICardPlaceElements[i].IsEquipCard) {
                m_UICardPlaceElements[i].setCardID(id);
                m_dicEquipCards[id] = i;

                m_n32NowCost += m_UICardPlaceElements[i].CardCost;
                m_uilabNowCost.text = m_n32NowCost.ToString();

                if (m_n32NowCost > m_n32AllCost) {
                    m_uilabNowCost.color = Color.red;
                } else {
                    m_uilabNowCost.color = Color.white;
                }
                return true;
            }
        }
        DebugLog.LogWarning("UICardPlaceMain->EquipCard err....");
        return false;
    }

    public bool UnEquipCard(string id) {
        if(m_dicEquipCards.ContainsKey(id)) {
            
            // The slot's CardCost is read before the slot is cleared below. The id remains in the
            // dictionary afterwards.
            m_n32NowCost -= m_UICardPlaceElements[m_dicEquipCards[id]].CardCost;
            m_uilabNowCost.text = m_n32NowCost.ToString();

            if (m_n32NowCost > m_n32AllCost) {
                m_uilabNowCost.color = Color.red;
            } else {
                m_uilabNowCost.color = Color.white;
            }

            m_UICardPlaceElements[m_dicEquipCards[id]].setCardID(null);
            return true;
        }
        DebugLog.LogWarning("UICardPlaceMain->UnEquipCard err....");
        return false;
    }

    public void setMaxEquipNum(int num, int nextLevel) {
        m_n32MaxEquipNum = Mathf.Min(num, m_UICardPlaceElements.Length);
        // The running total restarts at zero here, and the label is refreshed at the end.
        m_n32NowCost = 0;

        // The slot count is clamped to the array length above, so a limit of 8 with 6 slots unlocks all
        // 6 and shows no next-level hint.
        int n32Num = m_n32MaxEquipNum;

        for (int i = 0; i < n32Num; i++)
        {
            m_UICardPlaceElements[i].setLock(false, true);
        }

        if (n32Num < m_UICardPlaceElements.Length) {
            for (int i = n32Num; i < m_UICardPlaceElements.Length; i++) {
                m_UICardPlaceElements[i].setLock(true, true);
            }
            // The first locked slot shows the level at which it opens. For example, a limit of 4
            // with 6 slots marks slot index 4.
            m_UICardPlaceElements[n32Num].SetNextLevel(nextLevel);
        }

        m_uilabNowCost.text = m_n32NowCost.ToString();

        if (m_n32NowCost > m_n32AllCost) {
            m_uilabNowCost.color = Color.red;
        } else {
            m_uilabNowCost.color = Color.white;
        }
    }

	/// <summary>
	/// Returns one entry per usable slot, with null for empty ones. A limit of 3 with a card only
	/// in slot 1 gives [null, id, null]. The method returns null when no slot is usable.
	/// </summary>
	public string[] GetEquipCards() {
		if (m_n32MaxEquipNum == 0) {
			return null;
		}

		string[] ids = new string[m_n32MaxEquipNum];
		for (int i = 0; i < m_n32MaxEquipNum; i++) {
			if (m_UICardPlaceElements[i].IsEquipCard) {
				ids[i] = m_UICardPlaceElements[i].CardID;
			}
		}
		return ids;
	}
}
