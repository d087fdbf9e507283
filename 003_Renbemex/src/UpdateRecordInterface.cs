/*
 * Shows the list of update records and the text of one record. OnLoad requests the records, the
 * reply adds one Record item per entry to the grid, and a Record click calls ShowContent, which
 * swaps the list for the detail panel. Back closes the detail first and leaves the screen only
 * from the list.
 */
using UnityEngine;

public class UpdateRecordInterface : MonoBehaviour {

    public GameObject m_objRecordPrefab = null;
    public UIGrid m_objListGrids    = null;
    public GameObject m_objUpdateList = null;
    public GameObject m_obj = null;
    public GameObject m_objDetailObj = null;
    public UILabel m_objDetailContent = null;
    public UILabel m_objTitle = null;
    public GameObject m_objContentBackground = null;

    void OnLoad(UISystem.LoadOperation op)
    {
        op.bInLoading = true;
		HttpClient.Instance.Request("record.php?do=GetUpdateRecords", null, OnAckGetUpdateRecords);
        UISystem.Instance.ShowLoading(gameObject);
        // "chs" shows m_obj and "en" hides it; other languages leave it as the prefab has it.
        if (GameClient.Instance.m_strLanguage == "chs")
            m_obj.SetActive(true);
        else if (GameClient.Instance.m_strLanguage == "en")
            m_obj.SetActive(false);
    }
	void OnAckGetUpdateRecords(Response res)
    {
        UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)
        {
            UISystem.Instance.Backward(gameObject);
			return;
        }
		if (res.Data["UpdateRecords"].Count > 0)
        {
			for (int i = 0; i < res.Data["UpdateRecords"].Count;i++ )
            {
                GameObject obj = Instantiate(m_objRecordPrefab) as GameObject;
                obj.transform.parent = m_objListGrids.gameObject.transform;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = new Vector3(0, 0, 0);
                // Three-digit names keep text order equal to list order up to 1000 entries: 9
                // becomes "009", which compares before "010".
                obj.name = i.ToString("000");
				obj.GetComponent<Record>().Init(res.Data["UpdateRecords"][i], gameObject);
            }
            m_objListGrids.Reposition();
        }
    }

    public void ShowContent(string content, string title)
    {
        m_objUpdateList.SetActive(false);
        m_objDetailObj.SetActive(true);
        // Each line break is doubled, so "a\r\nb" shows as "a", a blank line, then "b".
        m_objDetailContent.text = content.Replace("\r\n","\r\n\r\n");
        m_objTitle.text = title;
    }

    void Update()
    {
        // Every frame while the detail is shown, the label and its collider are fitted to the
        // background: a background 600 wide with the label at x 20 gives line width 570.
        if (m_objDetailObj.activeSelf)
        {
            m_objDetailContent.lineWidth = (int)(m_objContentBackground.transform.localScale.x 
                - m_objDetailContent.gameObject.transform.localPosition.x - 10.0f);
            BoxCollider collider = m_objDetailContent.transform.gameObject.GetComponent<BoxCollider>();
            collider.size = new Vector3(m_objContentBackground.transform.localScale.x / m_objDetailContent.transform.localScale.x,
                                        m_objDetailContent.relativeSize.y * m_objDetailContent.transform.localScale.y, collider.size.z);
            // Centring at half size puts the collider's top-left corner at the label's origin,
            // covering the text downward.
            collider.center = new Vector3(collider.size.x / 2, -collider.size.y / 2, collider.center.z);
        }
    }

    void OnClickBack()
    {
        if (m_objDetailObj.activeSelf)
        {
            m_objUpdateList.SetActive(true);
            m_objDetailObj.SetActive(false);
            // Cleared so the next ShowContent starts from an empty label and title.
            m_objDetailContent.text = string.Empty;
            m_objTitle.text = string.Empty;
        }
        else
            UISystem.Instance.Backward(gameObject);
    }
}
