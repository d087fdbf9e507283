/// <summary>What a world boss rank award gives, as the chat server's award list names it (AwardType).</summary>
public enum RankAwardType
{
	COINS = 1,
	MONEY = 2,
	NOTE = 3,
	CUSTOM_CARD = 4,
	CUSTOM_RUNE = 5,
}
