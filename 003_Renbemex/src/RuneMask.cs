/// <summary>
/// Filter of RuneDataBase.GetRunes: a rune passes when its property and star bits are both set.
/// </summary>
[System.Flags]
public enum RuneMask
{
	Property_1 = 1,
	Property_2 = 2,
	Property_3 = 4,
	Property_4 = 8,
	Star_1 = 16,
	Star_2 = 32,
	Star_3 = 64,
	Star_4 = 128,
	Star_5 = 256,
}
