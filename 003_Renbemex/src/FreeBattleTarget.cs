using UnityEngine;
using LitJson;

/// <summary>
/// One opponent row of the free battle list: their head, name and level; a tap selects them for
/// the fight and tells the screen.
/// </summary>
public class FreeBattleTarget : MonoBehaviour
{
	public UISprite m_objBackground;
	public UILabel m_labelName;
	public UILabel m_labelLevel;
	public UITexture m_objHeaderTex;

	private JsonData m_JsData;
	private FreeBattle m_objOwner;
	private ResourceSystem.Loader m_pobjLoader;

	public string GetUid()
	{
		return m_JsData["Uid"].ToString();
	}

	public void Init(JsonData data, FreeBattle owner)
	{
		m_JsData = data;
		m_objOwner = owner;

		m_labelName.text = data["NickName"].ToString();
		m_labelLevel.text = "Level." + data["Level"].ToString();
		ResourceSystem.Load(Common.GetCardHeadPath(data["Avatar"].ToString(), data["Sex"].ToString()), ref m_pobjLoader, delegate(Object asset)
		{
			m_objHeaderTex.mainTexture = asset as Texture;
		});
	}

	public void OnClickRecord()
	{
		m_objBackground.spriteName = "background3";
		m_objOwner.SelectRecord(this);
	}

	public void Cancel()
	{
		m_objBackground.spriteName = "background4";
	}
}
