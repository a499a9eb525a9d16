using System;
using System.Collections.Generic;
using UnityEngine;

// The build's key=value settings, read once from Resources "Settings" (Settings.txt).
// Blank lines and lines starting with '#' are skipped; SetBool changes the value for this run only.
public static class Settings
{
	private static Dictionary<string, string> values;

	private static Dictionary<string, string> Values
	{
		get
		{
			if (values == null)
			{
				values = new Dictionary<string, string>();
				TextAsset asset = Resources.Load("Settings") as TextAsset;
				if (asset == null)
				{
					Debug.LogWarning("Settings: no Settings resource, defaults are used");
				}
				else
				{
					foreach (string rawLine in asset.text.Split('\n'))
					{
						string line = rawLine.Trim();
						int eq = line.IndexOf('=');
						if (line.Length == 0 || line.StartsWith("#") || eq <= 0)
						{
							continue;
						}
						values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
					}
				}
			}
			return values;
		}
	}

	public static string GetString(string key, string defaultValue)
	{
		string value;
		if (Values.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	// "true"/"false" in any case; any other value gives the default.
	public static bool GetBool(string key, bool defaultValue)
	{
		bool value;
		if (bool.TryParse(GetString(key, null), out value))
		{
			return value;
		}
		return defaultValue;
	}

	public static void SetBool(string key, bool value)
	{
		Values[key] = value ? "true" : "false";
	}
}
