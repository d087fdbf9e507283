/*
 * Displays a single achievement row. Init fills in the name, condition and icon from the
 * achievement data and keeps the target amount. Select later applies the player's progress: it
 * colours the background and reports whether the target is reached. Update resizes the click
 * collider every frame to follow the background and frame scale.
 */
using UnityEngine;
using LitJson;
 
public class AchieveRecord : MonoBehaviour 
{
	public UILabel			m_objRecordName;
	public UITexture		m_objTex;
	public UILabel			m_objContent 	;
	
	public UISprite			m_objBackground;
	public GameObject		m_objFrame;
	public BoxCollider		m_objColider;
	
	public UILabel			m_objAmount;
	
	/// <summary>
	/// Target amount kept as text; Select parses it when comparing progress.
	/// </summary>
	private string			m_strAmount;
	
	private ResourceSystem.Loader m_pobjLoader;
	
	public void Init(JsonData data)
	{
		m_objRecordName.text = data["Name"].ToString();
		m_objContent.text =data["Condition"].ToString();

		ResourceSystem.Load("Imgs/AchievementTex/" + data["AchievementId"].ToString(), 
		                    ref m_pobjLoader, delegate(UnityEngine.Object asset)
		                    {
			m_objTex.mainTexture = asset as Texture;
		});
		
		m_strAmount = data["Amount"].ToString();
		// An Amount of "1" hides the progress label, and Select treats a hidden label as already
		// completed.
		if(data["Amount"].ToString() == "1")
		{
			m_objAmount.gameObject.SetActive(false);
		}
		
	}

    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause) return;

        if (m_pobjLoader != null) m_pobjLoader.Reload();
    }
	
	void Update()
	{
		m_objColider.size = new Vector3(m_objBackground.transform.localScale.x + m_objFrame.transform.localScale.x,
										m_objBackground.transform.localScale.y + 10f, 
										m_objBackground.transform.localScale.z);
		
		//碰撞盒子碰撞点向x轴增加
		m_objColider.center = new Vector3(m_objColider.size.x/2f, m_objColider.center.y, m_objColider.center.z);
	}
	
	/// <returns>
	/// 如果成功则返回true
	/// </returns>
	public bool Select(string num)
	{
		m_objBackground.spriteName = "background_blue";
		m_objAmount.text = num + "/" + m_strAmount;
		
		// Example: with Amount "10", num "12" gives the label "12/10" and true, while num "3"
		// gives "3/10", a black background and false.
		if(!m_objAmount.gameObject.activeSelf)
			return true;
		
		if(int.Parse(m_strAmount) <= int.Parse(num))
			return true;
		
		m_objBackground.spriteName = "background_black";
		return false;
	}
	
}
