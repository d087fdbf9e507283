/// <summary>
/// A message with one button; the format arguments may come before or after the text.
/// </summary>
public class Alpha_MsgBox : MessageBox
{
	public StringIDLabel m_pobjText;

	public StringIDLabel m_pobjButtonText;

	private string[] m_strFormat = null;

	public void Init(string stringID, string buttonStringID)
	{
		m_pobjText.stringID = stringID;
		if (buttonStringID != null)
		{
			m_pobjButtonText.stringID = buttonStringID;
		}
		if (m_strFormat != null)
		{
			m_pobjText.Format(m_strFormat);
		}
	}

	public void setFormatInfo(string[] paramList)
	{
		m_strFormat = paramList;
		m_pobjText.Format(paramList);
	}

	private void OnClickOK()
	{
		Close(1);
	}
}
