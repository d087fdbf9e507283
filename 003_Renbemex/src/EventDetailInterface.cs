/*
 * Shows event text in a popup that destroys itself on confirm. Init indents the text by two spaces
 * and turns each "<br>" into a line break with the same indent.
 */
using UnityEngine;

public class EventDetailInterface : MonoBehaviour
{	
	public StringIDLabel m_labelContent;

    public void Init(string content)
    {
		m_labelContent.text = "  " + content;
		m_labelContent.text = m_labelContent.text.Replace ("<br>","\r\n  ");		
    }
	
	void OnClickSure(){
		UnityEngine.GameObject.Destroy (this.gameObject);
	}
}
