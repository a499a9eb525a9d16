// Stand-in for the Unity engine: AssetBundle (a named placeholder holding the downloaded bytes; it contains no assets).
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal byte[] bytes;

		public Object mainAsset { get { return null; } }

		public Object Load(string name, Type type)
		{
			return null;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			bytes = null;
		}
	}

	public class AsyncOperation
	{
		public bool isDone { get { return true; } }

		public float progress { get { return 1f; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get { return null; } }
	}
}
