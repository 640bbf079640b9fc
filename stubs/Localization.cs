// Stand-in for NGUI's Localization: texts by key from Resources/Localization (NGUI's CSV: `KEY,English[,...]`),
// in the current language (a text missing there: the first language's); a key without a text comes back as the key itself.
// The chosen language is kept in PlayerPrefs under "Language"; nothing saved: the first language.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	internal static string s_Language;
	static string[] s_Languages;
	static Dictionary<string, string[]> s_Texts;

	public static string language
	{
		get
		{
			if (s_Language == null)
			{
				Load();
				s_Language = PlayerPrefs.GetString("Language", s_Languages.Length > 1 ? s_Languages[1] : "English");
			}
			return s_Language;
		}
		set { s_Language = value; PlayerPrefs.SetString("Language", value); }
	}

	public static string Get(string key)
	{
		Load();
		int column = System.Array.IndexOf(s_Languages, language);
		string[] row;
		if (!s_Texts.TryGetValue(key, out row)) return key;
		if (column < 1 || column >= row.Length || row[column].Length == 0) column = 1;	// no text in this language: the first language's, as NGUI does
		return column < row.Length && row[column].Length > 0 ? row[column] : key;
	}

	public static bool Exists(string key)
	{
		Load();
		return s_Texts.ContainsKey(key);
	}

	static void Load()
	{
		if (s_Texts != null) return;
		s_Texts = new Dictionary<string, string[]>();
		s_Languages = new string[0];
		TextAsset asset = Resources.Load("Localization") as TextAsset;
		if (asset == null) return;
		List<string[]> rows = ReadCSV(asset.text);
		if (rows.Count == 0) return;
		s_Languages = rows[0];
		for (int i = 1; i < rows.Count; i++)
		{
			string[] row = rows[i];
			if (row[0].Length == 0) continue;
			for (int j = 1; j < row.Length; j++) row[j] = row[j].Replace("\\n", "\n");
			s_Texts[row[0]] = row;
		}
	}

	// Rows of fields; a quoted field may hold commas, line breaks and "" for a quote.
	static List<string[]> ReadCSV(string text)
	{
		List<string[]> rows = new List<string[]>();
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',')
			{
				fields.Add(field.ToString());
				field.Clear();
			}
			else if (c == '\n')
			{
				fields.Add(field.ToString());
				field.Clear();
				rows.Add(fields.ToArray());
				fields.Clear();
			}
			else if (c != '\r') field.Append(c);
		}
		if (field.Length > 0 || fields.Count > 0)
		{
			fields.Add(field.ToString());
			rows.Add(fields.ToArray());
		}
		return rows;
	}
}
