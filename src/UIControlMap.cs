/*
 * Shows the map: enabling creates the map world from its prefab when no MapManager exists, shows
 * it, may jump the view to a node and starts the iris reveal. Buttons are locked while the iris
 * runs; when it ends, at most one follow-up runs, in this order: the inbox, the store, the rate
 * prompt or the deep-link check. Disabling hides the map and unloading destroys it. Buttons act
 * only while this is the top screen, no transition runs and the map accepts touches.
 */
using System.Collections.Generic;
using UnityEngine;

// Map screen ("Map").
public class UIControlMap : UIControlBase
{
	public static UIControlMap Instance = null;

	private const string MAP_WORLD_PREFAB = "MapPrefabs/MapWorld";
	private const float LOOK_AT_DURATION = 1.0f;

	public UIElementInbox inbox;

	private bool showInbox = false;
	private bool showStore = false;

	private static Notify notify = null;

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
		inbox = (UIElementInbox)FindElement("PanelInBox", false);
	}

	public override void EnableUI(Dictionary<string, string> propertyList = null)
	{
		base.EnableUI(propertyList);
		if (World3DManager.Instance != null)
		{
			World3DManager.Instance.disableScene(World3DManager.SceneType.Title, false);
		}
		if (MapManager.Instance == null)
		{
			Instantiate(Resources.Load(MAP_WORLD_PREFAB));
		}
		MapManager.Instance.ShowMap(propertyList);

		// Only the presence of the keys counts; their values are ignored.
		showInbox = propertyList != null && propertyList.ContainsKey("ShowInbox");
		showStore = propertyList != null && propertyList.ContainsKey("ShowStore");
		if (propertyList != null && propertyList.ContainsKey("NodeLocation"))
		{
			// A duration of 0 jumps straight to the node, while SetLookAtLocation pans over
			// LOOK_AT_DURATION.
			MapManager.Instance.LookAtNode(propertyList["NodeLocation"], 0f);
		}
		if (MusicManager.Instance != null)
		{
			MusicManager.Instance.goMenuTheme();
		}
		if (inbox != null)
		{
			inbox.UpdateMessageNumber();
		}

		// The title (and the level screens) close the iris before coming here.
		isInTransition = true;
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Reveal, gameObject, "OnIrisFinished");
	}

	public override void DisableUI()
	{
		base.DisableUI();
		if (MapManager.Instance != null)
		{
			MapManager.Instance.HideMap();
		}
	}

	public override void UnloadUI()
	{
		base.UnloadUI();
		if (MapManager.Instance != null)
		{
			Destroy(MapManager.Instance.gameObject);
		}
	}

	public void OnIrisFinished()
	{
		// Cleared first, because the inbox and store calls below go through canPress and would be
		// refused during a transition.
		isInTransition = false;
		if (showInbox)
		{
			showInbox = false;
			ObBtnInBox();
		}
		else if (showStore)
		{
			showStore = false;
			OnBtnStore();
		}
		else if (PlayerPrefs.GetInt("LEVELS_PLAYED") >= 3 && !PlayerPrefs.HasKey("RATE_THIS_NEVER") && !PlayerPrefs.HasKey("RATE_THIS_LATER"))
		{
			// Reached after three or more played levels when neither rate choice is saved; with
			// two levels played, or either key present, the deep-link check runs instead.
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_RateThisApp, true, null, "MapRate");
		}
		else
		{
			AppController.CheckDeepLinking(ScreenType.ST_Map);
		}
	}

	public void SetLookAtLocation(string node)
	{
		MapManager.Instance.LookAtNode(node, LOOK_AT_DURATION);
	}

	private bool canPress()
	{
		return !isInTransition && UIManagerMS.Instance.CurrentScreen == this && MapManager.Instance.CanAcceptTouch;
	}

	public void ObBtnInBox()
	{
		if (canPress())
		{
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Messages, true, null, "MapInBox");
		}
	}

	public void OnBtnStore()
	{
		if (canPress())
		{
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Store, true, null, "MapStore");
		}
	}

	public void OnBtnEnergy()
	{
		if (canPress())
		{
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Energy, true, null, "MapEnergy");
		}
	}

	// Back leaves the map for the title screen.
	public override bool OnBtnClose()
	{
		// canPress is checked first, so a refused press never reaches the base close.
		if (!canPress() || !base.OnBtnClose())
		{
			return false;
		}
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_MainMenu, false, null, "MapExit");
		return true;
	}

	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		base.OnPoppedToTop(prevTopType);
		if (inbox != null)
		{
			// The count is refreshed whenever a screen above is popped back to this one.
			inbox.UpdateMessageNumber();
		}
	}

	public override void OnStacked(ScreenType newTopType)
	{
	}

	public override void OnToBePoppedToTop(ScreenType prevTopType)
	{
	}

	public override void OnEscapeButtonClickedHigh()
	{
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled)
		{
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}

	public override void OnEscapeButtonClickedLow()
	{
	}
}
