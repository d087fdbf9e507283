using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The texts of the game in the current language (Language/strings_&lt;lang&gt;) and its list of
/// banned words (Language/sensitive_&lt;lang&gt;), both JSON text assets.
/// </summary>
public class LanguageSystem : Singleton<LanguageSystem>
{
	public class StringTable
	{
		private Dictionary<string, string> m_dictStrings = new Dictionary<string, string>();

		public StringTable(JsonData table)
		{
			foreach (string key in table.Keys)
			{
				m_dictStrings[key] = table[key].ToString();
			}
		}

		/// <summary>Null when the id is not in the table.</summary>
		public string GetUIString(string id)
		{
			string text;
			if (id != null && m_dictStrings.TryGetValue(id, out text))
			{
				return text;
			}
			return null;
		}
	}

	public class SensitiveWords
	{
		private List<string> m_listWords = new List<string>();

		public SensitiveWords(JsonData words)
		{
			for (int i = 0; i < words.Count; i++)
			{
				m_listWords.Add(words[i].ToString());
			}
		}

		/// <summary>The first banned word the text holds, or an empty string.</summary>
		public string GetSensitiveString(string text)
		{
			foreach (string word in m_listWords)
			{
				if (text.IndexOf(word, System.StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return word;
				}
			}
			return string.Empty;
		}

		/// <summary>The text with every banned word starred out.</summary>
		public string Filter(string text)
		{
			foreach (string word in m_listWords)
			{
				int index;
				while ((index = text.IndexOf(word, System.StringComparison.OrdinalIgnoreCase)) >= 0)
				{
					text = text.Substring(0, index) + new string('*', word.Length) + text.Substring(index + word.Length);
				}
			}
			return text;
		}
	}

	private string m_strLoaded = null;

	private StringTable m_pobjTable = null;

	private SensitiveWords m_pobjSensitive = null;

	/// <summary>"en", "ru" or "chs", as the game client is set.</summary>
	public string CurrentLanguage
	{
		get { return GameClient.Instance.m_strLanguage; }
	}

	public StringTable IDTable
	{
		get
		{
			Load();
			return m_pobjTable;
		}
	}

	public SensitiveWords Sensitive
	{
		get
		{
			Load();
			return m_pobjSensitive;
		}
	}

	private void Load()
	{
		if (m_strLoaded == CurrentLanguage)
		{
			return;
		}
		m_strLoaded = CurrentLanguage;
		// A language whose table is not shipped reads the English one.
		TextAsset strings = (Resources.Load("Language/strings_" + m_strLoaded, typeof(TextAsset)) ?? Resources.Load("Language/strings_en", typeof(TextAsset))) as TextAsset;
		TextAsset words = (Resources.Load("Language/sensitive_" + m_strLoaded, typeof(TextAsset)) ?? Resources.Load("Language/sensitive_en", typeof(TextAsset))) as TextAsset;
		m_pobjTable = new StringTable(strings == null ? new JsonData() : JsonMapper.ToObject(strings.text));
		m_pobjSensitive = new SensitiveWords(words == null ? JsonMapper.ToObject("[]") : JsonMapper.ToObject(words.text));
	}
}
