using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Owns the 3D scene parts (title, game, results, letter). Each part is loaded from its view at
/// Resources "World3D/<SceneType name>" under this object the first time it is enabled, and its
/// World3DMembers then get onPrefabsLoaded once. A disabled part stays in memory, hidden, when the
/// caller and the device allow it; otherwise it is destroyed and loaded again on its next enable.
/// </summary>
public class World3DManager : MonoBehaviour
{
	public enum SceneType
	{
		Title,
		Game,
		LevelResults_Win,
		LevelResults_Win_Lite,
		LevelResults_Win_Boss,
		LevelResults_Fail,
		Letter
	}

	public const string VIEW_PATH = "World3D/";

	public static World3DManager Instance;

	private static Notify notify = null;

	private Dictionary<SceneType, GameObject> scenes = new Dictionary<SceneType, GameObject>();

	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		Instance = this;
	}

	/// <summary>
	/// Shows a scene part, loading it first if needed, and returns its root. With disableOthers
	/// every other part is hidden first.
	/// </summary>
	public GameObject enableScene(SceneType type, bool disableOthers = false)
	{
		if (disableOthers)
		{
			foreach (SceneType other in new List<SceneType>(scenes.Keys))
			{
				if (other != type)
				{
					disableScene(other);
				}
			}
		}

		GameObject scene = null;
		scenes.TryGetValue(type, out scene);
		if (scene != null)
		{
			scene.SetActive(true);
			return scene;
		}

		GameObject view = Resources.Load(VIEW_PATH + type.ToString()) as GameObject;
		if (view == null)
		{
			notify.Error("No view for scene " + type + " at Resources/" + VIEW_PATH + type);
			return null;
		}
		scene = (GameObject)Instantiate(view);
		scene.name = type.ToString();
		scene.transform.parent = transform;
		scene.SetActive(true);
		scenes[type] = scene;

		// Every member is in place before the first one is told, so they can find each other.
		World3DMember[] members = scene.GetComponentsInChildren<World3DMember>(true);
		for (int i = 0; i < members.Length; i++)
		{
			members[i].onPrefabsLoaded();
		}
		return scene;
	}

	/// <summary>
	/// Hides a scene part. It stays loaded only when keepInMemory is set and the device keeps
	/// scenes in memory; otherwise it is destroyed.
	/// </summary>
	public void disableScene(SceneType type, bool keepInMemory = true)
	{
		GameObject scene = null;
		if (!scenes.TryGetValue(type, out scene))
		{
			return;
		}
		if (scene == null)
		{
			scenes.Remove(type);
			return;
		}
		scene.SetActive(false);
		if (!keepInMemory || !SystemManager.AllowScenesAlwaysInMemory())
		{
			scenes.Remove(type);
			Destroy(scene);
		}
	}

	/// <summary>
	/// The root of a scene part that is loaded and shown, else null.
	/// </summary>
	public GameObject getScene(SceneType type)
	{
		GameObject scene = null;
		if (scenes.TryGetValue(type, out scene) && scene != null && scene.activeSelf)
		{
			return scene;
		}
		return null;
	}

	/// <summary>
	/// Destroys every hidden scene part, so each is loaded fresh when next enabled.
	/// </summary>
	public void clearAllDisabledScenes()
	{
		foreach (SceneType type in new List<SceneType>(scenes.Keys))
		{
			GameObject scene = scenes[type];
			if (scene == null || !scene.activeSelf)
			{
				scenes.Remove(type);
				if (scene != null)
				{
					Destroy(scene);
				}
			}
		}
	}
}
