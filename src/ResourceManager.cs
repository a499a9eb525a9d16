using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Loads resources by URL through WWWProcess and keeps each loaded one until Unload. Handlers get
// COMPLETE with the object for the asked type (IMAGE a Texture, TEXT_ASSET and XML the text,
// ASSET_BUNDLE an AssetBundle, AUDIO an AudioClip, NONE and MOVIE the bytes), or ERROR with null.
public class ResourceManager : MonoBehaviour
{
	public class Resource
	{
		public string url;
		public RsResourceType type;
		public WWWProcess process;
		public object loadedObject;
		public bool isDone;
		public List<RsResourceEventHandler> handlers = new List<RsResourceEventHandler>();

		public float GetProgress()
		{
			if (isDone)
			{
				return 1f;
			}
			return (process != null) ? process.pProgress : 0f;
		}
	}

	private static Notify notify = null;
	private static ResourceManager instance = null;
	private static Dictionary<string, Resource> resources = new Dictionary<string, Resource>();
	private static List<Resource> loading = new List<Resource>();

	// The loads are polled by a hidden object that survives scene changes.
	private static ResourceManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("__ResourceManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<ResourceManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
	}

	// A URL already loaded answers at once; one still loading gets the handler added.
	public static Resource Load(string url, RsResourceEventHandler handler, RsResourceType type)
	{
		Resource res;
		if (resources.TryGetValue(url, out res))
		{
			if (res.isDone)
			{
				if (handler != null)
				{
					handler(url, (res.loadedObject != null) ? UtAsyncEvent.COMPLETE : UtAsyncEvent.ERROR, res.loadedObject);
				}
			}
			else if (handler != null)
			{
				res.handlers.Add(handler);
			}
			return res;
		}

		ResourceManager manager = Instance;
		res = new Resource();
		res.url = url;
		res.type = type;
		if (handler != null)
		{
			res.handlers.Add(handler);
		}
		res.process = new WWWProcess();
		resources[url] = res;
		loading.Add(res);
		res.process.Download(url, manager.OnDownloadEvent, false, false);
		return res;
	}

	// Loads the named bundle from the asset server, then the asset of the given type from it.
	public static void LoadAssetFromBundleAsync(string bundle, string asset, RsResourceEventHandler handler, System.Type type)
	{
		string url = DownloadManager.GetFullAssetBundleURL(bundle);
		Load(url, delegate(string inURL, UtAsyncEvent inEvent, object inObject)
		{
			AssetBundle ab = inObject as AssetBundle;
			if (inEvent == UtAsyncEvent.COMPLETE && ab != null)
			{
				Instance.StartCoroutine(LoadAsset(ab, inURL, asset, handler, type));
			}
			else if (inEvent == UtAsyncEvent.ERROR || inEvent == UtAsyncEvent.COMPLETE)
			{
				handler(inURL, UtAsyncEvent.ERROR, null);
			}
		}, RsResourceType.ASSET_BUNDLE);
	}

	private static IEnumerator LoadAsset(AssetBundle ab, string url, string asset, RsResourceEventHandler handler, System.Type type)
	{
		AssetBundleRequest request = ab.LoadAsync(asset, type);
		while (!request.isDone)
		{
			yield return null;
		}
		handler(url, UtAsyncEvent.COMPLETE, request.asset);
	}

	// Forgets the resource; a load still running reports to no one.
	public static void Unload(string url)
	{
		Resource res;
		if (!resources.TryGetValue(url, out res))
		{
			return;
		}
		resources.Remove(url);
		loading.Remove(res);
		AssetBundle ab = res.loadedObject as AssetBundle;
		if (ab != null)
		{
			ab.Unload(true);
		}
		res.loadedObject = null;
	}

	void Update()
	{
		// WWWProcess.Update reports through OnDownloadEvent and returns true once finished.
		foreach (Resource res in loading.ToArray())
		{
			if (res.process.Update())
			{
				loading.Remove(res);
			}
		}
	}

	private void OnDownloadEvent(UtAsyncEvent inEvent, WWWProcess process)
	{
		Resource res;
		if (!resources.TryGetValue(process.pURL, out res) || res.process != process)
		{
			return;
		}

		object obj = null;
		if (inEvent == UtAsyncEvent.COMPLETE)
		{
			switch (res.type)
			{
				case RsResourceType.IMAGE:
					obj = process.pTexture;
					break;
				case RsResourceType.TEXT_ASSET:
				case RsResourceType.XML:
					obj = process.pData;
					break;
				case RsResourceType.ASSET_BUNDLE:
					obj = process.pAssetBundle;
					break;
				case RsResourceType.AUDIO:
				case RsResourceType.NONSTREAMING_AUDIO:
					obj = process.pAudioClip;
					break;
				default:
					obj = process.pBytes;
					break;
			}
		}
		else
		{
			notify.Warning("Load failed " + res.url + " : " + process.pError);
			// A failed load is not kept, so the next Load tries again.
			resources.Remove(res.url);
		}

		res.loadedObject = obj;
		res.isDone = true;
		UtAsyncEvent ev = (obj != null) ? UtAsyncEvent.COMPLETE : UtAsyncEvent.ERROR;
		List<RsResourceEventHandler> handlers = new List<RsResourceEventHandler>(res.handlers);
		res.handlers.Clear();
		foreach (RsResourceEventHandler handler in handlers)
		{
			handler(res.url, ev, obj);
		}
	}
}
