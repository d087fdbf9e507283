/// <summary>
/// Filter of CardDataBase.GetCards. The race flags pick cards by their race when the mask names
/// any race; the other flags name no field of a card, so they leave every card in.
/// </summary>
[System.Flags]
public enum CardMask
{
	Kingdom = 1,
	Forest = 2,
	Savage = 4,
	Hell = 8,
	Head = 16,
	Noble = 32,
	Magic = 64,
	Common = 128,
	Purple = 256,
	Red = 512,
	Orange = 1024,
}
