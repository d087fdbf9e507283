/// <summary>
/// The order UserRunes.SetRunesSortType puts the runes in: by the key, highest first; get time is the
/// order the server lists them in, the order they were got.
/// </summary>
public enum RuneSortType
{
	OrderByGetTime,
	OrderByStar,
	OrderByLevel,
}
