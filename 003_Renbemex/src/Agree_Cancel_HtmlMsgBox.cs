/// <summary>
/// An HTML page, such as the service terms, with agree (1) and cancel (0).
/// </summary>
public class Agree_Cancel_HtmlMsgBox : MessageBox
{
	public NGUIHTML m_pobjHtml;

	public void Init(string strHtml)
	{
		m_pobjHtml.html = strHtml;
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
