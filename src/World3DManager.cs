using UnityEngine;
using System.Collections.Generic;

// Owns the 3D scene parts (title, game, results, letter).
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

	// Shows a scene part, loading it first if needed, and returns its root.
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

	// Hides a scene part.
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

	// The root of a scene part that is loaded and shown, else null.
	public GameObject getScene(SceneType type)
	{
		GameObject scene = null;
		if (scenes.TryGetValue(type, out scene) && scene != null && scene.activeSelf)
		{
			return scene;
		}
		return null;
	}

	// Destroys every hidden scene part, so each is loaded fresh when next enabled.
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
