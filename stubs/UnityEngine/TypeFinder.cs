// Stand-in for the Unity engine: finding script classes by name (AddComponent(string), prefab files).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class TypeFinder
	{
		static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
		static bool loaded;

		internal static Type FindComponentType(string name)
		{
			Type found;
			if (cache.TryGetValue(name, out found))
				return found;
			if (!loaded)
			{
				loaded = true;
				foreach (string asm in new string[] { "Game", "Plugins" })
				{
					try
					{
						Assembly.Load(asm);
					}
					catch (Exception)
					{
					}
				}
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t == null || !typeof(Component).IsAssignableFrom(t))
						continue;
					if (t.FullName == name || t.FullName.Replace('+', '.') == name || (t.Name == name && found == null))
						found = t;
				}
			}
			if (found != null)
				cache[name] = found;
			return found;
		}
	}
}
