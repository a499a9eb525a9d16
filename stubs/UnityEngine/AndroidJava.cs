// Stand-in for the Unity engine: AndroidJavaObject/AndroidJavaClass, the device bridge (records calls; Java calls back only to fail a Facebook sign-in).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		// Every call the bridge received, as "com.x.Class.method(args)".
		public static readonly List<string> CallLog = new List<string>();

		const string Activity = "com.unity3d.player.UnityPlayer.currentActivity";
		const string FacebookBridge = "com.sellaria.facebook.FacebookBridgeForUnity.instance";

		readonly string javaName;

		public AndroidJavaObject(string className, params object[] args)
		{
			javaName = className;
			Record("<init>", args);
		}

		// A class or a returned object: made without a Java constructor call.
		internal AndroidJavaObject(string name, bool fromJava)
		{
			javaName = name;
		}

		public void Call(string methodName, params object[] args)
		{
			Record(methodName, args);
			// The activity runs a runnable handed to it on its UI thread.
			if (methodName == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable runnable)
				runnable();
			// No sign-in service here: the SDK cannot connect and sends the failure ("3::", LoginResult.Fail) to the object and handler named.
			if (javaName == FacebookBridge && methodName == "logIn")
				EngineLoop.UnitySendMessage((string)args[1], (string)args[2], "3::");
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Record(methodName, args);
			if (javaName == Activity && methodName == "getBundleVersion" && typeof(T) == typeof(string))
				return (T)(object)BundleVersion();
			// A current phone (Android 4.4).
			if (javaName == Activity && methodName == "getAPILevel" && typeof(T) == typeof(int))
				return (T)(object)19;
			return Result<T>(methodName + "()");
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Record(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Record(methodName, args);
			return Result<T>(methodName + "()");
		}

		public T Get<T>(string fieldName)
		{
			Record(fieldName, null);
			return Result<T>(fieldName);
		}

		public void Set<T>(string fieldName, T val)
		{
			Record(fieldName, new object[] { val });
		}

		public T GetStatic<T>(string fieldName)
		{
			Record(fieldName, null);
			return Result<T>(fieldName);
		}

		public void SetStatic<T>(string fieldName, T val)
		{
			Record(fieldName, new object[] { val });
		}

		public void Dispose()
		{
		}

		public override string ToString()
		{
			return javaName;
		}

		void Record(string member, object[] args)
		{
			string line = javaName + "." + member + (args == null ? "" : "(" + string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString())) + ")");
			lock (CallLog)
				CallLog.Add(line);
		}

		// An object result is a new bridge object; any other result is the type's default.
		T Result<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(javaName + "." + member, true);
			return default(T);
		}

		// The installed package's version: bundle-version in Resources/Settings.txt beside the program.
		static string BundleVersion()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Settings.txt");
			if (!File.Exists(file))
				return null;
			foreach (string line in File.ReadAllLines(file))
			{
				int eq = line.IndexOf('=');
				if (eq > 0 && line.Substring(0, eq).Trim() == "bundle-version")
					return line.Substring(eq + 1).Trim();
			}
			return null;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true)
		{
		}
	}
}
