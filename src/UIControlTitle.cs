/*
 * Runs the title screen: each show hides the menu, plays the splash on the first show of a run,
 * then slides the menu in and unlocks it. Play slides the menu out and closes the iris, then goes
 * to the map, or for a player with no progress loads the first level and opens its first
 * cinematic. The banner ad is shown once the menu is usable and hidden when Play is accepted. In
 * this class isInTransition is set when a show or Play begins and cleared only when the menu has
 * slid in.
 */
using UnityEngine;
using System.Collections.Generic;

// Title screen ("Title"), the first screen of the game.
public class UIControlTitle : UIControlBase
{
	public static UIControlTitle Instance = null;

	// The splash plays once per run.
	private static bool splashShown = false;
	private static Notify notify = null;

	private UIElementSplashMain splash;
	private UIElementTitleMenu menu;
	private UITransitionSimpleSlideSelf menuSlide;
	private UIElementFB fbButton;

	protected override void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		base.Awake();
		Instance = this;
	}

	public override void LoadUI(Dictionary<string, string> propertyList = null)
	{
		base.LoadUI(propertyList);
		splash = (UIElementSplashMain)FindElement("PanelSplash", false);
		// The menu is required while the splash and Facebook button are optional; without
		// menuSlide the menu shows and hides without sliding.
		menu = (UIElementTitleMenu)FindElement("PanelTitleMenu", true);
		menuSlide = menu.GetComponent<UITransitionSimpleSlideSelf>();
		fbButton = (UIElementFB)FindElement("PanelFacebookLogin", false);
	}

	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI(propertyList);
		if (World3DManager.Instance != null)
		{
			World3DManager.Instance.enableScene(World3DManager.SceneType.Title);
		}
		if (MusicManager.Instance != null)
		{
			MusicManager.Instance.goMenuTheme();
		}
		UpdateFBStatus();
		// The icon stays on while the config loads, until GCSDownloadDone.
		ShowLoadingIcon(AppController.IsGCSLoading);

		// Locked until OnMenuTransInDone.
		isInTransition = true;
		NGUITools.SetActive(menu.gameObject, false);
		if (!splashShown && splash != null)
		{
			NGUITools.SetActive(splash.gameObject, true);
			// The splash's own animation ends in its OnAnimDone.
			ScaleSelf splashAnim = splash.GetComponent<ScaleSelf>();
			if (splashAnim != null)
			{
				// Turned off so the animation starts only from the Play call below.
				splashAnim.PlayOnStart = false;
				splashAnim.Play(true, 0f, splash, "OnAnimDone");
			}
			else
			{
				// Without an animation the splash is ended at once.
				splash.OnAnimDone();
			}
		}
		else
		{
			OnSplashAnimDone();
		}
	}

	public void OnSplashAnimDone()
	{
		notify.Info("splash done");
		// Later shows in the same run go straight to the menu.
		splashShown = true;
		if (splash != null)
		{
			NGUITools.SetActive(splash.gameObject, false);
		}
		NGUITools.SetActive(menu.gameObject, true);
		if (menuSlide != null)
		{
			menuSlide.Play(true, this, "OnMenuTransInDone");
		}
		else
		{
			OnMenuTransInDone();
		}
	}

	public void OnMenuTransInDone()
	{
		isInTransition = false;
		ShowBurstlyBanner(true);
		AppController.CheckDeepLinking(ScreenType.ST_MainMenu);
	}

	// Refused during a transition and while the game config is still loading.
	public void OnBtnPlay()
	{
		if (isInTransition || AppController.IsGCSLoading)
		{
			return;
		}
		isInTransition = true;
		ShowBurstlyBanner(false);
		if (menuSlide != null)
		{
			// The menu element hands the end on as OnMenuTransOutDone.
			menuSlide.Play(false, menu, "OnTransOutDone");
		}
		else
		{
			OnMenuTransOutDone();
		}
	}

	public void OnMenuTransOutDone()
	{
		// OnIrisFinished continues once the iris has closed.
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal, gameObject, "OnIrisFinished");
	}

	public void OnIrisFinished()
	{
		// A new player (progress 0) starts with the first level, cinematic 1 first.
		if (GameData.Instance.PlayerInfo.Progress.GetProgress() == 0)
		{
			DataHolder data = DataHolder.getSingleton();
			data.setLevel("3_block_1_color");
			LevelReader.Instance.loadLevelFromFile("3_block_1_color", false);
			// The first level is set in both DataHolder and LevelReader, and its map location to
			// 0, 0, before the cinematic screen opens.
			GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 0);

			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters["cinematicIndex"] = "1";
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Cinematic, false, parameters, "MainPlay");
		}
		else
		{
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, null, "MainPlay");
		}
	}

	public void UpdateFBStatus()
	{
		if (fbButton != null)
		{
			fbButton.UpdateConnectState(ScreenType.ST_MainMenu.ToString(), false);
		}
	}

	// The config (and its texts) has arrived: Play is accepted and the texts are shown again.
	public void GCSDownloadDone()
	{
		ShowLoadingIcon(false);
		gameObject.BroadcastMessage("Localize", SendMessageOptions.DontRequireReceiver);
	}

	public void ShowBurstlyBanner(bool show)
	{
		if (BurstlyManager.Instance == null)
		{
			return;
		}
		// Hiding always applies; showing needs a cached ad, otherwise this call only starts
		// loading one and shows nothing.
		if (!show)
		{
			BurstlyManager.Instance.ShowBannerAd(BurstlyZoneID.icon_banner, false);
		}
		else if (BurstlyManager.Instance.BannerAdIsCached(BurstlyZoneID.icon_banner))
		{
			BurstlyManager.Instance.ShowBannerAd(BurstlyZoneID.icon_banner, true);
		}
		else
		{
			BurstlyManager.Instance.LoadBannerAd(BurstlyZoneID.icon_banner);
		}
	}
}
