using UnityEngine;

public class StoreCard : MonoBehaviour {
	
	private string m_strID;
	
	public UITexture  m_texHeaderPic;
	public StringIDLabel  m_labelRace;
    public UILabel m_labelAtk;
    public UILabel m_labelHp;
    public UILabel m_labelName;
    public UILabel m_labelTimeWait;

    public StarNumManager m_StarNumManager;

	public StringIDLabel m_labelTxt1;

	private ResourceSystem.Loader m_pobjLoader = null;
	
	// Use this for initialization
	void Awake () {
		m_labelTxt1.stringID = "种族:";
	}
	
	public void SetCardID(string id)
	{
		m_strID = id;
		// Assumes the card exists; HP uses the first HpArray entry.
		CardInfo tmp = Singleton<CardDataBase>.Instance.GetCardForID(id);
        m_labelName.text = tmp.CardName;
        m_labelAtk.text = tmp.Attack.ToString();
        m_labelHp.text = tmp.HpArray[0].ToString();
        m_labelTimeWait.text = tmp.Wait;
        m_StarNumManager.gameObject.SetActive(true);
        m_StarNumManager.setStarNum(tmp.Star);

		// Unknown race codes fall back to "kindom".
		string StarTag = "kindom";
        switch (tmp.Race)
        {
			case "1": StarTag = "kindom"; break;
			case "2": StarTag = "senlin"; break;
			case "3": StarTag = "manghuan"; break;
			case "4": StarTag = "hell"; break;
			case "99": StarTag = "items"; break;
        }
        m_labelRace.stringID = StarTag;
        
		ResourceSystem.Load(Common.GetCardHeadPath(tmp.CardId), ref m_pobjLoader,  (UnityEngine.Object asset) => {
			m_texHeaderPic.mainTexture = asset as Texture;
		});

	}
	
	void OnApplicationPause(bool pause)
	{
		DebugLog.Log ("OnApplicationPause = " + pause);
		
		// Resume only: reload the portrait, since textures may be lost while paused.
		if (pause) {
			return;
		}
		
		if (m_pobjLoader != null)
			m_pobjLoader.Reload ();
	}
	
	void OnClick () 
	{
		TiptopCardDetails.CreateBaseCardID(m_strID, null, null, null, false);
	}
}
