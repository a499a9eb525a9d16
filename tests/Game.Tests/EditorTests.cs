using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class EditorTests
{
	// A 3x3 level of blocks, player in the centre; it fills editor rows 0-2, columns 0-2.
	const string Level = "<LevelData><GridSize cols=\"3\" rows=\"3\" /><Cols><Col index=\"0\" row=\"CCC\" /><Col index=\"1\" row=\"CCC\" />"
		+ "<Col index=\"2\" row=\"CCC\" /></Cols><Player pos=\"1,1\" /><Rules><Rule name=\"turns\" value=\"20\" />"
		+ "<Rule name=\"minScore\" value=\"1500\" /></Rules><Colors><Color name=\"0\" value=\"0\" /><Color name=\"1\" value=\"0\" /></Colors></LevelData>";

	// The editor as its start opens it, with a level put in its folder and loaded through its file list.
	static GameRun OpenEditor(string level = Level)
	{
		GameRun game = new GameRun();
		game.Player.OpenEditor();
		File.WriteAllText(Path.Combine(game.DataDir, "test.txt"), level);
		game.Run("click ButtonLoad", "wait 0.5");
		PickFile(game, "test");
		return game;
	}

	static Transform Part(string path)
	{
		return UIControlLevelEditor.Instance.transform.Find(path);
	}

	static Transform Cell(int r, int c)
	{
		return Part("Grid_Root/Row_" + r + "/Grid_0" + c);
	}

	static string Sprite(Transform t)
	{
		return t.Find("Background").GetComponent<UISprite>().spriteName;
	}

	// A label's or input's text; the path starts at an object the editor finds by name.
	static string Text(string path)
	{
		int slash = path.IndexOf('/');
		GameObject go = slash < 0 ? GameObject.Find(path) : GameObject.Find(path.Substring(0, slash)).transform.Find(path.Substring(slash + 1)).gameObject;
		UIInput input = go.GetComponent<UIInput>();
		return input != null ? input.text : go.GetComponent<UILabel>().text;
	}

	static void Type(string name, string text)
	{
		GameObject.Find(name).GetComponent<UIInput>().text = text;
	}

	// The input line of a finger tapping the object on the screen.
	static string Tap(Transform t)
	{
		Vector3 p = UIManagerMS.Instance.cameraUI.WorldToScreenPoint(t.position);
		return "tap " + p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
	}

	// The whole board as the editor shows it: cells, fences, player cell.
	static string Board()
	{
		string board = "";
		foreach (Transform row in Part("Grid_Root"))
			foreach (Transform cell in row)
			{
				board += Sprite(cell) + ",";
				if (Vector3.Distance(cell.position, Part("PlayerPos").position) < 0.05f)
					board += "player,";
			}
		foreach (Transform line in Part("Fence_Root"))
			foreach (Transform fence in line)
				board += Sprite(fence).Contains("filled") ? line.name + fence.name + "," : "";
		return board;
	}

	// Taps the file list button that shows text.
	static void PickFile(GameRun game, string text)
	{
		foreach (Transform button in GameObject.Find("FileButtonRef").transform.parent)
			if (button.Find("Label").GetComponent<UILabel>().text == text)
			{
				button.gameObject.SendMessage("OnClick");
				game.Run("wait 0.5");
				return;
			}
		Assert.Fail("no file button " + text);
	}

	[Fact]
	public void PaintsCellsPlacesPlayerAndFencesAndWeighsColours()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = OpenEditor())
			{
				Assert.Equal("editor_tile_block", Sprite(Cell(2, 2)));
				Assert.Equal("5/0", Text("BlockWeights/0/Count"));
				game.Run("click Toggle_Crate", Tap(Cell(3, 0)), Tap(Cell(3, 1)), "click Toggle_Block", Tap(Cell(3, 2)));
				Assert.Equal("editor_tile_crate", Sprite(Cell(3, 1)));
				Assert.Equal("editor_tile_block", Sprite(Cell(3, 2)));
				Assert.Equal("5/1", Text("BlockWeights/0/Count"));
				Assert.Equal("5/1", Text("BlockWeights/1/Count"));
				game.Run("click Toggle_Player", Tap(Cell(3, 2)), "click Toggle_Fence", Tap(Part("Fence_Root/Row_0/01")));
				Assert.Equal(Cell(3, 2).position, Part("PlayerPos").position);
				Assert.Equal("editor_fence_filled", Sprite(Part("Fence_Root/Row_0/01")));
				game.Run("click WeightPlus_1", "click WeightPlus_1", "click WeightMinus_0");
				Assert.Equal("1.02", Text("BlockWeights/1/Weight"));
				Assert.Equal("0.99", Text("BlockWeights/0/Weight"));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void ChecksOrderAndRecipeStringsIntoPreviews()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = OpenEditor())
			{
				Transform orders = GameObject.Find("Order_PreviewRoot").transform;
				Transform recipes = GameObject.Find("Recipe_PreviewRoot").transform;
				Type("Order_Input", "0-5,2-3");
				Type("Recipe_Input", "012,34");
				game.Run("click ButtonSettings", "wait 0.5", "click ButtonValidateOrder", "click ButtonValidateRecipe");
				Assert.Equal(2, orders.childCount);
				Assert.Equal("3", orders.GetChild(1).Find("Number").GetComponent<UILabel>().text);
				Assert.Equal(UIControlLevelEditor.Instance.blockColors[2], orders.GetChild(1).Find("Block").GetComponent<UISprite>().color);
				Assert.Equal(2, recipes.childCount);
				Assert.True(recipes.GetChild(1).Find("1").GetComponent<UISprite>().enabled);
				Assert.False(recipes.GetChild(1).Find("2").GetComponent<UISprite>().enabled);
				Assert.True(recipes.GetChild(1).Find("Player").GetComponent<UISprite>().enabled);
				// A string that does not decode leaves no preview.
				Type("Order_Input", "5 of red");
				game.Run("click ButtonValidateOrder");
				Assert.Equal(1, orders.childCount);
				Assert.False(orders.GetChild(0).gameObject.activeSelf);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void SavesALevelToTheFolderAndLoadsItBack()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = OpenEditor())
			{
				game.Run("click Toggle_Crate", Tap(Cell(3, 1)), "click Toggle_Fence", Tap(Part("Fence_Root/Col_2/01")));
				game.Run("type LevelName my_level");
				Type("Star1Score_Input", "1200");
				Type("Order_Input", "1-4");
				game.Run("click ButtonSave");
				string saved = Board();
				string file = File.ReadAllText(Path.Combine(game.DataDir, "my_level.txt"));
				Assert.Contains("<StarObjective name=\"score1\" value=\"1200\" />", file);
				Assert.Contains("<Rule name=\"matchOrder\" value=\"1-4\" />", file);
				// A save with no name writes ".txt"; the list skips it and lists the rest.
				game.Run("type LevelName", "click ButtonSave");
				Assert.True(File.Exists(Path.Combine(game.DataDir, ".txt")));
				game.Run("click Toggle_Void", Tap(Cell(0, 0)), Tap(Cell(3, 1)));
				Type("Star1Score_Input", "");
				Assert.NotEqual(saved, Board());
				game.Run("click ButtonLoad", "wait 0.5");
				PickFile(game, "my_level");
				Assert.Equal(saved, Board());
				Assert.Equal("1200", Text("Star1Score_Input"));
				Assert.Equal("my_level", Text("LevelName"));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// A save keeps a switch's fences on the last row and column and the seventh colour; a load keeps that colour and unturns ramps.
	[Fact]
	public void SavesAndLoadsTheEditorsEdges()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = OpenEditor())
			{
				// The seventh colour's box is on no layer the UI camera sees: it is clicked as PickFile clicks.
				Part("PanelLevelEditorSettings/BlockWeights/6/Checkbox").gameObject.SendMessage("OnClick");
				game.Run("click WeightPlus_6", "click Toggle_Block", Tap(Cell(9, 6)), "click Toggle_Switch", Tap(Cell(2, 0)), "click Toggle_Fence");
				game.Run(Tap(Part("Fence_Root/Row_9/00")), Tap(Part("Fence_Root/Row_9/00")), Tap(Part("Fence_Root/Col_6/00")), Tap(Part("Fence_Root/Col_6/00")));
				game.Run("click Toggle_Ramp", Tap(Cell(2, 1)), "type LevelName edges", "click ButtonSave");
				string file = Path.Combine(game.DataDir, "edges.txt");
				Assert.Contains("<Obstacle pos=\"0,7\" connections=\"6,8.5;0.5,0\" />", File.ReadAllText(file));
				Assert.Contains("<Color name=\"6\"", File.ReadAllText(file));
				// The ramp saved facing the default way is turned, then the level is loaded and saved again.
				game.Run(Tap(Cell(2, 1)), "click ButtonLoad", "wait 0.5");
				PickFile(game, "edges");
				Assert.Empty(EngineLoop.Exceptions);
				Assert.True(Part("PanelLevelEditorSettings/BlockWeights/6/Checkbox").GetComponent<UICheckbox>().isChecked);
				Assert.Equal("0.11", Text("BlockWeights/6/Weight"));
				game.Run("click ButtonSave");
				Assert.DoesNotContain("direction=", File.ReadAllText(file));
			}
		});
	}

	// Signs in to the cloud folder as the device does: the browser opens the sign-in page, which sends
	// the code back to the app.
	static void SignIn(GameRun game)
	{
		StringWriter printed = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(printed);
		game.Run("click BoxLogin");
		Console.SetOut(console);
		string url = printed.ToString().Split("OpenURL: ")[1].Trim();
		using (HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
		{
			string back = browser.GetAsync(url).Result.Headers.Location.OriginalString;
			Assert.StartsWith("mseditor://auth_token_received?code=", back);
			game.Run("send BoxHandler OnBoxAuthCodeGet " + back.Split("code=")[1]);
		}
	}

	[Fact]
	public void UploadsToTheCloudFolderListsItAndDownloadsItBack()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = OpenEditor())
			{
				SignIn(game);
				Assert.True(BoxManager.Instance.isLoggedIn);
				game.Run("click Toggle_Rock", Tap(Cell(4, 0)), "click Toggle_Player", Tap(Cell(4, 0)));
				Type("LevelName", "cloud_level");
				game.Run("click ButtonSave");
				string saved = Board();
				game.Run("click Toggle_Void", Tap(Cell(4, 0)), Tap(Cell(1, 1)));
				game.Run("click ButtonLoad", "wait 0.5");
				Assert.Equal("editor_box_logout_button", Part("PanelLevelEditorFileSelect/BoxLogin/Background").GetComponent<UISprite>().spriteName);
				PickFile(game, "cloud_level");
				Assert.Equal(saved, Board());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// The editor over a level being played, as its start opens it, with a 3x3 level of three crates down its left column
	// loaded; Play hands it the edited level as a test run, whose end brings the editor back; so does the level screen's exit.
	[Fact]
	public void PlaysTheEditedLevelAndComesBack()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = OpenEditor(((TextAsset)Resources.Load("level_goal_crates")).text))
			{
				game.Run("click Toggle_Rock", Tap(Cell(1, 2)), "click ButtonPlay", "wait 3");
				Assert.True(UIControlInGame.Instance.TestingLevel);
				Assert.Equal(LevelParser.GridTypes.Rock, LevelReader.Instance.getGridTypeAt(2, 1));
				Assert.Equal(-640f, UIControlLevelEditor.Instance.transform.localPosition.x);
				game.Run("key LeftArrow", "wait 1", "key UpArrow", "wait 1", "key DownArrow", "wait 1", "key DownArrow", "wait 6");
				// Three crates matched win the run; a test run opens no results screen, the editor slides back in.
				Assert.True(GameStateManager.Instance.isGameOver());
				Assert.Equal(new[] { "InGameV2", "LevelEditor" }, HostPlayer.ScreenStack());
				Assert.Equal(0f, UIControlLevelEditor.Instance.transform.localPosition.x);
				game.Run("click Toggle_Void", Tap(Cell(1, 2)));
				Assert.Equal("editor_tile_void", Sprite(Cell(1, 2)));
				// A second run plays the repainted level, made the largest the editor allows (7x10, so row 1 is y 8) by a rock
				// in the far corner: the rabbit moves on it; the level screen's exit brings it back to the editor.
				game.Run("click Toggle_Rock", Tap(Cell(9, 6)), "click ButtonPlay", "wait 3", "key LeftArrow", "wait 1");
				Assert.False(GameStateManager.Instance.isGameOver());
				Assert.Equal(LevelParser.GridTypes.Null, LevelReader.Instance.getGridTypeAt(2, 8));
				Assert.Equal(LevelParser.GridTypes.Rock, LevelReader.Instance.getGridTypeAt(6, 0));
				game.Run("click ButtonExitLevel", "wait 1");
				Assert.Equal(0f, UIControlLevelEditor.Instance.transform.localPosition.x);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}
}
