/*
 * Fills one stage-record entry from a JSON record, keeping its URL plus the client parameter, and
 * on click opens the battle layer to play that record.
 */
using UnityEngine;
using LitJson;

public class ButtonStageRecord : MonoBehaviour {
	public UILabel m_pobjName;
	public UILabel m_pobjLevel;
	public GameObject[] m_pobjStars;
	private string m_strUrl;
	
	public void Init(JsonData data,int starCount){
		m_pobjName.text = data["NickName"].ToString();
		m_pobjLevel.text = "LV." + data["Level"].ToString();
		m_strUrl = data["Url"].ToString() + GameClient.Instance.Param;
		// Clamps starCount, then destroys surplus stars from the end: five stars and starCount 3
		// removes indices 4 and 3.
		if(starCount > m_pobjStars.Length){
			starCount = m_pobjStars.Length;
		}
		for(int i=m_pobjStars.Length-1;i>=starCount;i--){
			Destroy(m_pobjStars[i]);
		}
	}
	
	private void OnClick(){
		UISystem.Instance.CreateLayer("Battle/BattleGround",delegate(GameObject layer){
			BattleGround battle = layer.GetComponent<BattleGround>();
			battle.StartStageRecord(m_strUrl,null);
		});
	}
}
