/*
 * Fills one ranking row from a RankUser and keeps the head-image loader so the image reloads when
 * the app resumes.
 */
using System;
using UnityEngine;

public class RankingElement :MonoBehaviour
{
    public UITexture m_texHeaderPic;
    public UILabel m_labelLevel;
    public UILabel m_labelHonor;
    public UILabel m_labelName;
    public UILabel m_labelRankNum;
    ResourceSystem.Loader m_pobjLoader;

    /// <summary>
    /// The head image comes from avatar and sex, and the level gets a prefix; e.g. level 12 shows
    /// "LEVEL.12".
    /// </summary>
    public void SetRank( RankUser rankUser )
    {
        ResourceSystem.Load(Common.GetCardHeadPath(rankUser.Avatar, rankUser.Sex), ref m_pobjLoader, (UnityEngine.Object asset) =>
        {
            m_texHeaderPic.mainTexture = asset as Texture;
        });

        m_labelLevel.text ="LEVEL."+rankUser.Level.ToString();
		m_labelHonor.text = rankUser.Honor.ToString();
		m_labelName.text = rankUser.Name;
		m_labelRankNum.text = rankUser.Rank.ToString ();
	}
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }
}
