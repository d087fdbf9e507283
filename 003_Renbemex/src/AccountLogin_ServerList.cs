/*
 * GameServer wraps one server's JSON object, and each property reads its key and converts it to a
 * string on every access. AccountLogin_ServerList fills a grid with one element per server and
 * marks the one whose ID was passed to SetSelect, so SetSelect must come before Init. A click on
 * an element changes the selection and broadcasts it to the elements. OK returns to the previous
 * layer and passes the chosen ID to its AccountLogin_Register.SetSelect.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class GameServer {

    private JsonData m_pobjData;

    public GameServer(JsonData data) {
        m_pobjData = data;
    }
    public string gsChatIp { get { return m_pobjData["gsChatIp"].ToString(); } }
    public string gsChatPort { get { return m_pobjData["gsChatPort"].ToString(); } }
    public string gsCreateDate { get { return m_pobjData["gsCreateDate"].ToString(); } }
    public string gsDesc { get { return m_pobjData["gsDesc"].ToString(); } }
    public string gsId { get { return m_pobjData["gsId"].ToString(); } }
    public string gsIp { get { return m_pobjData["gsIp"].ToString(); } }
    public string gsName { get { return m_pobjData["gsName"].ToString(); } }
    public string gsPlatform { get { return m_pobjData["gsPlatform"].ToString(); } }
    public string gsPort { get { return m_pobjData["gsPort"].ToString(); } }
    public string gsServiceType { get { return m_pobjData["gsServiceType"].ToString(); } }
    public string gsServiceUrl { get { return m_pobjData["gsServiceUrl"].ToString(); } }
    public string gsState { get { return m_pobjData["gsState"].ToString(); } }
    public string userCount { get { return m_pobjData["userCount"].ToString(); } }
}

public class AccountLogin_ServerList : MonoBehaviour {

    public GameObject m_objServerElement;
    public UIGrid m_objGrids;
    private string m_strSelectID = string.Empty;

    void Start() {
        UISprite[] uisprite = gameObject.transform.GetComponentsInChildren<UISprite>();
        foreach (UISprite temp in uisprite) {
            if (temp.atlas.name != "ui_text")
                continue;
            temp.MakePixelPerfect();
        }
    }

    void OnLoad(UISystem.LoadOperation op) {
    }

    public void ClearServer() {
    }

    public void SetSelect(string id) {
        m_strSelectID = id;
    }

    public void Init(List<GameServer> gameServers) {
        // Destroy only takes effect at the end of the frame, so DetachChildren also removes the
        // old elements from the grid right away, keeping them out of the new layout.
        for (int i = 0; i < m_objGrids.transform.GetChildCount(); i++) {
            Destroy(m_objGrids.transform.GetChild(i).gameObject);
        }
        m_objGrids.transform.DetachChildren();

        // A null list leaves the grid empty instead of failing.
        for (int i = 0; ((null != gameServers) && (i < gameServers.Count)); i++) {
            AddServer(i, gameServers[i].gsId, gameServers[i].gsName);
        }
        // Asks the grid to lay out the new children.
        m_objGrids.repositionNow = true;
    }

    public void AddServer(int index, string id, string name) {
        GameObject go = Instantiate(m_objServerElement) as GameObject;
        // Local position and scale are reset after parenting so every element starts from the
        // grid's own frame.
        go.transform.parent = m_objGrids.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.name = "ServerElement_" + index.ToString();
        LoginServerElement serverElement = go.GetComponent<LoginServerElement>();
        // Only the element whose ID equals the stored selection is built as selected.
        serverElement.setServer(index, id, name, id.Equals(m_strSelectID));
    }

    void OnClickServerElement(string id) {
        m_strSelectID = id;
        // Every child with an OnSelectServer method receives the new ID, so elements can update
        // their marking; children without one are skipped.
        BroadcastMessage("OnSelectServer", m_strSelectID, SendMessageOptions.DontRequireReceiver);
    }

    void OnClickOk() {
    	// Uses the GameObject that Backward returns, the layer beneath this one, and applies the
    	// selection there; an ID not in that screen's list changes nothing.
    	GameObject register = UISystem.Instance.Backward(base.gameObject);
        AccountLogin_Register reg = register.GetComponent<AccountLogin_Register>();
        reg.SetSelect(m_strSelectID);
    }

    void OnReturn() {
	    UISystem.Instance.Backward(base.gameObject);
    }
}
