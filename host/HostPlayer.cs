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

	// The level editor's own start (nothing in the game opens it): after the boot, level_1 opened as a map node
	// opens it (on the first map's second node: a level on the first plays the first-time intro, after which a test
	// run stays paused), and the editor over its level screen, as a tester opens it.
	public void OpenEditor()
	{
		EngineLoop.RunSeconds(3f, DeltaTime);
		GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 1);
		DataHolder.getSingleton().setLevel("level_1");
		LevelReader.Instance.loadLevelFromFile("level_1", false);
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Level);
		EngineLoop.RunSeconds(3f, DeltaTime);
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_LevelEditor);
		EngineLoop.RunSeconds(1f, DeltaTime);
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
			string[] click = Words(line, 3);
			Click(click[1], click.Length > 2 ? click[2] : null);
			break;
		case "type":
			string[] typed = Words(line, 3);
			TypeText(typed[1], typed.Length > 2 ? typed[2] : "");
			break;
		case "send":
			string[] sent = Words(line, 4);
			EngineLoop.UnitySendMessage(sent[1], sent[2], sent.Length > 3 ? sent[3] : "");
			EngineLoop.RunFrame(DeltaTime);
			break;
		case "pause":
			Pause();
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

	// The line's words, the last of the count taking the rest of the line (a text may hold spaces).
	static string[] Words(string line, int count)
	{
		return line.Trim().Split(new[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
	}

	// The app goes to the background and comes back.
	public void Pause()
	{
		EngineLoop.SendToAll("OnApplicationPause", true);
		EngineLoop.RunFrame(DeltaTime);
		EngineLoop.SendToAll("OnApplicationPause", false);
		EngineLoop.RunFrame(DeltaTime);
	}

	public void Quit()
	{
		EngineLoop.SendToAll("OnApplicationPause", true);
		EngineLoop.RunFrame(DeltaTime);
		if (ownsServer)
			server.Stop();
	}

	// The tap NGUI's camera delivers on the object NAME a finger reaches (the one whose label shows TEXT, if
	// given); the one in front wins.
	public bool Click(string name, string text = null)
	{
		GameObject target = Find(name, t => Reaches(t) && (text == null || Shows(t, text)));
		if (target == null)
		{
			output.WriteLine("nothing tapped: no " + name + (text == null ? "" : " showing " + text) + " within reach");
			return false;
		}
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.RunFrame(DeltaTime);
		return true;
	}

	// The phone's keyboard: TEXT becomes the text of the input NAME a finger selected, as NGUI's input takes it.
	public bool TypeText(string name, string text)
	{
		GameObject target = Find(name, t => Reaches(t) && t.GetComponent<UIInput>() != null);
		if (target == null)
		{
			output.WriteLine("nothing typed: no input " + name + " within reach");
			return false;
		}
		target.GetComponent<UIInput>().text = text;
		EngineLoop.RunFrame(DeltaTime);
		return true;
	}

	public static GameObject FindActive(string name)
	{
		return Find(name, t => true);
	}

	static GameObject Find(string name, Predicate<Transform> filter)
	{
		GameObject found = null;
		foreach (GameObject root in EngineLoop.Roots)
			foreach (Transform t in root.GetComponentsInChildren<Transform>())
				if (t.name == name && t.gameObject.activeInHierarchy && filter(t))
					found = found == null || t.position.z <= found.transform.position.z ? t.gameObject : found;
		return found;
	}

	// A finger reaches the dark mask while it shows and the top screen in view (a screen slid off the view, as
	// the level editor during its test run, leaves the one below it in reach), with the screen the leaderboard
	// stands beside (the pre-level over it, the lose screen under it); not a disabled collider or button.
	static bool Reaches(Transform t)
	{
		Collider collider = t.GetComponent<Collider>();
		UIButton button = t.GetComponent<UIButton>();
		if ((collider != null && !collider.enabled) || (button != null && !button.isEnabled))
			return false;
		UIManagerMS ui = UIManagerMS.Instance;
		if (ui == null || Under(t, ui.darkBackground.transform))
			return true;
		List<Component> screens = Screens();
		for (int i = screens.Count - 1; i >= 0; i--)
		{
			Vector3 at = screens[i] == null ? Vector3.zero : ui.cameraUI.WorldToViewportPoint(screens[i].transform.position);
			if (at.x > 0f && at.x < 1f && at.y > 0f && at.y < 1f)
				return Under(t, screens[i].transform) || (i > 0 && (screens[i] is UIControlLeaderboard || screens[i - 1] is UIControlLeaderboard)
					&& Under(t, screens[i - 1].transform));
		}
		return true;
	}

	static bool Under(Transform t, Transform root)
	{
		for (; t != null; t = t.parent)
			if (t == root)
				return true;
		return false;
	}

	// Whether the object or a child shows TEXT as `look` prints it.
	static bool Shows(Transform t, string text)
	{
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
			if (w.gameObject.activeInHierarchy && w.enabled && (Shown(w) == "\"" + text + "\"" || Shown(w) == "[" + text + "]"))
				return true;
		return false;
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
				string shown = Shown(w);
				if (shown != null)
					output.WriteLine("  " + w.name + ": " + shown);
			}
		}
	}

	// A widget as `look` prints it: a label's "text", a sprite's [name]; null for neither.
	static string Shown(UIWidget w)
	{
		UILabel label = w as UILabel;
		UISprite sprite = w as UISprite;
		UISysFontLabel sysLabel = w as UISysFontLabel;
		if (label != null && !string.IsNullOrEmpty(label.text))
			return "\"" + label.text + "\"";
		else if (sysLabel != null && !string.IsNullOrEmpty(sysLabel.Text))
			return "\"" + sysLabel.Text + "\"";
		else if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
			return "[" + sprite.spriteName + "]";
		return null;
	}

	// Names of the screens on UIManagerMS's stack, bottom first.
	public static List<string> ScreenStack()
	{
		return Screens().ConvertAll(screen => screen == null ? "?" : screen.name);
	}

	// The screens on UIManagerMS's stack, bottom first.
	static List<Component> Screens()
	{
		List<Component> screens = new List<Component>();
		Type manager = Type.GetType("UIManagerMS, Game");
		FieldInfo stackField = manager == null ? null : manager.GetField("screenStack", BindingFlags.NonPublic | BindingFlags.Static);
		IEnumerable stack = stackField == null ? null : stackField.GetValue(null) as IEnumerable;
		if (stack == null)
			return screens;
		foreach (object info in stack)
			screens.Insert(0, (Component)info.GetType().GetField("screenController").GetValue(info));
		return screens;
	}
}
