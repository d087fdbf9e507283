using UnityEngine;

/// <summary>
/// A notice that shows above the screens for a while and goes by itself, e.g. "stage unlocked".
/// </summary>
public class NoticeUI : MonoBehaviour
{
	public StringIDLabel m_pobjText;

	/// <summary>Seconds the notice stays.</summary>
	public float m_fShowTime = 2f;

	/// <summary>The text of the id, its $0 filled with the parameter.</summary>
	public static void Create(string stringID, string param)
	{
		UISystem.Instance.CreateMessageBox("CommonWindows/NoticeUI", UISystem.Layer.Layer_MessageBox_High, delegate(GameObject layer)
		{
			NoticeUI notice = layer.GetComponent<NoticeUI>();
			notice.m_pobjText.stringID = stringID;
			notice.m_pobjText.Format(param);
			notice.Invoke("Close", notice.m_fShowTime);
		});
	}

	private void Close()
	{
		UISystem.Instance.DestroyMessageBox(gameObject);
	}
}
