using UnityEngine;
using LitJson;

/// <summary>
/// One of the ten piece slots of the meditation screen: what a meditation brought, by its "Type"
/// and "Value" (Type 2 a rune fragment of the star in Value, Type 3 a relic that settling sells
/// for coins). Its picture and name are "muse_piece_Type_Value"; an empty slot shows nothing.
/// </summary>
public class piecePrefab : MonoBehaviour
{
	public UISprite m_uiSprite;
	public StringIDLabel m_strlabelName;

	public void Init(JsonData piece, MuseMainInterface owner)
	{
		string id = Name(piece);
		m_uiSprite.spriteName = id;
		m_strlabelName.stringID = id;
		m_uiSprite.gameObject.SetActive(true);
		m_strlabelName.gameObject.SetActive(true);
	}

	public void Clear()
	{
		m_uiSprite.gameObject.SetActive(false);
		m_strlabelName.gameObject.SetActive(false);
	}

	/// <summary>The string id (and sprite) of a piece.</summary>
	public static string Name(JsonData piece)
	{
		return "muse_piece_" + piece["Type"].ToString() + "_" + piece["Value"].ToString();
	}
}
