/// <summary>
/// A label whose text comes from the language table by id; "$0".."$n" in that text are filled by
/// Format.
/// </summary>
public class StringIDLabel : UILabel
{
	private string m_strTemplate = null;

	/// <summary>The text of the id in the language table, or the id itself when the table lacks it.</summary>
	public string stringID
	{
		set
		{
			string text = Singleton<LanguageSystem>.Instance.IDTable.GetUIString(value);
			m_strTemplate = text ?? value;
			base.text = m_strTemplate;
		}
	}

	public void Format(params string[] paramList)
	{
		string text = m_strTemplate ?? base.text;
		if (paramList != null)
		{
			for (int i = paramList.Length - 1; i >= 0; i--)
			{
				text = text.Replace("$" + i, paramList[i]);
			}
		}
		base.text = text;
	}
}
