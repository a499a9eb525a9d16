// Replacement of iTween (tweening library): iTween, a component that tweens its object's transform on the frame loop.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only three of iTween's ease types exist here. Code that names any of iTween's other ease
	/// types will not compile against this stub.
	/// </summary>
	public enum EaseType
	{
		linear,
		easeOutCubic,
		easeOutExpo
	}

	public static class Defaults
	{
		public static float time = 1f;
		public static float delay = 0f;
		public static EaseType easeType = EaseType.easeOutExpo;
		public static bool isLocal = false;
	}

	enum Kind
	{
		Move,
		Rotate,
		Scale
	}

	Kind kind;
	Hashtable args;
	float time;
	float delay;
	EaseType easeType;
	bool isLocal;
	bool running;
	float elapsed;
	Vector3 from;
	Vector3 to;
	Vector3[] path;
	bool orientToPath;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		// This stub silently drops an odd trailing key. iTween's Hash logs an error and returns
		// null instead.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args);
	}

	public static void RotateTo(GameObject target, Vector3 rotation, float time)
	{
		Launch(target, Kind.Rotate, Hash("rotation", rotation, "time", time));
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		Launch(target, Kind.Scale, Hash("scale", scale, "time", time));
	}

	// A new tween replaces a running one of the same kind on the same object.
	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		foreach (iTween old in target.GetComponents<iTween>())
		{
			if (old.kind == kind)
			{
				old.enabled = false;
				Destroy(old);
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : Defaults.time;
		tween.delay = args.ContainsKey("delay") ? System.Convert.ToSingle(args["delay"]) : Defaults.delay;
		// Only an EaseType value is accepted here, so an ease type given as a string throws an
		// InvalidCastException. iTween parses the name instead.
		tween.easeType = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : Defaults.easeType;
		tween.isLocal = args.ContainsKey("islocal") ? (bool)args["islocal"] : Defaults.isLocal;
		tween.orientToPath = args.ContainsKey("orienttopath") && (bool)args["orienttopath"];
	}

	void Update()
	{
		if (args == null)
		{
			return;
		}
		if (!running)
		{
			delay -= Time.deltaTime;
			if (delay > 0f)
			{
				return;
			}
			Begin();
			running = true;
		}
		else
		{
			elapsed += Time.deltaTime;
		}
		float t = time > 0f ? System.Math.Min(elapsed / time, 1f) : 1f;
		Apply(Ease(easeType, t));
		if (t >= 1f)
		{
			Hashtable done = args;
			args = null;
			Destroy(this);
			Callback(done, "oncomplete");
		}
	}

	void Begin()
	{
		Callback(args, "onstart");
		switch (kind)
		{
			case Kind.Move:
				from = isLocal ? transform.localPosition : transform.position;
				if (args.ContainsKey("path"))
				{
					path = PathPoints(args["path"], from, !args.ContainsKey("movetopath") || (bool)args["movetopath"]);
				}
				else
				{
					to = args.ContainsKey("position") ? PointOf(args["position"]) : from;
				}
				break;
			case Kind.Rotate:
				from = isLocal ? transform.localEulerAngles : transform.eulerAngles;
				to = (Vector3)args["rotation"];
				// Turns each angle the short way round.
				to = new Vector3(from.x + DeltaAngle(from.x, to.x), from.y + DeltaAngle(from.y, to.y), from.z + DeltaAngle(from.z, to.z));
				break;
			case Kind.Scale:
				from = transform.localScale;
				to = (Vector3)args["scale"];
				break;
		}
	}

	void Apply(float e)
	{
		switch (kind)
		{
			case Kind.Move:
				Vector3 p = path != null ? PathPoint(path, e) : from + (to - from) * e;
				if (orientToPath && p != Position)
				{
					transform.LookAt(isLocal && transform.parent != null ? transform.parent.TransformPoint(p) : p);
				}
				Position = p;
				break;
			case Kind.Rotate:
				Vector3 r = from + (to - from) * e;
				if (isLocal)
				{
					transform.localEulerAngles = r;
				}
				else
				{
					transform.eulerAngles = r;
				}
				break;
			case Kind.Scale:
				transform.localScale = from + (to - from) * e;
				break;
		}
	}

	Vector3 Position
	{
		get { return isLocal ? transform.localPosition : transform.position; }
		set
		{
			if (isLocal)
			{
				transform.localPosition = value;
			}
			else
			{
				transform.position = value;
			}
		}
	}

	// Sends the named callback to its target (by default the tweened object), with its parameter if one is given.
	void Callback(Hashtable a, string key)
	{
		if (!a.ContainsKey(key))
		{
			return;
		}
		GameObject target = a.ContainsKey(key + "target") ? (GameObject)a[key + "target"] : gameObject;
		string method = (string)a[key];
		if (a.ContainsKey(key + "params"))
		{
			target.SendMessage(method, a[key + "params"], SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
	}

	static Vector3 PointOf(object value)
	{
		Transform t = value as Transform;
		return t != null ? t.position : (Vector3)value;
	}

	// The path's nodes, led by the object's own position when it is to move onto the path first.
	static Vector3[] PathPoints(object value, Vector3 start, bool moveToPath)
	{
		IList nodes = (IList)value;
		int lead = moveToPath ? 1 : 0;
		Vector3[] points = new Vector3[nodes.Count + lead];
		if (moveToPath)
		{
			points[0] = start;
		}
		for (int i = 0; i < nodes.Count; i++)
		{
			points[i + lead] = PointOf(nodes[i]);
		}
		return points;
	}

	// A Catmull-Rom spline through the points, each span taking an equal share of the time.
	static Vector3 PathPoint(Vector3[] pts, float t)
	{
		if (pts.Length == 1)
		{
			return pts[0];
		}
		int spans = pts.Length - 1;
		int i = Mathf.Min(Mathf.FloorToInt(t * spans), spans - 1);
		float u = t * spans - i;
		Vector3 p0 = pts[Mathf.Max(i - 1, 0)];
		Vector3 p1 = pts[i];
		Vector3 p2 = pts[i + 1];
		Vector3 p3 = pts[Mathf.Min(i + 2, spans)];
		if (i == 0) p0 = p1 + (p1 - p2);
		if (i + 1 == spans) p3 = p2 + (p2 - p1);
		return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (-p0 + p2) * u + 2f * p1);
	}

	static float DeltaAngle(float from, float to)
	{
		float d = (to - from) % 360f;
		if (d > 180f) d -= 360f;
		if (d < -180f) d += 360f;
		return d;
	}

	static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeOutCubic:
				t -= 1f;
				return t * t * t + 1f;
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - (float)System.Math.Pow(2.0, -10.0 * t);
			default:
				return t;
		}
	}
}
