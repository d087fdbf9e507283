/// <summary>
/// The tournament the screens show: its edition (type "1" coins, "2" diamonds), what the player
/// does in it, and the day whose games are listed ("3" the finals, whose games can be replayed).
/// </summary>
public class TournamentLogicData : Singleton<TournamentLogicData>
{
	public string type { get; set; }

	public Definition.CardFightStatus status { get; set; }

	public string day { get; set; }
}
