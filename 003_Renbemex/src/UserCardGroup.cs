using LitJson;

/// <summary>
/// One deck of the player: the cards and runes in it, as card.php?do=GetCardGroup lists them.
/// </summary>
public class UserCardGroup
{
	public string GroupId;
	public UserCards Cards;
	public UserRunes Runes;

	/// <summary>The most stars of a card in the deck.</summary>
	public int MaxStar
	{
		get { return Cards.MaxStar; }
	}

	public UserCardGroup(JsonData data)
	{
		GroupId = data["GroupId"].ToString();
		Cards = new UserCards(data["UserCardInfo"]);
		Runes = new UserRunes(data["UserRuneInfo"]);
	}

}
