/*
 * Checks the game's platform services after boot: which manager variant each service picks, and
 * what reaches the native bridge and the ads log for analytics, payments, A/B parameters,
 * achievements, interstitials, ad callbacks, sign-in, downloads and push destinations. Bridge
 * calls are read from AndroidJavaObject.CallLog through Called, ad requests from BurstlyAds.Log.
 * Most tests run a GameRun inside GameRun.Fresh. The interstitial tests pass a folder or a flag
 * into their Fresh bodies through AppDomain.CurrentDomain data, and the start-interstitial test
 * boots HostPlayer directly through BootWith.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ServiceTests
{
	/// <summary>
	/// A substring match, so a check can give the start of a call and ignore its trailing values.
	/// </summary>
	static bool Called(string part)
	{
		return AndroidJavaObject.CallLog.Exists(c => c.Contains(part));
	}

	// Each service's Awake picks one variant for the Android player; the others stand down.
	[Fact]
	public void EachServiceStartsItsAndroidPlayerVariant()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				// The A/B and achievement services resolve to their editor variants, the others to
				// the Android or Google ones; the unused variants' components are left disabled.
				Assert.IsType<ABTestEditorManager>(ABTestManager.Instance);
				Assert.IsType<AchievementEditorManager>(AchievementManager.Instance);
				Assert.IsType<AnalyticsAndroidManager>(AnalyticsManager.Instance);
				Assert.IsType<IAPGoogleManager>(IAPManager.Instance);
				Assert.IsType<BurstlyAndroidManager>(BurstlyManager.Instance);
				Assert.IsType<GCSCSSManager>(GCSManager.Instance);
				Assert.Equal("SELLARIAFacebookForAndroid", FacebookSELLARIA.Instance.GetType().Name);
				Assert.False(GameObject.Find("ABTestAndroidManager").GetComponent<ABTestAndroidManager>().enabled);
				Assert.False(GameObject.Find("AnalyticsEditorManager").GetComponent<AnalyticsEditorManager>().enabled);
				Assert.False(GameObject.Find("IAPAmazonManager").GetComponent<IAPAmazonManager>().enabled);
				Assert.False(GameObject.Find("BurstlyEditorManager").GetComponent<BurstlyEditorManager>().enabled);
				// Each chosen service's start is confirmed by the bridge call it makes.
				Assert.True(Called("com.comscore.analytics.comScore.setAppContext"));
				Assert.True(Called("com.burstly.plugins.BurstlyAdWrapper.init"));
				Assert.True(Called("AirshipManager.getInstance().getDestinationScreen()"));
				Assert.Contains("BurstlyCurrency.initialize BURSTLY_PUB_ID_GOOGLE ", BurstlyAds.Log);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Page views, navigation, and a level's start and end (a loss) reach the device bridge through the
	// Android analytics manager.
	[Fact]
	public void AnalyticsReachTheBridge()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonSettings", "wait 1");
				// Opening Settings logs a page view for ST_Settings and a navigation from
				// ST_MainMenu; the first boot also logs its first-boot step.
				Assert.True(Called("logAnalyticsEventWithDictionary(page_view, device_id,NULL,player_id,NULL,location,ST_Settings,"));
				Assert.True(Called("logAnalyticsEventWithDictionary(navigation_action, device_id,NULL,player_id,NULL,button_pressed,MainSettings,from_location,ST_MainMenu,to_location,ST_Settings,"));
				Assert.True(Called("logAnalyticsEventWithDictionary(game_action, device_id,NULL,player_id,NULL,context,,action,ftue,type,1_first_boot,"));
				// Closes Settings, enters the first level and waits for play to begin.
				game.Run("click PanelDlgCloseBtn", "wait 1", "click ButtonPlay", "wait 3", "click ButtonContinue", "wait 6");
				Assert.True(Called("(game_action, device_id,NULL,player_id,NULL,context,1,action,game_start,type,,message,,level,-1)"));
				// No fail event yet, so the one found after turnTaken comes from that call.
				Assert.False(Called("action,fail,"));
				(UnityEngine.Object.FindObjectOfType(typeof(GameManager)) as GameManager).turnTaken(10, false);
				game.Run("wait 9");
				Assert.True(Called("(game_action, device_id,NULL,player_id,NULL,context,1,action,fail,type,-1,message,,level,-1)"));
				Assert.True(Called("(timing, device_id,NULL,player_id,NULL,location,_-1,elapsed_time,"));
			}
		});
	}

	// The amount paid goes out as paid, not negated.
	[Fact]
	public void PaymentIsLoggedWithThePaidAmount()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				// 0.99 must appear as 0.99 in the logged dictionary, with no sign flip.
				AnalyticsManager.LogPaymentAction("USD", "en_US", 0.99f, "item_id,coins", "coins", "consumable", "hub", -1, "token");
				Assert.True(Called("logAnalyticsEventWithChildDictionary(payment_action, device_id,NULL,player_id,NULL,currency,USD,locale,en_US,amount_paid,0.99,"));
			}
		});
	}

	// AppController forces the editor A/B source, whose init fails, so each game parameter keeps its config value.
	[Fact]
	public void GameParametersPassThroughTheABSource()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				// The A/B data is not ready, so both lookups return the config values, not the
				// fallbacks passed in (99999 and the empty string).
				Assert.False(ABTestManager.IsDataReady);
				Assert.Equal(100, GameData.GetGameParameterInt(GameParameters.NONE_PAYER_LEVEL, 99999));
				Assert.Equal("5,30", GameData.GetGameParameterString(GameParameters.CARROT_REGEN_WALLET, string.Empty));
			}
		});
	}

	// Opening the settings (the credits) reaches the achievement once; it is kept in the profile.
	[Fact]
	public void ViewingTheCreditsIsRecordedOnce()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonSettings", "wait 1");
				// The key is "ACH_" plus the achievement's name, looked up in AchievementNames by
				// its ID.
				string key = "ACH_" + StackRabbitAchievements.AchievementNames[(int)StackRabbitAchievements.AchievementID.ViewTheCredits];
				Assert.Equal(1f, PlayerPrefs.GetFloat(key, 0f));
				// With the key gone, opening Settings again must not write it back, so the
				// achievement is recorded only once.
				PlayerPrefs.DeleteKey(key);
				game.Run("click PanelDlgCloseBtn", "wait 1", "click ButtonSettings", "wait 1");
				Assert.Contains("Settings", game.Look());
				Assert.False(PlayerPrefs.HasKey(key));
				string profile;
				MIGSInterface.Instance.GetProfile(out profile);
				// Substring(4) drops "ACH_", so the profile holds the bare achievement name.
				Assert.Contains(key.Substring(4), profile);
			}
		});
	}

	/// <summary>
	/// Boots a HostPlayer on the given folder with its output sent to an unused StringWriter, runs
	/// three seconds of frames, runs the body, then quits.
	/// </summary>
	static void BootWith(string dataDir, Action body)
	{
		HostPlayer player = new HostPlayer(dataDir, new StringWriter());
		player.Boot(GameRun.Server);
		EngineLoop.RunSeconds(3, HostPlayer.DeltaTime);
		body();
		player.Quit();
	}

	// The start's pre-game interstitial reaches the ads stand-in only for a non-paying player.
	[Fact]
	public void StartInterstitialOnlyForNonPayingPlayers()
	{
		// One random folder for both boots, so the non-paying flag saved in the first is read by
		// the second.
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		AppDomain.CurrentDomain.SetData("interstitial-dir", dir);
		GameRun.Fresh(() => BootWith((string)AppDomain.CurrentDomain.GetData("interstitial-dir"), () =>
		{
			// At this point the profile counts as paying, so no pregame interstitial was
			// requested.
			Assert.True(PlayerProfileData.Instance.IsPayingCustomer());
			Assert.DoesNotContain("showAd pregame_interstitial", BurstlyAds.Log);
			// The player is switched to non-paying and PlayerPrefs.Save writes it before the
			// player quits.
			PlayerProfileData.ToggleForceNoPayer();
			PlayerPrefs.Save();
		}));
		GameRun.Fresh(() => BootWith((string)AppDomain.CurrentDomain.GetData("interstitial-dir"), () =>
		{
			Assert.False(PlayerProfileData.Instance.IsPayingCustomer());
			Assert.Contains("showAd pregame_interstitial", BurstlyAds.Log);
			Assert.True(BurstlyManager.isCalled);
		}));
		// Reached only when both boots pass.
		Directory.Delete(dir, true);
	}

	// Leaving a lost level's results for the map calls the post-game interstitial only for a non-paying player.
	[Fact]
	public void PostGameInterstitialOnlyForNonPayingPlayers()
	{
		// The same lost level is played once as a payer and once switched to non-paying; the flag
		// reaches the Fresh body through AppDomain data.
		foreach (bool payer in new[] { true, false })
		{
			AppDomain.CurrentDomain.SetData("interstitial-payer", payer);
			GameRun.Fresh(() =>
			{
				using (GameRun game = new GameRun())
				{
					game.Run("wait 3", "click ButtonPlay", "wait 3", "click ButtonContinue", "wait 6");
					bool paying = (bool)AppDomain.CurrentDomain.GetData("interstitial-payer");
					// Switched after the level has started, so only the post-game step sees the
					// change.
					if (!paying)
						PlayerProfileData.ToggleForceNoPayer();
					(UnityEngine.Object.FindObjectOfType(typeof(GameManager)) as GameManager).turnTaken(10, false);
					// After the loss: end the game, close the results, and the stack must hold
					// only Map.
					game.Run("wait 9", "click ButtonEndGame", "wait 4", "click ButtonClose", "wait 4");
					Assert.Equal(new[] { "Map" }, HostPlayer.ScreenStack());
					// The post-game interstitial is asked for exactly when the player is not
					// paying.
					Assert.Equal(!paying, BurstlyAds.Log.Contains("showAd postgame_interstitial"));
					Assert.Empty(EngineLoop.Exceptions);
				}
			});
		}
	}

	/// <summary>
	/// Added to the ads object so that a BurstlyEventShown message sent to it lands here; the
	/// static field keeps the last description.
	/// </summary>
	public class BurstlyEventProbe : MonoBehaviour
	{
		public static string Shown;

		void BurstlyEventShown(string descr)
		{
			Shown = descr;
		}
	}

	// The ads callback passes its event on to the callback object.
	[Fact]
	public void AdsCallbackPassesItsEventOn()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				GameObject ads = BurstlyManager.Instance.gameObject;
				ads.AddComponent<BurstlyEventProbe>();
				// The message is an event name and a number split by "|": with 32 the probe
				// receives "interstitial", with 8 a balance update from the server is logged.
				ads.SendMessage("BurstlyCallback", "interstitial|32");
				Assert.Equal("interstitial", BurstlyEventProbe.Shown);
				ads.SendMessage("BurstlyCallback", "interstitial|8");
				Assert.Contains("BurstlyCurrency.updateBalancesFromServer", BurstlyAds.Log);
			}
		});
	}

	// The Facebook button asks the bridge to sign in; the bridge answers a failure, so the title and
	// Settings show the could-not-connect prompt, and Settings closes afterwards.
	[Fact]
	public void FacebookButtonTriesToSignIn()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click PanelFacebookLogin", "wait 1");
				Assert.True(Called("FacebookBridgeForUnity.instance.logIn(com.unity3d.player.UnityPlayer.currentActivity, __Social, _LogInHandler, True"));
				Assert.Contains("LabelMessage: \"Could not connect. Please try again.\"", game.Look());
				// OK closes the failure prompt; the same button in Settings then fails the same
				// way.
				game.Run("click PanelPromptOk", "wait 1", "click ButtonSlider", "wait 1", "click ButtonSettings", "wait 1", "click PanelFacebookLogin", "wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > Settings > PromptSmall\n", shown);
				Assert.Contains("LabelMessage: \"Could not connect. Please try again.\"", shown);
				// The failed sign-in leaves no connection and no valid token.
				Assert.False(FacebookSELLARIA.Instance.IsConnected);
				Assert.False(FacebookSELLARIA.Instance.IsTokenValid());
				game.Run("click PanelPromptOk", "wait 1", "click PanelDlgCloseBtn", "wait 1");
				Assert.Contains("screens: Title\n", game.Look());
			}
		});
	}

	// The HD download from its screens finishes and goes on; the font download saves the font.
	[Fact]
	public void HDAndFontDownloadsFinish()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_HDDownload, false);
				// Choosing HD starts the download; its progress bar shows at once, and within
				// three seconds it finishes and moves on to Cinematics.
				game.Run("wait 1", "click ButtonHD", "wait 1", "click PanelHDAssetHD");
				Assert.Contains("Bar: [ms_ui_progress_bar]", game.Look());
				game.Run("wait 3");
				Assert.Contains("screens: Cinematics", game.Look());
				Assert.Contains("highresresources", StandInBundles.Asked);
				// After the download the stored HiResUIVersion is 0; -1 is only the default for a
				// missing key.
				Assert.Equal(0, PlayerPrefs.GetInt("HiResUIVersion", -1));

				// Japanese is selected first, then the font loader is shown.
				TextManager.Instance.CurrentLanguage = Language.JAPANESE;
				UIControlLoaderFont loader = (UIControlLoaderFont)UIManagerMS.Instance.GoToScreen(ScreenType.ST_LoadFont, false);
				// ShowForDownlod gets the bundle name and AppController's OnFontDownloadDone as
				// its callback; the OK press starts the download.
				loader.ShowForDownlod("localjapanese", AppController.Instance.OnFontDownloadDone, false, false);
				game.Run("click PanelDlgOKBtn", "wait 1");
				Assert.True(DownloadManagerFont.CheckAndLoadFont());
				// The loaded font is the file at GetFontFilePath for the bundle and holds the
				// bundle's content, so the download was written to disk; the loader is hidden
				// afterwards.
				Assert.Equal(DownloadManagerFont.GetFontFilePath("localjapanese"), SysFontText._LoadedFontName);
				Assert.Equal("placeholder bundle localjapanese", File.ReadAllText(SysFontText._LoadedFontName));
				Assert.False(loader.gameObject.activeSelf);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Error path: a bundle the server lacks shows the failed panel; its button goes on without it.
	[Fact]
	public void FailedDownloadShowsTheFailedPanel()
	{
		// The bundle is marked missing before the boot and unmarked in finally, so later tests
		// find it again.
		StandInBundles.Missing.Add("highresresources");
		try
		{
			GameRun.Fresh(() =>
			{
				using (GameRun game = new GameRun())
				{
					game.Run("wait 3");
					UIManagerMS.Instance.GoToScreen(ScreenType.ST_LoadHiResUI, false);
					game.Run("wait 1", "click PanelHDAssetHD", "wait 1");
					string shown = game.Look();
					Assert.Contains("screens: Title > LoadHiResUI", shown);
					Assert.Contains("LabelFailed:", shown);
					Assert.DoesNotContain("Bar:", shown);
					// State is Failed and no HiResUIVersion is saved, unlike the success path.
					Assert.Equal(DownLoadState.Failed, DownloadManagerUI.Instance.state);
					Assert.False(PlayerPrefs.HasKey("HiResUIVersion"));
					// Tapping the failed panel goes on to Cinematics without the bundle.
					game.Run("click PanelDownloadFailed", "wait 3");
					Assert.Contains("screens: Cinematics", game.Look());
				}
			});
		}
		finally
		{
			StandInBundles.Missing.Remove("highresresources");
		}
	}

	// A push destination handed over at launch, and one received later, open their screens.
	[Fact]
	public void PushDestinationsOpenTheirScreens()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				// Handed over before any wait, as at launch; four seconds later Store sits over
				// Map.
				AppController.Instance.HandleOpenURL("store");
				game.Run("wait 4");
				Assert.Contains("screens: Map > Store", game.Look());
				// A notification received later with "inbox" opens Messages.
				AppController.Instance.ReceivedRemoteNotification("inbox");
				game.Run("wait 2");
				Assert.Contains("Messages", game.Look());
			}
		});
	}
}
