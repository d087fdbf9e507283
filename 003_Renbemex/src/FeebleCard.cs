/*
 * Shows one card's head image and name for a card id, and keeps the id and level so a click can
 * open that card's details.
 */
using UnityEngine;

public class FeebleCard : MonoBehaviour {
    public UITexture m_texImg;
    public UILabel m_labelName;
    string m_strID;
    int m_n32Level;
    ResourceSystem.Loader m_pobjLoader;
    public void SetCard(string id,int level)
    {
        CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(id);
        // An unknown id leaves the previous image, name and id unchanged.
        if (card != null)
        {
            m_strID = id;
            m_n32Level = level;

            ResourceSystem.Load(Common.GetCardHeadPath(card.CardId), ref m_pobjLoader, (UnityEngine.Object asset) =>
            {
                m_texImg.mainTexture = asset as Texture;
            });

            m_labelName.text = card.CardName;
        }
    }
    /// <summary>
    /// The loader is kept so the image reloads when the app resumes; pausing does nothing.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = "+pause);
        if (pause)
            return;
        if (m_pobjLoader!= null)
        {
            m_pobjLoader.Reload();
        }
    }

    void OnClick()
    {
        if (!string.IsNullOrEmpty(m_strID))
            TiptopCardDetails.CreateBaseCardID(m_strID, m_n32Level);
    }
}
