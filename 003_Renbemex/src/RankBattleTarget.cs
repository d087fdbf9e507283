using UnityEngine;
using LitJson;

/// <summary>
/// One competitor row of the rank battle list: their rank, head, name and level, and a button that
/// fights them.
/// </summary>
public class RankBattleTarget : MonoBehaviour
{
	public UILabel m_labelRank;
	public UILabel m_labelName;
	public UILabel m_labelLevel;
	public UITexture m_objHeaderTex;

	private string m_strRank;
	private RankBattle m_objOwner;
	private ResourceSystem.Loader m_pobjLoader;

	public void Init(JsonData data, RankBattle owner)
	{
		m_strRank = data["Rank"].ToString();
		m_objOwner = owner;

		m_labelRank.text = m_strRank;
		m_labelName.text = data["NickName"].ToString();
		m_labelLevel.text = "Level." + data["Level"].ToString();
		ResourceSystem.Load(Common.GetCardHeadPath(data["Avatar"].ToString(), data["Sex"].ToString()), ref m_pobjLoader, delegate(Object asset)
		{
			m_objHeaderTex.mainTexture = asset as Texture;
		});
	}

	private void OnClickFight()
	{
		m_objOwner.Fight(m_strRank);
	}
}
