/// <summary>
/// A prompt to share a message on the social network; with an award, a done share reports 4 so
/// the caller can claim it. Closing reports 0.
/// </summary>
public class SoftBlogMsgBox : MessageBox
{
	public StringIDLabel m_pobjText;

	private bool m_bWithAward = false;

	public void Init(string stringID, params string[] paramList)
	{
		Init(stringID, paramList, false);
	}

	public void Init(string stringID, string[] paramList, bool bWithAward)
	{
		m_bWithAward = bWithAward;
		m_pobjText.stringID = stringID;
		m_pobjText.Format(paramList);
	}

	private void OnClickShare()
	{
		RenbemexSDK.Share(m_pobjText.text, delegate(int ret)
		{
			if (ret == 0)
			{
				Close(m_bWithAward ? 4 : 1);
			}
		});
	}

	private void OnClickClose()
	{
		Close(0);
	}
}
