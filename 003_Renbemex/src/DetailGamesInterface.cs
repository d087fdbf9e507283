/*
 * Shows a player's match status for a tournament day. For the current user it also switches the
 * detail button so it opens the friends' games list. Init must run first, because OnClickGames
 * reads the stored data and day. The data is read by position in Init and by the day string in
 * OnClickGames.
 */
using UnityEngine;

public class DetailGamesInterface : MonoBehaviour
{
    public StringIDLabel m_strLabelStatus;
    public UISprite m_uiSpriteButtonDetail;

    string m_strUid;
    LitJson.JsonData m_JsData;
    string m_strDay;

    public void Init(string uid, string day, LitJson.JsonData data)
    {
        m_strUid = uid;
        m_JsData = data;
        m_strDay = day;
        // Only the current user's view gets a status label and the friends sprite. For other
        // players OnClickGames finds another sprite name and does nothing.
        if (uid == UserData.Instance.Info.UID)
        {
            // With no "me" in element 0 the label shows cardfightNotJoin. On day "2", a missing
            // "me" in element 1 shows cardfightOutMessage instead.
            if (m_JsData[0].Contains("me") == false)
            {
                m_strLabelStatus.stringID = "cardfightNotJoin";
                m_strLabelStatus.gameObject.SetActive(true);
            }
            else if (day == "2" && m_JsData[1].Contains("me") == false)
            {
                m_strLabelStatus.stringID = "cardfightOutMessage";
                m_strLabelStatus.gameObject.SetActive(true);
            }
            m_uiSpriteButtonDetail.spriteName = "round_haoyoudesaishi";
        }
    }

    public void Init(LitJson.JsonData data)
    { }

    void OnBackButton()
    {
        UISystem.Instance.Backward(this.gameObject);
    }

    void OnClickGames()
    {
        // The sprite name set in Init is the flag that decides whether the click opens anything.
        if (m_uiSpriteButtonDetail.spriteName == "round_haoyoudesaishi")
        {
            UISystem.Instance.CreateLayer("Arena/Tournament/FriendGamesInterface",
                (GameObject obj) =>
                {
                    // Without a "friend" entry for the day the layer still opens, but its
                    // DynamisCreate is never initialised.
                    if (m_JsData[m_strDay].Contains("friend"))
                    {
                        obj.GetComponent<DynamisCreate>().Init(m_JsData[m_strDay]["friend"]);
                    }
                });
        }
    }
}
