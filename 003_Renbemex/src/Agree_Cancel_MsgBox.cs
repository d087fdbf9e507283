/// <summary>
/// A question with agree (1) and cancel (0).
/// </summary>
public class Agree_Cancel_MsgBox : MessageBox
{
	public StringIDLabel m_pobjText;

	public void Init(string stringID)
	{
		m_pobjText.stringID = stringID;
	}

	public void Format(string[] paramList)
	{
		m_pobjText.Format(paramList);
	}

	private void OnClickAgree()
	{
		Close(1);
	}

	private void OnClickCancel()
	{
		Close(0);
	}
}
