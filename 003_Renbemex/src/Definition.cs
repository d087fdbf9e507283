/// <summary>
/// Kinds the screens share.
/// </summary>
public class Definition
{
	/// <summary>What the player does in the tournament: looks at the entry cards, has just signed up, follows its games.</summary>
	public enum CardFightStatus
	{
		ViewCards,
		Apply,
		Play,
	}
}
