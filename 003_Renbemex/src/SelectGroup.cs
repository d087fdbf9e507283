/*
 * Builds a scrollable list of labelled entries on a grid inside a message box and reports the
 * chosen entry's id to callers. AddElement instantiates the element prefab once per entry,
 * setSelectElement lays out the grid and scrolls to a given id, and ShowGroup stores the click
 * callback and shows the box. A click that arrives through OnSelectGroupClickElement fires both
 * this callback and the base class's m_pfunCallback, then destroys the box. Cancel does the same.
 */
using UnityEngine;

public class SelectGroup : MessageBox {
    const string m_cstrPrefabSelf = "GUI/CardGroup/SelectGroup";
    public GameObject m_objElement;
    public UIGrid m_ParentGrid;
    public UIDraggablePanel m_Draggablepanel;

    public delegate void OnClickElement(int id);
    public OnClickElement m_onClickCallBack;

    private int m_n32SelectID;

    public MonoBehaviour target;

    /// <summary>
    /// Each element is parented to the grid with a local z of -1 and unit scale. It gets a back
    /// reference to this group so that its presses reach EnableSelfReset.
    /// </summary>
    public void AddElement(string txt, int id) {
        GameObject element = Object.Instantiate(m_objElement) as GameObject;
        element.transform.parent = m_ParentGrid.transform;
        element.transform.localPosition = new Vector3(0, 0, -1);
        element.transform.localScale = Vector3.one;

        SelectGroupElement sge = element.GetComponent<SelectGroupElement>();
        sge.m_SelectGroup = this;
        sge.SetTxt(id, txt);
    }

    public void setSelectElement(int id) {
        // The grid is laid out first so that child order matches row order. The scroll offset is
        // then cellHeight times the child index: the third child with cellHeight 40 moves the
        // panel by 80. If no child has the id, the stored selection and the scroll stay as they
        // were.
        m_ParentGrid.repositionNow = true;
        m_ParentGrid.Reposition();
        for (int i = 0; i < m_ParentGrid.transform.childCount; i++) {
            SelectGroupElement sge = m_ParentGrid.transform.GetChild(i).GetComponent<SelectGroupElement>();
            if (sge != null && sge.ID == id) {
                m_n32SelectID = id;
                m_Draggablepanel.MoveRelative(new Vector3(0, m_ParentGrid.cellHeight * i, 0));
                break;
            }
        }
    }

    /// <summary>
    /// Called on every element press. It does nothing when no target is assigned.
    /// </summary>
    public void EnableSelfReset() {
        if (target != null) {
            target.enabled = true;
        }
    }

    public void ShowGroup(OnClickElement callback) {
        m_onClickCallBack = callback;
        gameObject.SetActive(true);
    }

    public void OnSelectGroupClickElement(int id) {
        if (m_onClickCallBack != null) {
            m_onClickCallBack(id);
        }

        // The base callback receives the id plus 2, while Cancel passes it 0.
        if (m_pfunCallback != null) {
            m_pfunCallback(id + 2);
        }
        UISystem.Instance.DestroyMessageBox(gameObject);
    }

    /// <summary>
    /// The click callback gets the last id that setSelectElement matched, or 0 if none matched. The
    /// base callback is cleared afterwards so it cannot fire again.
    /// </summary>
    public override void Cancel(bool bDestroy)
    {
        UISystem.Instance.DestroyMessageBox(gameObject);

        if (m_onClickCallBack != null)
		{
            m_onClickCallBack(m_n32SelectID);
        }

		if (m_pfunCallback != null)
		{
			m_pfunCallback(0);
		}
        m_pfunCallback = null;

    }
}
