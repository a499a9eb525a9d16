/*
 * Runs a letter level node on the map. Tapping an unlocked node loads the letter's scene prefabs,
 * flies the letter to an anchor in front of the map camera and opens the letters screen. Closing
 * runs through flyBackToMap, then, for non-dog letters, a dark mask tween that calls back
 * OnHideDarkMaskFinished, then the return flight and CloseAnimationFinished.
 * MapManager.CanAcceptTouch is cleared when a letter opens and set again only at the end of the
 * close. isDog is set while loading the prefabs and chooses the anchor, the mask and the photo
 * handling.
 */
using System;
using System.Collections.Generic;

public class LetterNode : MapNode
{
	public UnityEngine.Renderer PhotoRendererRef;
	public UnityEngine.GameObject LetterModel;
	public LetterAnimation letterAnimation;
	public UnityEngine.GameObject frameModel;
	private UnityEngine.Quaternion originOrientation;
	private bool isDog;
	public UnityEngine.MeshRenderer[] LetterContentRenderers;
	private DogLetterHelper dogHelper;
	private bool isFlyingBack;

	private static Notify notify = null;

	private void Awake ()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
	}
	
	protected override void Start ()
	{
		// Replaces the base Start. It registers with MapManager's input manager and records the
		// letter's starting pose, which the close flight returns to.
		inputManager = MapManager.Instance.inputManager;
		if (inputManager != null)
		{
			inputManager.registerHandler(this);
		}
		if ((bool)letterAnimation)
		{
			originPos = letterAnimation.transform.position;
			originScale = letterAnimation.transform.localScale;
			originOrientation = letterAnimation.transform.rotation;
		}
		// Letter content stays hidden until the letter opens.
		UnityEngine.MeshRenderer[] letterContentRenderers = LetterContentRenderers;
		for (int i = 0; i < letterContentRenderers.Length; i++)
		{
			UnityEngine.MeshRenderer meshRenderer = letterContentRenderers[i];
			meshRenderer.enabled = false;
		}
	}
	
	public void flyBackToMap ()
	{
		// isFlyingBack stops ShowDarkMask from raising the mask during the close. Dog letters have
		// no mask, so they go straight to the return flight.
		isFlyingBack = true;
		if (isDog)
		{
			OnHideDarkMaskFinished();
		}
		else
		{
			HideDarkMask();
		}
	}
	
	public void showHidePhoto (bool show)
	{
		// Dog letters have no photo to show or hide.
		if (!isDog)
		{
			if (show)
			{
				letterAnimation.PlaySubAnimation("ShowPicture");
				if (Fabric.EventManager.Instance != null)
				{
					Fabric.EventManager.Instance.PostEvent("Letter/Open");
				}
			}
			else
			{
				letterAnimation.PlaySubAnimation("HidePicture");
				if (Fabric.EventManager.Instance != null)
				{
					Fabric.EventManager.Instance.PostEvent("Letter/Close");
				}
			}
		}
	}
	
	public override void released ()
	{
		// Taps are ignored while another letter is open or while the node is locked.
		if (!MapManager.Instance.CanAcceptTouch)
		{
			return;
		}
		if (isNodeLocked)
		{
			return;
		}
		MapManager.Instance.CanAcceptTouch = false;
		GameData.Instance.CurrentPlayingLevelLocation = mapLocation;
		// The prefabs must load before the anchor is picked, because loading sets isDog.
		UnityEngine.GameObject root = World3DManager.Instance.enableScene(World3DManager.SceneType.Letter, false);
		_loadLetterRenderScenePrefabs(root);
		UnityEngine.Camera cameraInMap = MapManager.Instance.CameraInMap;
		UnityEngine.Transform anchor = null;
		if (isDog)
		{
			anchor = cameraInMap.transform.FindChild("DogLetterNode_Root");
		}
		else
		{
			anchor = cameraInMap.transform.FindChild("CousinsLetterNode_Root");
		}
		UnityEngine.Vector3 localScale = base.transform.localScale;
		// The target scale is the anchor scale divided by this node's scale, per axis. Anchor
		// scale 2 on a node scaled 0.5 gives 4.
		UnityEngine.Vector3 targetScale = new UnityEngine.Vector3(anchor.localScale.x / localScale.x, anchor.localScale.y / localScale.y, anchor.localScale.z / localScale.z);
		UnityEngine.Vector3 targetPosition = anchor.position;
		if (SystemManager.Instance.GetDeviceGeneration() == DeviceGeneration.iPhone5)
		{
			targetPosition += new UnityEngine.Vector3(0f, -0.1f, 0.1f);
		}
		// A letter at the player's current progress plays Open; an earlier letter plays Reopen.
		if (mapLocation.GetProgress() == GameData.Instance.PlayerInfo.Progress.GetProgress())
		{
			letterAnimation.PlayAnimationTo(targetPosition, targetScale, anchor.rotation, "Open", OpenAnimationFinished);
		}
		else
		{
			letterAnimation.PlayAnimationTo(targetPosition, targetScale, anchor.rotation, "Reopen", OpenAnimationFinished);
		}
		UnityEngine.MeshRenderer[] letterContentRenderers = LetterContentRenderers;
		for (int i = 0; i < letterContentRenderers.Length; i++)
		{
			UnityEngine.MeshRenderer meshRenderer = letterContentRenderers[i];
			meshRenderer.enabled = true;
		}
		if (Fabric.EventManager.Instance != null)
		{
			Fabric.EventManager.Instance.PostEvent("Letter/Open");
		}
		MapManager.Instance.LetterOpened();
	}
	
	public override void pressed (bool isPressed)
	{
		if (isPressed)
		{
			Fabric.EventManager eventManager = Fabric.EventManager.Instance;
			if (eventManager != null)
			{
				eventManager.PostEvent("UI/Button/Press");
			}
		}
		else
		{
			Fabric.EventManager eventManager = Fabric.EventManager.Instance;
			if (eventManager != null)
			{
				eventManager.PostEvent("UI/Button/Release");
			}
		}
	}
	
	private void _loadLetterRenderScenePrefabs (UnityEngine.GameObject root)
	{
		// The level name holds the letter family and number separated by an underscore, so
		// Cousins_01 loads the content prefab LetterPrefabs/Letter_Cousins_01. Only a dog prefix
		// sets isDog. Any other unknown prefix falls back to the dog base prefab without setting
		// isDog.
		string[] nameParts = mLevelName.Split('_');
		string path = string.Empty;
		if (nameParts[0].ToLower() == "dog")
		{
			isDog = true;
			path = "LetterPrefabs/Letter_Dog_Base";
		}
		else if (nameParts[0].ToLower() == "cousins")
		{
			path = "LetterPrefabs/Letter_Cousins_Base";
		}
		else
		{
			path = "LetterPrefabs/Letter_Dog_Base";
		}
		UnityEngine.GameObject letterContent = null;
		// A missing prefab or a name with no underscore throws inside this block. The error is
		// logged and the rest of the setup is skipped, and letterContent stays null if the content
		// was not created.
		try
		{
			UnityEngine.GameObject letterBase = (UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(path)) as UnityEngine.GameObject);
			letterBase.transform.parent = root.transform;
			letterBase.SetActive(true);
			letterContent = (UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("LetterPrefabs/Letter_" + nameParts[0] + "_" + nameParts[1])) as UnityEngine.GameObject);
			letterContent.transform.parent = root.transform;
			letterContent.SetActive(true);
			// French, and the German first cousins letter, get fixed font sizes on every
			// SysFontText in the content.
			if (TextManager.Instance.CurrentLanguage == Language.FRENCH_NTSC || TextManager.Instance.CurrentLanguage == Language.FRENCH_PAL)
			{
				foreach (SysFontText sysFontText in letterContent.transform.GetComponentsInChildren<SysFontText>())
				{
					sysFontText.FontSize = 20;
				}
			}
			if (TextManager.Instance.CurrentLanguage == Language.GERMAN && nameParts[0].ToLower() == "cousins" && nameParts[1] == "01")
			{
				foreach (SysFontText sysFontText in letterContent.transform.GetComponentsInChildren<SysFontText>())
				{
					sysFontText.FontSize = 19;
				}
			}
			dogHelper = (letterBase.GetComponent(typeof(DogLetterHelper)) as DogLetterHelper);
			if ((bool)dogHelper)
			{
				// The helper fades over the same time as the flight.
				dogHelper.fade(true, letterAnimation.AnimationDuration);
			}
		}
		catch (Exception ex)
		{
			notify.Error(ex.Message);
		}
		// Dog letters hide the photo. Other letters copy the texture from the content's
		// LetterPhotoReference when one is present.
		if (isDog)
		{
			PhotoRendererRef.enabled = false;
		}
		else if (letterContent != null)
		{
			LetterPhotoReference photoReference = (letterContent.GetComponent(typeof(LetterPhotoReference)) as LetterPhotoReference);
			if (photoReference != null)
			{
				PhotoRendererRef.material.mainTexture = photoReference.Photo;
			}
		}
	}
	
	public void ShowDarkMask ()
	{
		if (!isDog && !isFlyingBack)
		{
			UnityEngine.GameObject darkMaskAfterLetter = MapManager.Instance.darkMaskAfterLetter;
			if (!darkMaskAfterLetter.activeSelf)
			{
				darkMaskAfterLetter.SetActive(true);
			}
			// The shared mask is parented to tweenTarget with a fixed local offset and tilt before
			// it fades in.
			darkMaskAfterLetter.transform.parent = tweenTarget.transform;
			darkMaskAfterLetter.transform.localPosition = new UnityEngine.Vector3(0f, 0.2f, -0.1f);
			darkMaskAfterLetter.transform.localEulerAngles = new UnityEngine.Vector3(80f, 0f, 0f);
			MapManager.Instance.TweenDarkMask(true, null, string.Empty);
		}
	}
	
	public void OnHideDarkMaskFinished ()
	{
		MapManager.Instance.darkMaskAfterLetter.SetActive(false);
		// The letters screen is told first. The letter then flies back to the pose recorded in
		// Start, with the orientation taken again by PlayUnlockAnimation if that ran.
		UIControlBase currentScreen = UIManagerMS.Instance.CurrentScreen;
		if (currentScreen != null && currentScreen.ScreenType == ScreenType.ST_Letters)
		{
			((UIControlLetter)currentScreen).OnHideDarkMaskFinished();
		}
		letterAnimation.PlayAnimationTo(originPos, originScale, originOrientation, "Close", CloseAnimationFinished);
		if (Fabric.EventManager.Instance != null)
		{
			Fabric.EventManager.Instance.PostEvent("Letter/Close");
		}
		if ((bool)dogHelper)
		{
			dogHelper.fade(false, letterAnimation.AnimationDuration);
		}
	}
	
	public void HideDarkMask ()
	{
		// The mask is reparented to MapManager before it fades out. The tween names
		// OnHideDarkMaskFinished on this node for when it finishes.
		MapManager.Instance.darkMaskAfterLetter.transform.parent = MapManager.Instance.transform;
		MapManager.Instance.TweenDarkMask(false, this, "OnHideDarkMaskFinished");
	}
	
	public void OpenAnimationFinished ()
	{
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		if (isDog)
		{
			dictionary.Add("isDogLetter", "1");
		}
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Letters, false, dictionary, string.Empty);
		// The playing location is set again after the screen change.
		GameData.Instance.CurrentPlayingLevelLocation = mapLocation;
	}
	
	public void CloseAnimationFinished ()
	{
		World3DManager.Instance.disableScene(World3DManager.SceneType.Letter, false);
		MapManager.Instance.LetterClosed();
		isFlyingBack = false;
		// Progress advances only when this letter is at or beyond the player's progress. With
		// progress 5, a letter at 5 sets progress and tries to unlock the next level, while a
		// letter at 3 changes nothing.
		if (GameData.Instance.PlayerInfo.Progress.GetProgress() <= GameData.Instance.CurrentPlayingLevelLocation.GetProgress())
		{
			GameData.Instance.PlayerInfo.Progress = GameData.Instance.CurrentPlayingLevelLocation;
			if (GameData.Instance.UnlockNextLevel())
			{
				MapManager.Instance.PlayUnlockLevelAnimation();
			}
		}
		UnityEngine.MeshRenderer[] letterContentRenderers = LetterContentRenderers;
		for (int i = 0; i < letterContentRenderers.Length; i++)
		{
			UnityEngine.MeshRenderer meshRenderer = letterContentRenderers[i];
			meshRenderer.enabled = false;
		}
		// Touch is restored last, after the scene is disabled and progress is handled.
		MapManager.Instance.CanAcceptTouch = true;
	}

	public override bool Locked
	{
		get
		{
			return base.Locked;
		}
		set
		{
			// Setting this also shows or hides the model and turns its BoxCollider on or off, so a
			// locked node cannot be hit. The animation component is looked up if none is assigned.
			isNodeLocked = value;
			if (!isNodeLocked)
			{
				LetterModel.SetActive(true);
				if (letterAnimation == null)
				{
					letterAnimation = base.transform.GetComponentInChildren<LetterAnimation>();
				}
				letterAnimation.PlaySubAnimation("Idle2", true);
				base.transform.GetComponent<UnityEngine.BoxCollider>().enabled = true;
			}
			else
			{
				LetterModel.SetActive(false);
				base.transform.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			}
		}
	}

	public override LevelType LevelType
	{
		get
		{
			return base.LevelType;
		}
		set
		{
			levelType = value;
		}
	}
	
	public override void PlayUnlockAnimation ()
	{
		// Locked = false starts Idle2, which the Idle play below replaces.
		Locked = false;
		MapManager.Instance.unlockParticle.transform.position = base.transform.position;
		MapManager.Instance.unlockParticle.Play();
		UnityEngine.MeshRenderer meshRenderer = frameModel.GetComponent(typeof(UnityEngine.MeshRenderer)) as UnityEngine.MeshRenderer;
		meshRenderer.material.mainTexture = UnityEngine.Resources.Load("Textures/ms_level_node_wood_unlocked") as UnityEngine.Texture;
		LetterModel.SetActive(true);
		letterAnimation.PlaySubAnimation("Idle", true);
		NotifyCameraIsRotating();
		// The orientation is taken again after the letter turns to face the camera, so the close
		// flight returns to this facing.
		originOrientation = letterAnimation.transform.rotation;
		UITransitionSlideAndScaleSelf uITransitionSlideAndScaleSelf = base.transform.GetComponentInChildren<UITransitionSlideAndScaleSelf>();
		// endScale is set to the current scale before the transition plays.
		uITransitionSlideAndScaleSelf.endScale = uITransitionSlideAndScaleSelf.transform.localScale;
		uITransitionSlideAndScaleSelf.Play(true, this, "UnlockAnimationFinished");
	}
	
	public override void UnlockAnimationFinished ()
	{
		MapManager.Instance.NodeUnlockedAnimationFinished();
	}
	
	public override void NotifyCameraIsRotating ()
	{
		// The letter turns opposite the camera's forward, so its front faces the camera.
		letterAnimation.transform.forward = -1f * MapManager.Instance.CameraInMap.transform.forward;
	}
	
	public override void GetBatchableGameObjects (ref System.Collections.Generic.List<UnityEngine.GameObject> woodObjects, ref System.Collections.Generic.List<UnityEngine.GameObject> starObjects)
	{
		base.GetBatchableGameObjects(ref woodObjects, ref starObjects);
		// The frame model joins the wood batch on top of the base node's objects.
		woodObjects.Add(frameModel);
	}
}
