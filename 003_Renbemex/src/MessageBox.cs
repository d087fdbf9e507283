using UnityEngine;

/// <summary>
/// Base of the message boxes: the callback gets the number of the button that closed the box.
/// </summary>
public class MessageBox : MonoBehaviour
{
	public delegate void MessageBoxCallback(int ret);

	protected MessageBoxCallback m_pfunCallback = null;

	public void SetCallback(MessageBoxCallback callback)
	{
		m_pfunCallback = callback;
	}

	/// <summary>Closes the box as its cancel button does: the callback gets 0.</summary>
	public virtual void Cancel(bool bDestroy)
	{
		if (bDestroy)
		{
			UISystem.Instance.DestroyMessageBox(gameObject);
		}
		if (m_pfunCallback != null)
		{
			m_pfunCallback(0);
		}
		m_pfunCallback = null;
	}

	/// <summary>Closes the box and reports the button.</summary>
	protected void Close(int ret)
	{
		UISystem.Instance.DestroyMessageBox(gameObject);
		if (m_pfunCallback != null)
		{
			m_pfunCallback(ret);
		}
	}
}
