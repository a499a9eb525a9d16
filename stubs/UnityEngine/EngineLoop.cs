// Stand-in for the Unity engine: the player loop and scene (entry for the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<MonoBehaviour, string>> invokes = new List<KeyValuePair<MonoBehaviour, string>>();
		static readonly List<float> invokeTimes = new List<float>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		static readonly List<string[]> javaMessages = new List<string[]>();
		internal static int frame;

		// Exceptions thrown by scripts during lifecycle calls, messages, coroutines and invokes (also logged).
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static IEnumerable<GameObject> Roots
		{
			get { return roots.ToArray(); }
		}

		public static void Reset()
		{
			foreach (GameObject root in roots.ToArray())
				DestroyNow(root);
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			invokeTimes.Clear();
			pendingDestroys.Clear();
			javaMessages.Clear();
			Resources.ClearCache();
			Input.ResetAll();
			Time.ResetClock();
			frame = 0;
			Exceptions.Clear();
		}

		public static GameObject LoadIntoScene(string resourcesPath)
		{
			GameObject template = Resources.Load(resourcesPath) as GameObject;
			if (template == null)
				throw new System.IO.FileNotFoundException("No prefab in Resources at " + resourcesPath);
			return (GameObject)Cloner.Clone(template, true);
		}

		// The scene's own objects, written in the view format in a file outside Resources (the start's main scene).
		public static GameObject LoadFileIntoScene(string file)
		{
			GameObject template = new PrefabReader(file, System.IO.Path.GetFileNameWithoutExtension(file)).Read(System.IO.File.ReadAllText(file));
			return (GameObject)Cloner.Clone(template, true);
		}

		// What Application.LoadLevel does to the scene: every root not kept by DontDestroyOnLoad goes.
		public static void UnloadLevel()
		{
			foreach (GameObject root in roots.ToArray())
				if (!root.dontDestroyOnLoad)
					DestroyNow(root);
			Time.timeSinceLevelLoad = 0f;
		}

		// Delivers a message (0 or 1 argument) to every active script in the scene, e.g. OnApplicationPause.
		public static void SendToAll(string methodName, object value)
		{
			foreach (GameObject root in roots.ToArray())
				SendToTree(root, methodName, value);
		}

		static void SendToTree(GameObject go, string methodName, object value)
		{
			Deliver(go, methodName, value);
			foreach (Transform child in go.transform.children.ToArray())
				SendToTree(child.gameObject, methodName, value);
		}

		// Java's UnityPlayer.UnitySendMessage: calls METHOD with one string on the object named, at the next frame.
		public static void UnitySendMessage(string objectName, string methodName, string message)
		{
			lock (javaMessages)
				javaMessages.Add(new[] { objectName, methodName, message });
		}

		static void RunJavaMessages()
		{
			string[][] pending;
			lock (javaMessages)
			{
				pending = javaMessages.ToArray();
				javaMessages.Clear();
			}
			foreach (string[] m in pending)
			{
				GameObject go = GameObject.Find(m[0]);
				if (go == null)
					Debug.LogError("UnitySendMessage: object " + m[0] + " not found");
				else
					go.SendMessage(m[1], m[2]);
			}
		}

		public static void RunSeconds(float seconds, float deltaTime)
		{
			int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
			for (int i = 0; i < frames; i++)
				RunFrame(deltaTime);
		}

		public static void RunFrame(float deltaTime)
		{
			frame++;
			Time.Advance(deltaTime);
			RunStarts();
			RunJavaMessages();
			// In this stub, each frame runs only Update, coroutines, invokes and LateUpdate, with
			// Start before them and destroys after. Unlike Unity, FixedUpdate, physics callbacks,
			// OnGUI and rendering never happen.
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.enableCalled && !mb.destroyed)
					Call(mb, "Update");
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && !(co.waitingOn is WaitForEndOfFrame) && Ready(co))
					Step(co);
			RunInvokes();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.enableCalled && !mb.destroyed)
					Call(mb, "LateUpdate");
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.waitingOn is WaitForEndOfFrame)
					Step(co);
			coroutines.RemoveAll(c => c.done);
			RunDestroys();
			behaviours.RemoveAll(b => b.destroyed);
			Input.EndFrame();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.started || !mb.enableCalled || mb.destroyed)
						continue;
					mb.started = true;
					any = true;
					Call(mb, "Start");
				}
				if (!any)
					return;
			}
		}

		static void RunInvokes()
		{
			for (int i = 0; i < invokes.Count; i++)
			{
				if (invokeTimes[i] > Time.time)
					continue;
				MonoBehaviour mb = invokes[i].Key;
				string name = invokes[i].Value;
				invokes.RemoveAt(i);
				invokeTimes.RemoveAt(i);
				i--;
				if (!mb.destroyed)
					Invoke(mb, name, null, false);
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string methodName, float delay)
		{
			invokes.Add(new KeyValuePair<MonoBehaviour, string>(mb, methodName));
			invokeTimes.Add(Time.time + delay);
		}

		static void RunDestroys()
		{
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				if (pendingDestroys[i].Value > Time.time)
					continue;
				Object obj = pendingDestroys[i].Key;
				pendingDestroys.RemoveAt(i);
				i--;
				DestroyNow(obj);
			}
		}

		internal static void ScheduleDestroy(Object obj, float when)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
		}

		internal static void AddRoot(GameObject go)
		{
			if (!roots.Contains(go))
				roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			roots.Remove(go);
		}

		// Lifecycle ------------------------------------------------------------------------------

		internal static void RefreshActivation(GameObject go)
		{
			bool now = go.InScene && go.activeInHierarchy;
			if (now != go.activeState)
			{
				go.activeState = now;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb)
						Refresh(mb);
			}
			foreach (Transform child in go.transform.children.ToArray())
				RefreshActivation(child.gameObject);
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			if (mb.destroyed)
				return;
			GameObject go = mb.gameObject;
			if (!go.activeState)
			{
				if (mb.enableCalled)
				{
					mb.enableCalled = false;
					Call(mb, "OnDisable");
				}
				StopCoroutines(mb);
				return;
			}
			if (!mb.awoken)
			{
				mb.awoken = true;
				behaviours.Add(mb);
				Call(mb, "Awake");
			}
			bool want = mb.enabled && go.activeState && !mb.destroyed;
			if (want && !mb.enableCalled)
			{
				mb.enableCalled = true;
				Call(mb, "OnEnable");
			}
			else if (!want && mb.enableCalled)
			{
				mb.enableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour mb && mb.enableCalled)
						{
							mb.enableCalled = false;
							Call(mb, "OnDisable");
						}
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
						{
							StopCoroutines(mb);
							Call(mb, "OnDestroy");
						}
				go.transform.DetachForDestroy();
				roots.Remove(go);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components)
						c.destroyed = true;
					g.activeState = false;
					g.destroyed = true;
				}
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					if (mb.enableCalled)
					{
						mb.enableCalled = false;
						Call(mb, "OnDisable");
					}
					StopCoroutines(mb);
					if (mb.awoken)
						Call(mb, "OnDestroy");
				}
				comp.gameObject.components.Remove(comp);
				comp.destroyed = true;
			}
			else
				obj.destroyed = true;
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children)
				CollectTree(child.gameObject, tree);
		}

		// Coroutines -----------------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			Coroutine co = new Coroutine(mb, routine);
			if (!mb.gameObject.activeState)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
				more = false;
			}
			if (!more || co.done)
			{
				co.done = true;
				return;
			}
			object y = co.routine.Current;
			co.yieldFrame = frame;
			co.waitingOn = y;
			if (y is WaitForSeconds w)
				co.resumeTime = Time.time + w.seconds;
			else if (y is IEnumerator nested)
				co.waitingOn = StartCoroutine(co.owner, nested);
		}

		static bool Ready(Coroutine co)
		{
			object y = co.waitingOn;
			if (co.yieldFrame == frame)
				return false;
			if (y is WaitForSeconds)
				return Time.time >= co.resumeTime;
			if (y is Coroutine inner)
				return inner.done;
			if (y != null)
			{
				PropertyInfo isDone = y.GetType().GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
				if (isDone != null && isDone.PropertyType == typeof(bool))
					return (bool)isDone.GetValue(y, null);
			}
			return true;
		}

		static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)mb)
					co.done = true;
		}

		internal static IEnumerator CallForRoutine(MonoBehaviour mb, string methodName, object value)
		{
			MethodInfo m = Pick(mb.GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
				return null;
			return (IEnumerator)m.Invoke(mb, Args(m, value));
		}

		// Messages -------------------------------------------------------------------------------

		internal static bool Deliver(GameObject go, string methodName, object value)
		{
			if (go.destroyed || !go.activeState)
				return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
					received |= Invoke(mb, methodName, value, true);
			return received;
		}

		static void Call(MonoBehaviour mb, string methodName)
		{
			Invoke(mb, methodName, null, false);
		}

		static bool Invoke(MonoBehaviour mb, string methodName, object value, bool message)
		{
			MethodInfo m = Pick(mb.GetType(), methodName, value);
			if (m == null)
				return false;
			try
			{
				object result = m.Invoke(mb, Args(m, value));
				if (result is IEnumerator routine && mb.gameObject.activeState)
					StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Report(e);
			}
			return true;
		}

		static object[] Args(MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0)
				return null;
			Type pt = ps[0].ParameterType;
			if (value == null && pt.IsValueType)
				value = Activator.CreateInstance(pt);
			else if (value != null && !pt.IsInstanceOfType(value) && value is IConvertible && (pt.IsPrimitive || pt.IsEnum))
				value = pt.IsEnum ? Enum.ToObject(pt, value) : Convert.ChangeType(value, pt);
			return new object[] { value };
		}

		static MethodInfo Pick(Type type, string methodName, object value)
		{
			string key = type.AssemblyQualifiedName + ":" + methodName;
			MethodInfo[] found;
			if (!methodCache.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == methodName && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
							list.Add(m);
					if (list.Count > 0)
						break;
				}
				found = list.ToArray();
				methodCache[key] = found;
			}
			if (found.Length == 0)
				return null;
			MethodInfo none = null, any = null;
			foreach (MethodInfo m in found)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
					none = m;
				else if (value != null && ps[0].ParameterType.IsInstanceOfType(value))
					return m;
				else
					any = m;
			}
			return none ?? any;
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogError(e.ToString());
		}
	}
}
