/*
 * Manages the rune slots on the deck screen. Init locks and numbers every slot, setMaxEquipNum
 * unlocks the first ones up to a limit, and EquipRune and UnEquipRune place or clear rune ids.
 * EquipRune refuses a rune whose definition matches one already equipped and shows a message box
 * instead. A dictionary remembers each equipped id's slot index so unequipping needs no search;
 * clean empties it without touching the slots.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRunePlaceMain : MonoBehaviour {
    private int m_n32MaxEquipNum;
    public UIRunePlaceElement[] m_UIRunePlaceElements;

    private Dictionary<string, int> m_dicEquipRunes = new Dictionary<string, int>();

    public void Init() {
        for (int i = 0; i < m_UIRunePlaceElements.Length; i++) {
            m_UIRunePlaceElements[i].setLock(true);
            m_UIRunePlaceElements[i].Pos = i;
        }
    }

    /// <summary>
    /// Only the unlocked range up to the limit is searched.
    /// </summary>
    public bool FindRune(string id) {
        for (int i = 0; i < m_n32MaxEquipNum; i++) {
            if (!m_UIRunePlaceElements[i].IsLock
                && m_UIRunePlaceElements[i].IsEquipRune
                && m_UIRunePlaceElements[i].RuneID == id) {

                return true;
            }
        }
        return false;
    }

    public bool EquipRune(string id) {
        DebugLog.Log("UIRunePlaceMain->EquipRune: " + id);
        bool foundFreeSlot = false;
        int ipos = -1;

        // One pass does two jobs: it checks every filled slot for the same rune definition and
        // remembers the first empty unlocked slot. Nothing is placed until the whole array has
        // been checked, so a duplicate later in the array still blocks the equip. For example,
        // with slot 0 empty and slot 2 holding the same definition, the loop notes slot 0 and then
        // returns false at slot 2.
        for (int i = 0; i < m_UIRunePlaceElements.Length; i++) {
            if (!m_UIRunePlaceElements[i].IsLock
                && m_UIRunePlaceElements[i].IsEquipRune) {

                UserRuneInfo userrune1 = UserData.Instance.Runes.GetUserRuneInfo(m_UIRunePlaceElements[i].RuneID);
                UserRuneInfo userrune2 = UserData.Instance.Runes.GetUserRuneInfo(id);

                // Matching uses the rune definition id, so two different owned copies of the same
                // rune conflict.
                if (userrune1.RuneId == userrune2.RuneId) {

                    UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer) {
                        Alpha_MsgBox messageBox = layer.GetComponent<Alpha_MsgBox>();
                        messageBox.Init("相同符文", "dialog_sclose");
                    });
                    return false;
                }

            }
            if (!foundFreeSlot && !m_UIRunePlaceElements[i].IsLock && !m_UIRunePlaceElements[i].IsEquipRune) {
                foundFreeSlot = true;
                ipos = i;
            } 
        }

        if (foundFreeSlot) {
            m_UIRunePlaceElements[ipos].setRuneID(id);
            m_dicEquipRunes[id] = ipos;
        }

        // False means no unlocked slot was empty.
        return foundFreeSlot;
    }

    public bool UnEquipRune(string id) {

        DebugLog.Log("UIRunePlaceMain->UnEquipRune: " + id.ToString());
        if (m_dicEquipRunes.ContainsKey(id)) {
            // The slot is emptied but stays unlocked, and the dictionary entry remains.
            m_UIRunePlaceElements[m_dicEquipRunes[id]].setRuneID(null);
            return true;
        }
        DebugLog.LogWarning("UIRunePlaceMain->UnEquipRune err....");
        return false;
    }

    /// <summary>
    /// Slots below the clamped limit are unlocked and those from it onward are locked. Both setLock
    /// calls also clear any rune in the slot.
    /// </summary>
    public void setMaxEquipNum(int num) {
        m_n32MaxEquipNum = Mathf.Min(num, m_UIRunePlaceElements.Length);

        // The limit is clamped to the number of slots above, as on the card panel.
        int n32Num = m_n32MaxEquipNum;

        for (int i = 0; i < n32Num; i++) {
            m_UIRunePlaceElements[i].setLock(false);
        }

        if (n32Num < m_UIRunePlaceElements.Length) {
            for (int i = n32Num; i < m_UIRunePlaceElements.Length; i++) {
                m_UIRunePlaceElements[i].setLock(true);
            }
        }
    }

    public void clean() {
        m_dicEquipRunes.Clear();
    }

    /// <summary>
    /// The array length equals the limit, and positions without a rune stay null.
    /// </summary>
    public string[] GetEquipRunes() {
        if (m_n32MaxEquipNum == 0) {
            return null;
        }

        string[] ids = new string[m_n32MaxEquipNum];
        for (int i = 0; i < m_n32MaxEquipNum; i++) {
            if (m_UIRunePlaceElements[i].IsEquipRune) {
                ids[i] = m_UIRunePlaceElements[i].RuneID;
            }
        }
        return ids;
    }
}
