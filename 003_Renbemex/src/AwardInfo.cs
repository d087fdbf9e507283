/*
 * Fills one award row from a JSON entry. AwardType picks the icon and the localized text format,
 * and AwardValue supplies either the amount or the card or rune ID. LoginTimes fills the date
 * label. Card and rune icons load through ResourceSystem into m_pobjLoader, which
 * OnApplicationPause reloads when the app resumes.
 */
using UnityEngine;
using LitJson;

public class AwardInfo : MonoBehaviour
{
    public UISprite m_objSpriteHeader;
    public UITexture m_objTexHeader;
    public StringIDLabel m_strDate;
    public StringIDLabel m_strAward;
    ResourceSystem.Loader m_pobjLoader;

    /// <summary>
    /// AwardType is compared as a string. A value outside "1" to "5" sets no icon and no award
    /// text, but the date label is still filled.
    /// </summary>
    public void Init(JsonData data, int i)
    {
        string awardType = data["AwardType"].ToString();
        // One-element argument array for StringIDLabel.Format. It is replaced by a new array
        // before the date label is formatted.
        string[] strs = new string[1];
        if(awardType == "1") //金币
        {
            m_objSpriteHeader.spriteName = "coin.jpg";
            // Types "1" to "3" show this sprite and its parent with AwardValue as the amount.
            // Types "4" and "5" show the texture instead, with the item's name.
            m_objSpriteHeader.transform.parent.gameObject.SetActive(true);
            strs[0] = data["AwardValue"].ToString();
            m_strAward.stringID = "activity1";
            m_strAward.Format(strs);
            m_objSpriteHeader.gameObject.SetActive(true);
        }
        else if (awardType == "2") //钻石
        {
            m_objSpriteHeader.spriteName = "gem.jpg";
            m_objSpriteHeader.transform.parent.gameObject.SetActive(true);
            strs[0] = data["AwardValue"].ToString();
            m_strAward.stringID = "activity2";
            m_strAward.Format(strs);
            m_objSpriteHeader.gameObject.SetActive(true);
        }
        else if (awardType == "3")//点卷
        {
            m_objSpriteHeader.spriteName = "cash.jpg";
            m_objSpriteHeader.transform.parent.gameObject.SetActive(true);
            strs[0] = data["AwardValue"].ToString();
            m_strAward.stringID = "activity3";
            m_strAward.Format(strs);
            m_objSpriteHeader.gameObject.SetActive(true);
        }
        else if (awardType == "4")//卡牌
        {
            // The load is asynchronous, so the callback may run after Init returns; it logs when
            // the asset is missing. The name text is set now from the card database and is empty
            // when the ID is unknown.
            ResourceSystem.Load(Common.GetCardHeadPath(data["AwardValue"].ToString()), ref m_pobjLoader, delegate(Object texture)
            {
                m_objTexHeader.mainTexture = texture as Texture;
                if (m_objTexHeader.mainTexture == null)
                {
                    DebugLog.Log("header pic " + data["AwardValue"].ToString() + " is Null");
                }
            });

            CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(data["AwardValue"].ToString());
            if (info != null)
            {
                strs[0] = info.CardName;
            }
            else
            {
                strs[0] = string.Empty;
            }
            m_objTexHeader.gameObject.SetActive(true);
            m_strAward.stringID = "activity4";
            m_strAward.Format(strs);
        }
        else if (awardType == "5")//符文
        {
            // Same pattern as the card branch, using the rune image path and the rune database.
            ResourceSystem.Load(Common.GetRuneImgPath(data["AwardValue"].ToString()), ref m_pobjLoader, delegate(Object texture)
            {
                m_objTexHeader.mainTexture = texture as Texture;
                if (m_objTexHeader.mainTexture == null)
                {
                    DebugLog.Log("header pic " + data["AwardValue"].ToString() + " is Null");
                }
            });
            RuneInfo info = Singleton<RuneDataBase>.Instance.GetRuneForID(data["AwardValue"].ToString());
            m_objTexHeader.gameObject.SetActive(true);
            strs[0] = info != null ? info.RuneName : string.Empty;
            m_strAward.stringID = "activity5";
            m_strAward.Format(strs);
        }
        // Filled for every award type, including unrecognized ones.
        strs = new string[1];
        strs[0] = data["LoginTimes"].ToString();
        m_strDate.Format(strs);

    }

    /// <summary>
    /// On resume, reloads the last icon that Init requested, if there was one.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;

        if (null != m_pobjLoader)
        {
            m_pobjLoader.Reload();
        }
    }
}
