/*
 * Manages a fixed row of card slots for the equipped card group. Start locks every slot and gives
 * each its array index as position. setMaxEquipNum unlocks the first slots up to the allowed
 * count, locks the rest and shows the unlock level on the first locked one. It also plays an
 * unlock effect when a level-up added a slot. EquipCard and UnEquipCard place and clear cards,
 * using a dictionary from card ID to slot index.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICardMain : MonoBehaviour {


    public UICardGroupElement[] m_UICardGroupElements;

    private int m_n32MaxEquipNum = 0;
    /// <summary>
    /// for <id, pos>
    /// </summary>
    Dictionary<string, int> m_dicEquipRunes = new Dictionary<string, int>();

    void Start()
    {
        for (int i = 0; i < m_UICardGroupElements.Length; ++i)
        {
            m_UICardGroupElements[i].setLock(true);
            m_UICardGroupElements[i].Pos = i;
        }
    }
    /// <summary>
    /// Scans slots in order and fills the first one that is unlocked and empty. If none is free, it
    /// logs a warning and the dictionary is left unchanged.
    /// </summary>
    public void EquipCard(string id)
    {
        for(int i = 0; i < m_UICardGroupElements.Length; ++i)
        {
			if (!m_UICardGroupElements[i].IsLock && !m_UICardGroupElements[i].IsEquipRune )
            {
                m_UICardGroupElements[i].setCardID(id);
                m_dicEquipRunes[id] = i;
                return;
            }
        }
        DebugLog.LogWarning("UICardMain->EquipRune err...."+id.ToString());
    }
    public void UnEquipCard(string id)
    {
        // The recorded entry stays in the dictionary after its slot is cleared.
        if (m_dicEquipRunes.ContainsKey(id))
        {
            m_UICardGroupElements[m_dicEquipRunes[id]].setCardID(null);
        }
        else
        {
            DebugLog.LogError("UICardMain->UnEquipRune err....");
        }
    }

	public void setMaxEquipNum(int num, int nextLevel) {
		m_n32MaxEquipNum = num;
		// Clamps the allowed count to the number of slots, e.g. num 7 with 5 slots unlocks 5.
		int unlockSlot = m_n32MaxEquipNum > m_UICardGroupElements.Length ? m_UICardGroupElements.Length : m_n32MaxEquipNum;
		for (int i = 0; i < unlockSlot; ++i) {
			if (m_UICardGroupElements[i].IsLock) {
				m_UICardGroupElements[i].setLock(false);
			}
		}

        // Plays the effect only when at least one slot is unlocked and the player's level is above
        // the level stored on the previous call.
        if (unlockSlot > 0
            && UserData.Instance.m_n32TagLevel_Card < UserData.Instance.Info.Level)
        {
            // The slot count at the previous level differs from num only when this level-up added
            // a slot. The effect is then attached to the last unlocked slot.
            int slot = UserInfo.CardSlotThatLevel(UserData.Instance.Info.Level-1);
            if (slot != num)
            {
                Effect.Create("fx_ui_unclock", delegate(Effect effect)
                {
                    effect.transform.parent = m_UICardGroupElements[unlockSlot - 1].transform;
                    effect.transform.localPosition = Vector3.zero;
                });
            }
        }
        // Storing the current level means the effect plays once per level-up.
        UserData.Instance.m_n32TagLevel_Card = UserData.Instance.Info.Level;

		if (unlockSlot < m_UICardGroupElements.Length) {
			for(int i = unlockSlot; i < m_UICardGroupElements.Length; ++i) {
				m_UICardGroupElements[i].setLock(true);
			}
			// The first locked slot shows the level at which it unlocks.
			m_UICardGroupElements[unlockSlot].SetNextLevel(nextLevel);
		}
	}
    public void cleanEquipCards()
    {
        for (int i = 0; i < m_UICardGroupElements.Length; ++i)
        {
			m_UICardGroupElements[i].setLock(true);
        }
    }
}
