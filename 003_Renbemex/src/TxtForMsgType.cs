/*
 * Picks a pair of text keys on Awake from m_nType, then sets the StringIDLabel on the same object
 * to the card or rune key when told the message type.
 */
using UnityEngine;

public class TxtForMsgType : MonoBehaviour 
{
    public int m_nType;

    private string m_strIDCard = "选择材料卡牌";
    private string m_strIDRune = "选择材料符文";

    void Awake()
    {
        // Types 0, 1 and 2 pick a pair; any other type keeps the field defaults, which match case
        // 1.
        switch( m_nType )
        {
            case 0:
                m_strIDCard = "选择强化卡牌";
                m_strIDRune = "选择强化符文";
                break;

            case 1:
                m_strIDCard = "选择材料卡牌";
                m_strIDRune = "选择材料符文";
                break;

            case 2:
                m_strIDCard = "卡牌";
                m_strIDRune = "符文";
                break;
        }
    }

    /// <summary>
    /// Needs a StringIDLabel on the same GameObject. Id 0 selects the card key; every other id
    /// selects the rune key.
    /// </summary>
    void OnMsgType(int  id)
    {
        StringIDLabel idLabel = gameObject.GetComponent<StringIDLabel>();

        if( id == 0 )
        {
            idLabel.stringID = m_strIDCard;
        }
        else
        {
            idLabel.stringID = m_strIDRune;
        }
    }
}
