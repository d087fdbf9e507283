/// <summary>
/// The details pop-up's buttons as its callers tell them apart.
/// </summary>
public static class TiptopInfo
{
	public enum TiptopButtonType
	{
		/// <summary>The skip ("don't show again") button: TiptopCardDetails.OnGUIClickSkip reports 3.</summary>
		NoTiptop = 3,
	}
}
