/*
 * One entry in the update record list: Init stores the title in the label and keeps the content
 * text, and a click passes both to UpdateRecordInterface.ShowContent on the object given to Init.
 */
using UnityEngine;

public class Record : MonoBehaviour {

    private string m_strContent = "";
    public UILabel m_objRecordName = null;
    private GameObject m_objInterface = null;

    public void Init(LitJson.JsonData data, GameObject obj)
    {
        m_objInterface = obj;
        m_objRecordName.text = data["Title"].ToString();
        m_strContent = data["Content"].ToString();
    }

    void OnClickRecord()
    {
        // Ignored before Init.
        if (m_objInterface == null)
            return;
        UpdateRecordInterface updateRecordInterface = m_objInterface.GetComponent<UpdateRecordInterface>();
        updateRecordInterface.ShowContent(m_strContent, m_objRecordName.text);
    }
}
