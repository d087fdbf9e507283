/// <summary>
/// The order UserCards.SetCardsSortType puts the cards in: by the key, highest first; get time is the
/// order the server lists them in, the order they were got.
/// </summary>
public enum CardSortType
{
	OrderByGetTime,
	OrderByAttack,
	OrderByHp,
	OrderByCost,
	OrderByLevel,
}
