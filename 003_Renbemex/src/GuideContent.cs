/*
 * Guide step that fills its label from the dialogue's string ID and literal content, and on click
 * calls the stored callback with 1.
 */
using Connector;
using UnityEngine;

public class GuideContent : StepDialog
{
	public StringIDLabel m_strlabelContent;
	
	public override void Init(Dialogue param)
	{
		base.Init(param);

		if (m_strlabelContent == null)
		{
			return;
		}

		if(m_strId != null)
		{
			m_strlabelContent.stringID = m_strId;
		}
		
		if(m_strContent != null)
		{
			m_strlabelContent.text = m_strContent;
		}
	}
	
	private void OnClick()
	{
		if(m_pfunCallback != null)
		{
			m_pfunCallback(1);
		}
	}
}
