// Replacement for MiniJSON: Json.Serialize and Json.Deserialize over Dictionary<string, object>,
// List<object>, string, long, double, bool and null, handing the parsing and writing on to
// System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Parses JSON text; null when the text is null or not JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return ToObject(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		/// <summary>Writes dictionaries, lists, strings, numbers, booleans and null as JSON text.</summary>
		public static string Serialize(object obj)
		{
			MemoryStream ms = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(w, obj);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null) { w.WriteNullValue(); return; }
			if (value is string) { w.WriteStringValue((string)value); return; }
			if (value is bool) { w.WriteBooleanValue((bool)value); return; }
			if (value is char) { w.WriteStringValue(value.ToString()); return; }
			if (value is IDictionary)
			{
				w.WriteStartObject();
				IDictionary d = (IDictionary)value;
				foreach (object key in d.Keys)
				{
					w.WritePropertyName(key.ToString());
					Write(w, d[key]);
				}
				w.WriteEndObject();
				return;
			}
			if (value is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value) Write(w, item);
				w.WriteEndArray();
				return;
			}
			if (value is float || value is double || value is decimal)
			{
				// A float is widened to double first, so 0.1f is written with its double digits,
				// unlike MiniJSON's round-trip float text.
				w.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
				return;
			}
			if (value is IConvertible && value.GetType().IsPrimitive)
			{
				w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				return;
			}
			w.WriteStringValue(value.ToString());
		}
	}
}
