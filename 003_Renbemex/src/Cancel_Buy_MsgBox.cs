/// <summary>
/// Not enough currency: cancel (0), or the recharge button (a ChargeButton) that opens the
/// recharge screen.
/// </summary>
public class Cancel_Buy_MsgBox : MessageBox
{
	public StringIDLabel m_pobjText;

	public void Init(string stringID)
	{
		m_pobjText.stringID = stringID;
	}

	private void OnClickCancel()
	{
		Close(0);
	}
}
