namespace Renbemex.Enum
{
	/// <summary>The screen orientation of the native input and web view panels.</summary>
	public enum OrientationType
	{
	}
}
