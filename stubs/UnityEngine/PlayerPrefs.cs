// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json in the data folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		// Each value is a type tag ("i", "f" or "s") and the value as invariant text.
		static Dictionary<string, string[]> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reset()
		{
			lock (gate)
				values = null;
		}

		static Dictionary<string, string[]> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string[]>();
					if (File.Exists(FilePath))
					{
						try
						{
							values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) ?? values;
						}
						catch (JsonException e)
						{
							Debug.LogWarning("PlayerPrefs: unreadable file " + FilePath + ": " + e.Message);
						}
					}
				}
				return values;
			}
		}

		static void Put(string key, string type, string value)
		{
			lock (gate)
			{
				Values[key] = new string[] { type, value };
				Save();
			}
		}

		static string Take(string key, string type)
		{
			lock (gate)
			{
				string[] v;
				if (Values.TryGetValue(key, out v) && v.Length == 2 && v[0] == type)
					return v[1];
				return null;
			}
		}

		public static void SetInt(string key, int value)
		{
			Put(key, "i", value.ToString(CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string v = Take(key, "i");
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value)
		{
			Put(key, "f", value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			string v = Take(key, "f");
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetString(string key, string value)
		{
			Put(key, "s", value ?? "");
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Take(key, "s") ?? defaultValue;
		}

		public static bool HasKey(string key)
		{
			lock (gate)
				return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (gate)
			{
				if (Values.Remove(key))
					Save();
			}
		}

		public static void DeleteAll()
		{
			lock (gate)
			{
				Values.Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (gate)
			{
				string tmp = FilePath + ".tmp";
				File.WriteAllText(tmp, JsonSerializer.Serialize(Values));
				File.Move(tmp, FilePath, true);
			}
		}
	}
}
