/*
 * Drives the booted game with scripted "wait", "click" and "key" lines and checks what the splash,
 * settings, language, legal, rate, reset, prompt, gift and quality screens show and save. Each
 * test runs inside GameRun.Fresh, opens a GameRun, feeds it lines through Run and reads the text
 * dump from Look, whose "screens:" line lists the screen stack joined by " > ". Tests of saved
 * state boot twice over one folder from KeptDir. The first boot clears the folder, the second
 * reuses it and then deletes it. Some tests reach into UIManagerMS.Instance, PlayerPrefs or the
 * profile directly to open screens or read stored values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ScreenTests
{
	/// <summary>
	/// Shared script from boot to Settings: three seconds for the splash to give way to the title,
	/// then ButtonSlider and ButtonSettings, each tap followed by a one-second wait.
	/// </summary>
	static readonly string[] OpenSettings = { "wait 3", "click ButtonSlider", "wait 1", "click ButtonSettings", "wait 1" };

	// A data folder kept over a restart; the first boot starts it empty.
	static string KeptDir(string name, bool empty)
	{
		// The name is fixed, not random, so a second boot can find what the first one wrote; each
		// test passes its own name, so tests do not share a folder.
		string dir = Path.Combine(Path.GetTempPath(), "game-test-screens-" + name);
		// Only a first boot clears leftovers; the folder is not created here, so the returned path
		// may not exist yet, which is why the gift test creates it itself.
		if (empty && Directory.Exists(dir))
			Directory.Delete(dir, true);
		return dir;
	}

	[Fact]
	public void BootShowsTheSplashThenTheTitle()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				// At 0.5 s the splash is still up; three seconds later (3.5 s in all) the title
				// has replaced it.
				game.Run("wait 0.5");
				string splash = game.Look();
				Assert.Contains("SpriteSplash", splash);
				Assert.DoesNotContain("LabelPlay", splash);
				game.Run("wait 3");
				string title = game.Look();
				// The trailing newline makes the match exact: Title must be the whole stack, not
				// just the first of several screens.
				Assert.Contains("screens: Title\n", title);
				Assert.Contains("LabelPlay: \"Play\"", title);
				Assert.DoesNotContain("SpriteSplash", title);
				// An empty exception list means nothing was recorded as thrown during the boot.
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	[Fact]
	public void SettingsOpensAndClosesAndItsTogglesSurviveARestart()
	{
		GameRun.Fresh(() =>
		{
			// First boot over a cleared folder; the toggle changes made here must still be in
			// effect at the second boot below.
			using (GameRun game = new GameRun(KeptDir("toggles", true), GameRun.Server))
			{
				game.Run(OpenSettings);
				string shown = game.Look();
				Assert.Contains("screens: Title > Settings\n", shown);
				Assert.Contains("ButtonMusic: [ms_ui_music_on]", shown);
				// Music is not checked right after its tap; both toggles are checked as off after
				// the restart.
				game.Run("click ButtonMusic", "click ButtonSound");
				Assert.Contains("ButtonSound: [ms_ui_sound_off]", game.Look());
				game.Run("click PanelDlgCloseBtn", "wait 1");
				Assert.Contains("screens: Title\n", game.Look());
				// A tap on the dim backdrop closes the top screen as its close button does.
				game.Run("click ButtonSettings", "wait 1", "click DarkBackground", "wait 1");
				Assert.Contains("screens: Title\n", game.Look());
			}
		});
		GameRun.Fresh(() =>
		{
			// Second boot over the same folder, not cleared, so the settings saved by the first
			// boot are loaded and MusicManager reports both sounds off.
			using (GameRun game = new GameRun(KeptDir("toggles", false), GameRun.Server))
			{
				game.Run(OpenSettings);
				string shown = game.Look();
				Assert.Contains("ButtonMusic: [ms_ui_music_off]", shown);
				Assert.Contains("ButtonSound: [ms_ui_sound_off]", shown);
				Assert.False(MusicManager.Instance.MusicEnabled);
				Assert.False(MusicManager.Instance.SoundsEnabled);
			}
			// Reached only when the asserts pass; a failed run leaves the folder, and the next
			// first boot clears it.
			Directory.Delete(KeptDir("toggles", false), true);
		});
	}

	[Fact]
	public void LanguageSelectionChangesTheLanguageAndTheShownTexts()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run(OpenSettings);
				// ButtonLanguage pushes LanguageSelection on top of Settings.
				game.Run("click ButtonLanguage", "wait 1");
				Assert.Contains("screens: Title > Settings > LanguageSelection\n", game.Look());
				// The buttons are clones of one name; the French one is told by its sprite.
				game.Run("click ButtonLanguageChoice(Clone) ms_ui_lang_fr", "key Escape", "wait 1");
				// Escape pops only LanguageSelection, so Settings is back on top and its labels
				// are read in French.
				string shown = game.Look();
				Assert.Equal(Language.FRENCH_NTSC, TextManager.Instance.CurrentLanguage);
				Assert.Contains("screens: Title > Settings\n", shown);
				Assert.Contains("LabelLanguage: \"Langue\"", shown);
				Assert.Contains("LabelPlay: \"Jouer\"", shown);
			}
		});
	}

	[Fact]
	public void LegalOpensPrivacyAndTermsAndOfflineShowsTheNoInternetPrompt()
	{
		GameRun.Fresh(() =>
		{
			// Console.Out is swapped for a StringWriter because opened URLs are checked through
			// printed "OpenURL:" lines; the finally block puts the old writer back even when an
			// assert fails.
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				using (GameRun game = new GameRun())
				{
					game.Run(OpenSettings);
					// A second tap on Legal finds the button covered by the Legal screen.
					game.Run("click ButtonLegal", "wait 1", "click ButtonLegal", "wait 1");
					// ScreenStack lists the stack bottom first, the same order as the "screens:"
					// line.
					Assert.Equal(new[] { "Title", "Settings", "Legal" }, HostPlayer.ScreenStack());
					game.Run("click ButtonPrivacy", "click ButtonTerms");
					Assert.Contains("OpenURL: http://www.publisher.example/privacy\n", printed.ToString());
					Assert.Contains("OpenURL: http://www.publisher.example/terms\n", printed.ToString());
					// With the network marked unreachable, Terms shows a prompt in place of
					// opening the URL; the buffer is cleared first so only output after this point
					// is checked.
					Application.internetReachability = NetworkReachability.NotReachable;
					printed.GetStringBuilder().Clear();
					game.Run("click ButtonTerms", "wait 1");
					Assert.DoesNotContain("OpenURL", printed.ToString());
					string shown = game.Look();
					// Legal is no longer on the stack: the prompt sits directly over Settings.
					Assert.Contains("screens: Title > Settings > PromptMedium\n", shown);
					Assert.Contains("You need an internet connection", shown);
				}
			}
			finally
			{
				Console.SetOut(console);
			}
		});
	}

	[Fact]
	public void RateThisAppYesRatesAndStaysNoAndLaterClose()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				// The rate screen is opened directly through UIManagerMS once the three-second
				// wait has brought up the title.
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_RateThisApp);
				game.Run("wait 1");
				Assert.Contains("Enjoying the game?", game.Look());
				// Yes stores 1 under RATE_THIS_NEVER yet leaves RateThisApp open; Later then
				// stores RATE_THIS_LATER and closes it.
				game.Run("click ButtonRateYes", "wait 1");
				Assert.Equal(1, PlayerPrefs.GetInt("RATE_THIS_NEVER"));
				Assert.Contains("screens: Title > RateThisApp\n", game.Look());
				game.Run("click ButtonRateLater", "wait 1");
				Assert.Equal(1, PlayerPrefs.GetInt("RATE_THIS_LATER"));
				Assert.Contains("screens: Title\n", game.Look());
				// The key is removed so the No check below proves that No sets it again, not the
				// earlier Yes.
				PlayerPrefs.DeleteKey("RATE_THIS_NEVER");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_RateThisApp);
				game.Run("wait 1", "click ButtonRateNo", "wait 1");
				Assert.Equal(1, PlayerPrefs.GetInt("RATE_THIS_NEVER"));
				Assert.Contains("screens: Title\n", game.Look());
			}
		});
	}

	[Fact]
	public void ResetNeedsTheColourCodeAndAWrongPressStartsItAgain()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run(OpenSettings);
				// Two powerups are added before the reset, so the test can show that reset zeroes
				// SeedPacket while BiggerStack keeps its amount.
				PlayerProfileData.Instance.AddPowerupAndSave(ItemType.SeedPacket, 3);
				PlayerProfileData.Instance.AddPowerupAndSave(ItemType.BiggerStack, 2);
				// Read back rather than assumed to be 2, so the later check compares with whatever
				// total the profile holds.
				uint bigger = PlayerProfileData.Instance.AmountOfPowerUp(ItemType.BiggerStack);
				game.Run("click ButtonEraseProfile", "wait 1");
				// Red, red, red restarts the code, so yellow, red leaves it one press in.
				game.Run("click ButtonRed", "click ButtonRed", "click ButtonRed", "click ButtonYellow", "click ButtonRed", "wait 1");
				// The wrong sequence leaves the confirmation open and SeedPacket untouched.
				Assert.Contains("screens: Title > Settings > ResetConfirmation\n", game.Look());
				Assert.Equal(3u, PlayerProfileData.Instance.AmountOfPowerUp(ItemType.SeedPacket));
				// Together with the press already counted, these five complete the code; the reset
				// prompt then replaces ResetConfirmation.
				game.Run("click ButtonBlue", "click ButtonRed", "click ButtonRed", "click ButtonYellow", "click ButtonRed", "wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > Settings > PromptMedium\n", shown);
				Assert.Contains("Your progress has been reset.", shown);
				Assert.Equal(0u, PlayerProfileData.Instance.AmountOfPowerUp(ItemType.SeedPacket));
				Assert.Equal(bigger, PlayerProfileData.Instance.AmountOfPowerUp(ItemType.BiggerStack));
			}
		});
	}

	[Fact]
	public void PromptsShowTheirButtonsRunTheirCallbacksAndTheBackKeyClosesTheTop()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				List<string> ran = new List<string>();
				// Options are strings: "1" switches a button on, and messageKey picks the message
				// text by key.
				Dictionary<string, string> yesNo = new Dictionary<string, string> { { "showYes", "1" }, { "showNo", "1" }, { "messageKey", "ARE_YOU_SURE_EXIT" } };
				// GoToScreen returns the shown control, so the callbacks can be set on it before
				// anything is pressed.
				UIControlPrompt small = (UIControlPrompt)UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptSmall, true, yesNo);
				small.onYesCallback = () => ran.Add("yes");
				small.onNoCallback = () => ran.Add("no");
				game.Run("wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > PromptSmall\n", shown);
				Assert.Contains("LabelYes: \"Yes\"", shown);
				Assert.Contains("LabelNo: \"No\"", shown);
				Assert.DoesNotContain("LabelOk", shown);
				// Yes runs only the yes callback and closes the prompt.
				game.Run("click PanelPromptYes", "wait 1");
				Assert.Equal(new[] { "yes" }, ran);
				Assert.Contains("screens: Title\n", game.Look());
				// The prompt comes back from the cache without the last user's callbacks.
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptSmall, true, yesNo);
				game.Run("wait 1", "click PanelPromptYes", "wait 1");
				// Still one entry, so the reused prompt ran no callback.
				Assert.Equal(new[] { "yes" }, ran);
				// Sent on press: the callback runs and the prompt stays.
				UIControlPrompt medium = (UIControlPrompt)UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptMedium, true,
					new Dictionary<string, string> { { "showOK", "1" }, { "sendCallbackOnPress", "1" } });
				// With sendCallbackOnPress, OK runs the callback and the medium prompt stays open
				// under the next one.
				medium.onOkCallback = () => ran.Add("ok");
				game.Run("wait 1", "click PanelPromptOk", "wait 1");
				Assert.Equal(new[] { "yes", "ok" }, ran);
				UIControlPrompt large = (UIControlPrompt)UIManagerMS.Instance.GoToScreen(ScreenType.ST_PromptLarge, true,
					new Dictionary<string, string> { { "showClose", "1" } });
				large.onCloseCallback = () => ran.Add("close");
				game.Run("wait 1");
				Assert.Contains("screens: Title > PromptMedium > PromptLarge\n", game.Look());
				// Escape acts as the top screen's close: it runs onCloseCallback and pops only
				// PromptLarge.
				game.Run("key Escape", "wait 1");
				Assert.Equal(new[] { "yes", "ok", "close" }, ran);
				Assert.Contains("screens: Title > PromptMedium\n", game.Look());
			}
		});
	}

	[Fact]
	public void GiftPopupShowsItsItemAndItsCloseMessageBringsTheNextGift()
	{
		GameRun.Fresh(() =>
		{
			// The folder is created and given a known device id before the first boot so the gifts
			// can be filed under that id.
			string dir = KeptDir("gifts", true);
			Directory.CreateDirectory(dir);
			// A new id each run keeps gifts from earlier runs away from this device.
			string device = Guid.NewGuid().ToString("N");
			File.WriteAllText(Path.Combine(dir, "device-id.txt"), device);
			// The order of adding is the order of showing: the WildBlock gift comes first,
			// SeedPacket second.
			GameRun.Server.AddGift(device, "WildBlock");
			GameRun.Server.AddGift(device, "SeedPacket");
			// The first start fetches the gifts into the game's cache; the next one offers them.
			using (GameRun game = new GameRun(dir, GameRun.Server))
				game.Run("wait 3");
		});
		GameRun.Fresh(() =>
		{
			string dir = KeptDir("gifts", false);
			using (GameRun game = new GameRun(dir, GameRun.Server))
			{
				game.Run("wait 3");
				string shown = game.Look();
				// Each gift gets its own PurchaseSucceed screen; closing the first brings the
				// second, closing that returns to Title.
				Assert.Contains("screens: Title > PurchaseSucceed\n", shown);
				Assert.Contains("LabelTitle: \"A gift for you!\"", shown);
				Assert.Contains("SpriteItem: [ms_ui_power_wild]", shown);
				game.Run("click PanelDlgCloseBtn", "wait 1");
				shown = game.Look();
				Assert.Contains("screens: Title > PurchaseSucceed\n", shown);
				Assert.Contains("SpriteItem: [ms_ui_power_color_changer]", shown);
				game.Run("click PanelDlgCloseBtn", "wait 1");
				Assert.Contains("screens: Title\n", game.Look());
			}
			Directory.Delete(dir, true);
		});
	}

	[Fact]
	public void QualityChoiceIsKeptOnYesAndAppliedAtTheNextStart()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun(KeptDir("quality", true), GameRun.Server))
			{
				game.Run(OpenSettings);
				// The check mark's x position shows the selected quality: 160 at start, -140 after
				// tapping Low, and 10 once Medium is kept.
				Transform mark = GameObject.Find("CheckMark").transform;
				Assert.Equal(160f, mark.localPosition.x);
				game.Run("click ButtonLowQuality", "wait 1");
				Assert.Equal(-140f, mark.localPosition.x);
				Assert.Contains("The game restarts to apply this.", game.Look());
				// No moves the mark back to 160 and saves no UserSetQuality key.
				game.Run("click PanelPromptNo", "wait 1");
				Assert.Equal(160f, mark.localPosition.x);
				Assert.False(PlayerPrefs.HasKey("UserSetQuality"));
				// Yes keeps Medium and stores 1 under UserSetQuality.
				game.Run("click ButtonMediumQuality", "wait 1", "click PanelPromptYes", "wait 1");
				Assert.Equal(1, PlayerPrefs.GetInt("UserSetQuality"));
			}
		});
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun(KeptDir("quality", false), GameRun.Server))
			{
				game.Run(OpenSettings);
				// After the restart the saved choice is applied: deviceGeneration is MedEnd and
				// the mark sits at 10.
				Assert.Equal(DeviceGeneration.MedEnd, SystemManager.deviceGeneration);
				Assert.Equal(10f, GameObject.Find("CheckMark").transform.localPosition.x);
			}
			Directory.Delete(KeptDir("quality", false), true);
		});
	}

	/// <summary>
	/// A screen control that only records the type handed to OnStacked, so the test can read it
	/// afterwards.
	/// </summary>
	class StackProbe : UIControlBase
	{
		public ScreenType told;

		public override void OnStacked(ScreenType newTopType)
		{
			told = newTopType;
		}
	}

	[Fact]
	public void TheCoveredScreenIsToldTheTypeOfTheNewScreen()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				GameObject covered = new GameObject("Splash");
				covered.transform.parent = GameObject.Find("Anchor").transform;
				StackProbe probe = covered.AddComponent<StackProbe>();
				// PushScreen is private, so reflection is used to put the probe on the stack as if
				// it were a shown screen.
				typeof(UIManagerMS).GetMethod("PushScreen", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(UIManagerMS.Instance, new object[] { probe, null, false });
				// Opening Settings covers the probe, which must be told ST_Settings.
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Settings);
				Assert.Equal(ScreenType.ST_Settings, probe.told);
			}
		});
	}
}
