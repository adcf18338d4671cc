/*
 * The game's text by localisation tag, read on first use from the table Resources/Language: one
 * "TAG<tab>text" a line. An unknown tag comes back as itself.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Language
{
	static Dictionary<string, string> _texts;

	public static string Get(string key)
	{
		if (_texts == null)
			_texts = ReadTable("Language");
		string text;
		return _texts.TryGetValue(key, out text) ? text : key;
	}

	// Lines without a tab (such as the heading) are skipped.
	internal static Dictionary<string, string> ReadTable(string path)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (asset != null)
			foreach (string line in asset.text.Split('\n'))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0)
					table[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r');
			}
		return table;
	}
}
