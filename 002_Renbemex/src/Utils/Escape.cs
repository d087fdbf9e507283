using System.Net;

namespace Renbemex.Utils
{
	/// <summary>Percent-encodes a value for a query or form: upper-case hex, a space as '+'.</summary>
	public class Escape
	{
		public string escape(string value)
		{
			return WebUtility.UrlEncode(value);
		}
	}
}
