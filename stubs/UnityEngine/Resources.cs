// Stand-in for the Unity engine: Resources (files under Resources/ beside the running assembly).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml" };

		internal static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = FindFile(path);
			Object asset = null;
			if (file != null)
			{
				if (!cache.TryGetValue(file, out asset))
				{
					asset = Read(file);
					if (asset != null)
						cache[file] = asset;
				}
			}
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
				return go.GetComponent(systemTypeInstance);
			if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
				return asset;
			// When nothing is found, Unity returns null, but this stub gives a blank Texture2D or
			// silent AudioClip for those types, named after the last path segment.
			return asset == null ? Placeholder(path, systemTypeInstance) : null;
		}

		// Art that is not shipped here: a blank texture or a silent clip.
		static Object Placeholder(string path, Type type)
		{
			Object blank = null;
			if (type == typeof(Texture) || type == typeof(Texture2D))
				blank = new Texture2D(2, 2);
			else if (type == typeof(AudioClip))
				blank = new AudioClip();
			if (blank != null)
				blank.name = path.Substring(path.LastIndexOf('/') + 1);
			return blank;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> all = new List<Object>(Object.FindObjectsOfType(type));
			foreach (Object o in cache.Values)
				if (type.IsInstanceOfType(o) && !all.Contains(o))
					all.Add(o);
			return all.ToArray();
		}

		/// <summary>
		/// Does nothing here; Unity's version returns an AsyncOperation and frees assets nothing
		/// references.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}

		internal static void Remember(string file, Object asset)
		{
			cache[file] = asset;
		}

		internal static void ClearCache()
		{
			cache.Clear();
		}

		static Object Read(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			if (ext == ".prefab")
				return new PrefabReader(file, name).Read(File.ReadAllText(file));
			if (Array.IndexOf(textExtensions, ext) >= 0)
				return new TextAsset(name, File.ReadAllBytes(file));
			if (ext == ".png" || ext == ".jpg")
				return Placeholder(name, typeof(Texture2D));
			if (ext == ".wav" || ext == ".ogg" || ext == ".mp3")
				return Placeholder(name, typeof(AudioClip));
			return null;
		}

		static string FindFile(string path)
		{
			string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
			string dir = Root;
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
				dir = Match(Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0], parts[i], false);
			string name = parts[parts.Length - 1];
			if (dir == null || !Directory.Exists(dir))
				return null;
			return Match(Directory.GetFiles(dir), name, true);
		}

		static string Match(string[] entries, string name, bool stripExtension)
		{
			string loose = null;
			foreach (string f in entries)
			{
				string stem = stripExtension ? Path.GetFileNameWithoutExtension(f) : Path.GetFileName(f);
				if (stem == name)
					return f;
				if (loose == null && string.Equals(stem, name, StringComparison.OrdinalIgnoreCase))
					loose = f;
			}
			return loose;
		}
	}
}
