/// <summary>
/// A message with an OK button, told its text by message.
/// </summary>
public class OK_MsgBox : MessageBox
{
	public StringIDLabel m_pobjText;

	private void Init(string stringID)
	{
		m_pobjText.stringID = stringID;
	}

	private void Format(string[] paramList)
	{
		m_pobjText.Format(paramList);
	}

	private void OnClickOK()
	{
		Close(1);
	}
}
