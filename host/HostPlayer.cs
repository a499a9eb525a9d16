// The engine player's part: boots the main scene and turns typed lines into frames and device input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public class HostPlayer
{
	public const float DeltaTime = 1f / 30f;
	readonly string dataDir;
	readonly TextWriter output;

	public HostPlayer(string dataDir, TextWriter output)
	{
		this.dataDir = dataDir;
		this.output = output;
	}

	public const int ServerPort = 18080;
	ServerStandIn server;
	bool ownsServer;

	// Starts the server stand-in (unless one is given) and the main scene, as the installed app starts.
	public void Boot(ServerStandIn runningServer = null)
	{
		ownsServer = runningServer == null;
		server = runningServer ?? ServerStandIn.Start(ServerPort);
		InstallPackage();
		EngineLoop.Reset();
		Application.SetDataPath(dataDir);
		MainScene.Create();
		EngineLoop.RunFrame(DeltaTime);
	}

	// What the app's install puts in its data folder: the MIGS folder with the factory profile.
	void InstallPackage()
	{
		string migs = Path.Combine(dataDir, "MIGS");
		Directory.CreateDirectory(migs);
		string factory = Path.Combine(migs, "factory_profile.json");
		if (!File.Exists(factory))
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "MIGS", "factory_profile.json"), factory);
	}

	// Runs one input line; false when the line ends the session.
	public bool Execute(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || parts[0].StartsWith("#"))
			return true;
		switch (parts[0])
		{
		case "wait":
			EngineLoop.RunSeconds(float.Parse(parts[1], CultureInfo.InvariantCulture), DeltaTime);
			break;
		case "click":
			Click(line.Trim().Substring(6).Trim());
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
			EngineLoop.RunFrame(DeltaTime);
			EngineLoop.RunFrame(DeltaTime);
			break;
		case "tap":
			Touch(new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture)), Vector2.zero);
			break;
		case "swipe":
			Swipe(parts[1]);
			break;
		case "look":
			Look();
			break;
		case "quit":
			return false;
		default:
			output.WriteLine("unknown line: " + line);
			break;
		}
		return true;
	}

	public void Quit()
	{
		EngineLoop.SendToAll("OnApplicationPause", true);
		EngineLoop.RunFrame(DeltaTime);
		if (ownsServer)
			server.Stop();
	}

	// The tap NGUI's camera delivers on the active object NAME; the one on the top screen wins.
	public bool Click(string name)
	{
		GameObject target = FindActive(name);
		if (target == null)
		{
			output.WriteLine("no active object " + name);
			return false;
		}
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.RunFrame(DeltaTime);
		return true;
	}

	public static GameObject FindActive(string name)
	{
		GameObject found = null;
		foreach (GameObject root in EngineLoop.Roots)
			foreach (Transform t in root.GetComponentsInChildren<Transform>())
				if (t.name == name && t.gameObject.activeInHierarchy)
					found = found == null || t.position.z <= found.transform.position.z ? t.gameObject : found;
		return found;
	}

	void Touch(Vector2 from, Vector2 delta)
	{
		const int steps = 6;
		Input.SetMouse(from, true);
		Input.SetTouches(new Touch(0, from, TouchPhase.Began));
		EngineLoop.RunFrame(DeltaTime);
		for (int i = 1; i <= steps; i++)
		{
			Vector2 at = from + delta * ((float)i / steps);
			Input.SetMouse(at, true);
			Input.SetTouches(new Touch(0, at, delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved));
			EngineLoop.RunFrame(DeltaTime);
		}
		Input.SetMouse(from + delta, false);
		Input.SetTouches(new Touch(0, from + delta, TouchPhase.Ended));
		EngineLoop.RunFrame(DeltaTime);
		EngineLoop.RunFrame(DeltaTime);
	}

	public void Swipe(string direction)
	{
		Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
		float length = Screen.width / 3f;
		Vector2 delta = direction == "left" ? new Vector2(-length, 0) : direction == "right" ? new Vector2(length, 0)
			: direction == "up" ? new Vector2(0, length) : new Vector2(0, -length);
		Touch(center, delta);
	}

	// The renderer's stand-in: the screen stack, then each active label's text and sprite's name.
	public void Look()
	{
		output.WriteLine("screens: " + string.Join(" > ", ScreenStack()));
		foreach (GameObject root in EngineLoop.Roots)
		{
			foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
			{
				if (!w.gameObject.activeInHierarchy || !w.enabled)
					continue;
				UILabel label = w as UILabel;
				UISprite sprite = w as UISprite;
				UISysFontLabel sysLabel = w as UISysFontLabel;
				if (label != null && !string.IsNullOrEmpty(label.text))
					output.WriteLine("  " + w.name + ": \"" + label.text + "\"");
				else if (sysLabel != null && !string.IsNullOrEmpty(sysLabel.Text))
					output.WriteLine("  " + w.name + ": \"" + sysLabel.Text + "\"");
				else if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
					output.WriteLine("  " + w.name + ": [" + sprite.spriteName + "]");
			}
		}
	}

	// Names of the screens on UIManagerMS's stack, bottom first.
	public static List<string> ScreenStack()
	{
		List<string> names = new List<string>();
		Type manager = Type.GetType("UIManagerMS, Game");
		FieldInfo stackField = manager == null ? null : manager.GetField("screenStack", BindingFlags.NonPublic | BindingFlags.Static);
		IEnumerable stack = stackField == null ? null : stackField.GetValue(null) as IEnumerable;
		if (stack == null)
			return names;
		foreach (object info in stack)
		{
			object controller = info.GetType().GetField("screenController").GetValue(info);
			names.Insert(0, controller == null ? "?" : ((Component)controller).name);
		}
		return names;
	}
}
