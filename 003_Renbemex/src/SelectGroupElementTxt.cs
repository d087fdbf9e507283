/*
 * Sits on a child of a SelectGroupElement and turns clicks on its text into a selection. Only the
 * entry that the grandparent's UICenterOnChild has centred reacts; clicks on other entries are
 * ignored. Presses are forwarded to the group as the element itself does.
 */
using UnityEngine;

public class SelectGroupElementTxt : MonoBehaviour {
    private StringIDLabel m_uilabTxt;
    private SelectGroupElement m_SelectGroupElement;

    private int m_n32ID;
    public SelectGroup m_SelectGroup;

    public int ID {
        get { return m_n32ID; }
    }

    void Awake() {
        m_SelectGroupElement = transform.parent.GetComponent<SelectGroupElement>();
        m_uilabTxt = gameObject.GetComponent<StringIDLabel>();
    }

    void OnClick() {
        UICenterOnChild center = transform.parent.parent.GetComponent<UICenterOnChild>();
        if (center != null && center.centeredObject == transform.parent.gameObject) {
            // The id sent upward is the parent element's id, not this component's own m_n32ID.
            SendMessageUpwards("OnSelectGroupClickElement", m_SelectGroupElement.ID, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnPress(bool pressed) {
        if (pressed) {
            m_SelectGroupElement.m_SelectGroup.EnableSelfReset();
        }
    }
}
