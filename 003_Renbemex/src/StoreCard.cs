/*
 * Shows one card in a store list. SetCardID looks the card up in CardDataBase, fills the name,
 * attack, first HP value, wait and stars, maps the race code to a label ID and loads the card's
 * head texture asynchronously. The loader is kept so the load can be repeated when the application
 * resumes, and a click opens the card details for the stored ID.
 */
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
		CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(id);
        m_labelName.text = card.CardName;
        m_labelAtk.text = card.Attack.ToString();
        // Only the first HpArray entry is shown.
        m_labelHp.text = card.HpArray[0].ToString();
        m_labelTimeWait.text = card.Wait;
        m_StarNumManager.gameObject.SetActive(true);
        m_StarNumManager.setStarNum(card.Star);

		// Unknown race codes keep "kindom", the same tag as code 1.
		string raceTag = "kindom";
        switch (card.Race)
        {
			case "1": raceTag = "kindom"; break;
			case "2": raceTag = "senlin"; break;
			case "3": raceTag = "manghuan"; break;
			case "4": raceTag = "hell"; break;
			case "99": raceTag = "items"; break;
        }
        m_labelRace.stringID = raceTag;
        
		// The loader is passed by ref so this card keeps it for the reload in OnApplicationPause;
		// the texture is set only when the callback runs.
		ResourceSystem.Load(Common.GetCardHeadPath(card.CardId), ref m_pobjLoader,  (UnityEngine.Object asset) => {
			m_texHeaderPic.mainTexture = asset as Texture;
		});

	}
	
	void OnApplicationPause(bool pause)
	{
		DebugLog.Log ("OnApplicationPause = " + pause);
		
		// On resume the head texture load is repeated, if one was ever started.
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
