using UnityEngine;
using LitJson;

/// <summary>
/// The result of settling the meditation pieces, over the meditation screen: the coins the player
/// now holds, the pieces sold ("Sells") and the pieces kept ("Rewards"), each {Type, Value, Num}.
/// A tap closes it.
/// </summary>
public class ShowHandleRusult : MonoBehaviour
{
	public UILabel m_labelCoins;
	public UILabel m_labelSells;
	public UILabel m_labelRewards;

	public void Init(JsonData result, MuseMainInterface owner)
	{
		m_labelCoins.text = result["Coins"].ToString();
		m_labelSells.text = List(result["Sells"]);
		m_labelRewards.text = List(result["Rewards"]);
	}

	private static string List(JsonData pieces)
	{
		string text = string.Empty;
		for (int i = 0; i < pieces.Count; i++)
		{
			string id = piecePrefab.Name(pieces[i]);
			string name = Singleton<LanguageSystem>.Instance.IDTable.GetUIString(id);
			text += (i > 0 ? "\n" : string.Empty) + (name ?? id) + " x" + pieces[i]["Num"].ToString();
		}
		return text;
	}

	private void OnClick()
	{
		Destroy(gameObject);
	}
}
