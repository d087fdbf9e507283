/*
 * Manages a fixed row of CardElementReadOnly slots. Start locks every slot and numbers it by array
 * index, setMaxEquipNum unlocks the first num slots, and EquipCard fills the first unlocked empty
 * slot. setMaxEquipNum must therefore run before EquipCard, and cleanEquipCards locks and empties
 * every slot again.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardGroupReadOnly : MonoBehaviour
{
    int m_n32MaxEquipNum = 0;

    /// <summary>
    /// Maps a card id to its slot index; equipping the same id twice keeps only the later index.
    /// </summary>
    Dictionary<string, int> m_dicEquipCard = new Dictionary<string, int>();

    public CardElementReadOnly[] m_objCards;

    void Start()
    {
        for (int i = 0; i < m_objCards.Length; i++)
        {
            m_objCards[i].setLock(true);
            m_objCards[i].Pos = i;
        }
    }
    
    public void EquipCard(string cardid, string level)
    {
        for (int i = 0; i < m_objCards.Length; i++)
        {
            // If no slot is unlocked and empty, the card is not placed anywhere.
            if (!m_objCards[i].IsLock && !m_objCards[i].IsEquip)
            {
                m_objCards[i].setCardID(cardid, level);
                m_dicEquipCard[cardid] = i;
                break;
            }
        }
    }

    public void setMaxEquipNum(int num)
    {
        m_n32MaxEquipNum = num;

        // num must not exceed m_objCards.Length. Slots past num keep their state, so a smaller num
        // locks none.
        for (int i = 0; i < m_n32MaxEquipNum; i++)
        {
            if (m_objCards[i].IsLock)
            {
                m_objCards[i].setLock(false);
            }
        }
    }

    public void cleanEquipCards()
    {
        for (int i = 0; i < m_objCards.Length; i++)
        {
            m_objCards[i].setLock(true);
        }
    }
}
