/*
 * Holds the id and text of one list entry and, when pressed, asks its owning SelectGroup to
 * re-enable its target. The label is found in Awake, so SetTxt needs Awake to have run.
 */
using UnityEngine;

public class SelectGroupElement : MonoBehaviour {

    private StringIDLabel m_uilabTxt;
    private int m_n32ID;
    public SelectGroup m_SelectGroup;

    public int ID {
        get { return m_n32ID; }
    }

    void Awake() {
        m_uilabTxt = gameObject.GetComponentInChildren<StringIDLabel>();
    }

    public void SetTxt(int id, string txt) {
        m_n32ID = id;
        m_uilabTxt.stringID = txt;
    }

    void OnPress(bool pressed) {
        if (pressed) {
            m_SelectGroup.EnableSelfReset();
        }
    }
}
