/*
 * Guide dialog with text and optional left and right portraits and names. Init fills the label,
 * loads each named portrait from Imgs/GuideTex and hides the side whose person is null. Update
 * keeps the text width fitted to the background, a click calls the callback with 1, and resuming
 * the app reloads through the stored loader.
 */
using System;
using Connector;
using UnityEngine;

public class White_Dialog : StepDialog {
	public StringIDLabel m_objContent;
	public UITexture  m_objTexLeft;
	public UITexture  m_objTexRight;
	public StringIDLabel m_objLeftName;
	public StringIDLabel m_objRightName;
	public GameObject m_objLeftNameLabel;
	public GameObject m_objRightNameLabel;
	public UISprite m_objContentBackground;
	
	private	ResourceSystem.Loader	m_pobjLoader;
	
	public override void Init(Dialogue param)
	{
		base.Init(param);

		if(m_strId != null)
		{
			m_objContent.stringID = m_strId;
		}

		if(m_strContent != null)
		{
			m_objContent.text = m_strContent;
		}
		
		if (m_strLeftPerson != null)
		{
			// Both portrait loads use the same loader field, which OnApplicationPause reloads on
			// resume.
			ResourceSystem.Load("Imgs/GuideTex/" + m_strLeftPerson, ref this.m_pobjLoader, delegate (UnityEngine.Object asset) {
				this.m_objTexLeft.mainTexture = asset as Texture;
			});
			
			m_objTexLeft.gameObject.transform.parent.gameObject.SetActive(true);
			m_objLeftName.text = m_strLeftName;
			m_objLeftNameLabel.SetActive (true);
		}
		else
		{
			m_objTexLeft.gameObject.transform.parent.gameObject.SetActive(false);
			m_objLeftNameLabel.SetActive (false);
		}
		
		if (m_strRightPerson != null)
		{
			ResourceSystem.Load("Imgs/GuideTex/" + m_strRightPerson, ref this.m_pobjLoader, delegate (UnityEngine.Object asset) {
				this.m_objTexRight.mainTexture = asset as Texture;
			});
			m_objTexRight.gameObject.transform.parent.gameObject.SetActive(true);
			m_objRightName.text = m_strRightName;
			m_objRightNameLabel.SetActive (true);
		}
		else
		{
			m_objTexRight.gameObject.transform.parent.gameObject.SetActive(false);
			m_objRightNameLabel.SetActive (false);
		}
	}
	
	void OnApplicationPause(bool pause)
	{
		DebugLog.Log ("OnApplicationPause = " + pause);
		// Pausing only logs; the reload runs on resume.
		if (pause)
			return;
		
		if (m_pobjLoader != null)
		{
			m_pobjLoader.Reload();
		}
	}

	void Update()
	{
		// Width is the background scale minus the text offset minus a 10-unit margin, e.g. 600 -
		// 40 - 10 = 550.
		m_objContent.lineWidth = (int)(m_objContentBackground.gameObject.transform.localScale.x - m_objContent.gameObject.transform.localPosition.x - 10f);
	}
	
	private void OnClick()
	{
		if(m_pfunCallback != null)
		{
			m_pfunCallback(1);
		}
	}
}
