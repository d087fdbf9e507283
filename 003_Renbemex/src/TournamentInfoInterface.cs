using LitJson;
using UnityEngine;

/// <summary>
/// A tournament edition's games, a day at a time (the last day played first): the player's own
/// games of the day as rows (DetailResultItem), the player's state that day (DetailGamesInterface,
/// beside it on this layer, with the friends' games), a tab for each day played.
/// </summary>
public class TournamentInfoInterface : MonoBehaviour
{
	public GameObject[] m_objDays;
	public UISprite m_uiSpriteType;

	JsonData m_JsData;

	/// <summary>record: {"1": {"me": [games], "friend": [[games of a friend]...]}, "2": ...} for the days played.</summary>
	public void Init(JsonData record, string type)
	{
		m_JsData = record;
		m_uiSpriteType.spriteName = type == "1" ? "icon_coin_2" : "icon_dimond_2";
		for (int i = 0; i < m_objDays.Length; ++i)
		{
			m_objDays[i].SetActive(i < record.Count);
		}
		ShowDay(record.Count.ToString());
	}

	void ShowDay(string day)
	{
		Singleton<TournamentLogicData>.Instance.day = day;
		DetailGamesInterface games = GetComponent<DetailGamesInterface>();
		games.m_strLabelStatus.gameObject.SetActive(false);
		games.Init(UserData.Instance.Info.UID, day, m_JsData);
		JsonData noGames = new JsonData();
		noGames.SetJsonType(JsonType.Array);
		GetComponent<DynamisCreate>().Init(m_JsData[day].Contains("me") ? m_JsData[day]["me"] : noGames);
	}

	void OnClickDay1()
	{
		ShowDay("1");
	}

	void OnClickDay2()
	{
		ShowDay("2");
	}

	void OnClickDay3()
	{
		ShowDay("3");
	}
}
