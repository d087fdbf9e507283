/*
 * Arena hub menu. On load it reports the EnterArena event to the guide system. Each button either
 * opens one arena mode's layer by its prefab path or steps back out of this layer.
 */
using UnityEngine;
using LitJson;

public class ArenaInterface : MonoBehaviour {

    private void OnLoad(UISystem.LoadOperation op)
    {
		GuideSystem.Instance.OnEvent(GuideCondition.EnterArena);
    }

	private void OnClickFreeBattle()
	{
		UISystem.Instance.CreateLayer("Arena/FreeBattle/FreeBattle");
	}

	private void OnClickRankBattle()
	{
		UISystem.Instance.CreateLayer("Arena/RankBattle/RankBattle");
	}

	private void OnClickMelleBattle()
	{
        UISystem.Instance.CreateLayer("Arena/Tournament/TournamentMainInterface");
	}
	
	private void OnClickLegionsBattle()
	{
		UISystem.Instance.CreateLayer("Arena/LegionsBattle/LegionsBattle");
	}

	private void OnBackButton()
	{
		UISystem.Instance.Backward(gameObject);		
	}
}
