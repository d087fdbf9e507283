/// <summary>
/// The moments the screens report to the guide (GuideSystem.OnEvent).
/// </summary>
public enum GuideCondition
{
	EnterMainUI,
	EnterMapUI,
	MazeStageUnlock,
	EnterStageUI,
	EnterBattleUI,
	ClickButtonManualBattle,
	ClickButtonAutoBattle,
	AttackerCardEnterWait,
	AttackerCardPrepareFight,
	EnterMaze,
	EnterMazeEntrance,
	EnterStrengthRoom,
	EnterStrengthCard,
	EnterStrengthResult,
	EnterSelectInterface,
	EnterExchangePieceUI,
	EnterMuse,
	GetMuseResult,
	ClickButtonMuseHandle,
	EnterArena,
}
