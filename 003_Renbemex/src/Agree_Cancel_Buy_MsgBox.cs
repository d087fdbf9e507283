/*
 * A three-way message box that shows a localized label, formatted only when arguments are given,
 * and reports through the inherited callback which button closed it: 0 for cancel, 1 for confirm,
 * 2 for recharge.
 */
using UnityEngine;

public class Agree_Cancel_Buy_MsgBox : MessageBox {
    public StringIDLabel m_pobjLabel;

    /// <summary>
    /// The string ID is set before Format runs, so the format arguments apply to the new string.
    /// </summary>
    public void Init(string stringID, params string[] paramList)
    {
        m_pobjLabel.stringID = stringID;
        if (paramList != null)
        {
            m_pobjLabel.Format(paramList);
        }
    }

    public void Init(string stringID)
    {
        Init(stringID, null);
    }

    void OnCancelButton()
    {
        // The box is destroyed before the callback runs, so the callback may open another box.
        UISystem.Instance.DestroyMessageBox(gameObject);
        if (m_pfunCallback != null)
            m_pfunCallback(0);
    }

    void OnSureButton()
    {
        UISystem.Instance.DestroyMessageBox(gameObject);
        if (m_pfunCallback != null)
            m_pfunCallback(1);
    }

    void OnClickReChargeButton()
    {
        UISystem.Instance.DestroyMessageBox(gameObject);
        if (m_pfunCallback != null)
            m_pfunCallback(2);
    }
}
