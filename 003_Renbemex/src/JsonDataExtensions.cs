using LitJson;

/// <summary>
/// The code asks a reply for a key with Contains, which LitJson calls ContainsKey.
/// </summary>
public static class JsonDataExtensions
{
	public static bool Contains(this JsonData data, string key) { return data.ContainsKey(key); }
}
