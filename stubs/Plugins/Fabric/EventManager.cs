// Replacement of Fabric (audio middleware): EventManager, which receives the game's sound events, logs them and plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public class EventManager : MonoBehaviour
	{
		static EventManager instance;

		// Every event posted, in order: "name action [parameter]".
		public static readonly List<string> Log = new List<string>();

		// Events playing, by name, with the objects they play on (null: posted without one).
		readonly Dictionary<string, HashSet<GameObject>> active = new Dictionary<string, HashSet<GameObject>>();

		public static EventManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("EventManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<EventManager>();
				}
				return instance;
			}
		}

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
		}

		public bool PostEvent(string eventName)
		{
			return PostEvent(eventName, EventAction.PlaySound, null, null);
		}

		public bool PostEvent(string eventName, EventAction eventAction)
		{
			return PostEvent(eventName, eventAction, null, null);
		}

		public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			return PostEvent(eventName, eventAction, null, parentGameObject);
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject = null)
		{
			Log.Add(eventName + " " + eventAction + (parameter != null ? " " + parameter : ""));
			HashSet<GameObject> on;
			if (!active.TryGetValue(eventName, out on))
			{
				on = new HashSet<GameObject>();
				active[eventName] = on;
			}
			// SetVolume only reaches the log here and its parameter changes nothing; Fabric would
			// change the volume of the event's sound.
			if (eventAction == EventAction.PlaySound)
			{
				on.Add(parentGameObject);
			}
			else if (eventAction == EventAction.StopSound)
			{
				if (parentGameObject == null)
				{
					on.Clear();
				}
				else
				{
					on.Remove(parentGameObject);
				}
			}
			return true;
		}

		public bool IsEventActive(string eventName, GameObject parentGameObject)
		{
			HashSet<GameObject> on;
			return active.TryGetValue(eventName, out on) && (on.Contains(parentGameObject) || on.Contains(null));
		}
	}
}
