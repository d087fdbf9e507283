namespace Renbemex.Enum
{
	/// <summary>The client's language; its name goes to the platform server as locale.</summary>
	public enum Language
	{
		Simple_Chinese,
		English,
		Russian
	}
}
