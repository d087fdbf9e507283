/*
 * Shows the guilds already signed up for a territory, along with its battle time and map name.
 * Confirming opens the payment popup for the same map and time, then closes this popup.
 */
using UnityEngine;
using System;
using LitJson;

public class SignUpBattleInterface : MonoBehaviour
{
    public UILabel m_label_time;
    public GameObject m_objLabelLegionNamePrefab;
    public UILabel m_labelMapName;
    
    public UIGrid m_objGrid;


    private string m_strMapId;
    private string m_strStartT;

    private ResourceSystem.Loader m_pobjLoader;
    
    // Use this for initialization
    public void Init(LitJson.JsonData data,string t,string mapName,string id)
    {
        m_strMapId = id;
        // Init creates one label per entry of data, from that entry's LegionName.
        for (int i = 0; i < data.Count; i++)
        {
            GameObject obj = Instantiate(m_objLabelLegionNamePrefab) as GameObject;
            obj.transform.parent = m_objGrid.transform;
            obj.transform.localScale = new Vector3(31, 31, 0);
            // The position is reset because the grid's Reposition lays the children out
            // afterwards.
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.GetComponent<UILabel>().text = data[i]["LegionName"].ToString();
        }
        // Reposition runs once, after all labels are added.
        m_objGrid.Reposition();
        m_label_time.text = t;
        m_labelMapName.text = mapName;
    }
    void OnClickCancel()
    {
        Destroy(this.gameObject);
    }
    void OnClickSure()
    {
        ResourceSystem.Load("GUI/Arena/LegionsBattle/SignUp_MoneyInterface", ref m_pobjLoader, delegate(UnityEngine.Object prefab)
        {
            GameObject popup = Instantiate(prefab) as GameObject;
            // The next popup is parented to this popup's parent, so it outlives the Destroy that
            // OnClickCancel performs.
            popup.transform.parent = gameObject.transform.parent.transform;
            popup.transform.localScale = Vector3.one;
            popup.transform.localPosition = new Vector3(0, 0, -20);
            // The time passed on is the label text that Init set.
            popup.GetComponent<SignUpMoneyInterface>().Init(m_strMapId,m_label_time.text);
        });
        OnClickCancel();
        
    }


    /// <summary>
    /// On resume, the last loader is reloaded if one exists.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null)
            m_pobjLoader.Reload();
    }
}
