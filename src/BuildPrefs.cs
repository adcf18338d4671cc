/*
 * Settings fixed when the game is built, read on first use from Resources/BuildPrefs: one
 * "key<tab>value" a line. A key not set gives the default.
 */
using System.Collections.Generic;

public static class BuildPrefs
{
	static Dictionary<string, string> _values;

	public static string GetString(string key, string defaultValue)
	{
		if (_values == null)
			_values = Language.ReadTable("BuildPrefs");
		string value;
		return _values.TryGetValue(key, out value) ? value : defaultValue;
	}
}
