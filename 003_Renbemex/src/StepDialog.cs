/*
 * Base for guide dialogs: Init copies the Dialogue fields for subclasses that call base.Init
 * first, and SetCallback stores the callback that subclasses invoke.
 */
using UnityEngine;

public class StepDialog : MonoBehaviour {

	protected string m_strId;
	protected string m_strContent;
	protected string m_strLeftPerson;
	protected string m_strRightPerson;
	protected string m_strLeftName;
	protected string m_strRightName;

	protected	MessageBox.MessageBoxCallback m_pfunCallback = null;
	public void SetCallback(MessageBox.MessageBoxCallback cb)
	{
	    m_pfunCallback = cb;
	}

	public virtual void Init(Dialogue param)
	{
		m_strId = param.strId;
		m_strContent = param.content;
		m_strLeftPerson = param.leftPerson;
		m_strRightPerson = param.rightPerson;
		m_strLeftName = param.leftName;
		m_strRightName = param.rightName;
		
		// A child Box, if any, sizes its colliders now instead of waiting for its first Update.
		Box boxComponent = GetComponentInChildren<Box>();
		if(boxComponent != null)
		{
			boxComponent.Init();
		}
	}
}
