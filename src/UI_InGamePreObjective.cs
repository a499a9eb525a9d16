/*
 * Shows the pre-level objective overlay: a shade fade, a panel for the level's crate, order or
 * recipe goal with its turn count, and grown powerup icons that fly onto the board. controllerInit
 * and setGrownPowerups must run before kickoff, which starts a timeline that Update drives from
 * timeSinceLevelLoad and per-frame deltas. At 1.25 seconds the slam particles are prepared and the
 * game manager is told objectives have started; at 3 seconds end(false) reverses the fade, slams
 * the particles and slides the panel out. The overlay deactivates and re-enables controls once
 * both the fade-out and the last slam callback have finished, and a present delays
 * preObjectiveComplete until this screen returns to the top.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_InGamePreObjective : UIElementBase
{
	#region Inspector Properties
	public UISprite shade;
	public UIPanel shadePanel;
	public UISprite[] grownPowerupIcons;
	public Vector3[] originalPowerupPositions;
	public Transform crateTransform;
	public Transform orderTransform;
	public Transform recipeTransform;
	public Transform matchesTransform;
	public UILabel matchesLabel;
	public string defaultGrownIconName;
	public string[] grownIconNames;
	public Transform animatedHandle;
	public AnimationCurve introCurve;
	public AnimationCurve outroCurve;
	public GameObject presentPrefab;
	public UISysFontLabel title;
	#endregion

	#region Private Variables
	private UIControlInGame uiControlInGame;
	private GameManager gameManager;
	/// <summary>
	/// Null until setGrownPowerups runs on the non-beta path; while null, no slam particles are
	/// prepared.
	/// </summary>
	private bool[] enabledGrown;
	private bool sizeSet;
	private bool forward;
	private float startTime;
	private bool fadeColorSet;
	private bool objectivesShown;
	private bool started;
	/// <summary>
	/// Set when the fade-out ends while slams are still flying, so the last slamComplete does the
	/// deactivation instead.
	/// </summary>
	private bool requestingOff;
	private Vector3 originalGrownIconSize = Vector3.one;
	/// <summary>
	/// Elapsed seconds of the shade fade, with -1 meaning idle; animT and slamT below use the same
	/// convention.
	/// </summary>
	private float fadeT = -1f;
	private float animT = -1f;
	private Color fadeStart = new Color(0f, 0f, 0f, 0f);
	/// <summary>
	/// Replaced once by the shade sprite's own color in the first controllerInit, so the fade ends
	/// at the prefab's tint.
	/// </summary>
	private Color fadeEnd = new Color(0f, 0f, 0f, 1f);
	/// <summary>
	/// Empty means no present; otherwise end opens it and OnPoppedToTop finishes the sequence.
	/// </summary>
	private string presentID = string.Empty;
	private OnDemandPowerupTypes.Type onDemandType = OnDemandPowerupTypes.Type.NONE;
	private float slamT = -1f;
	/// <summary>
	/// Slams still in flight; slamComplete pops one per callback and the overlay waits for the list
	/// to empty before deactivating.
	/// </summary>
	private List<SlamParticleGrown> slamParticles = new List<SlamParticleGrown>();
	#endregion

	#region Constants
	private const float FADE_DURATION = 1f;
	private const float ANIMATION_DURATION = 0.5f;
	private const float OFFSCREEN_DELTA = 950f;
	private const float OBJECTIVE_DELAY = 0.75f;
	private const float STAY_DURATION = 2.5f;
	private const float SLAM_FLOAT_START = 1.25f;
	#endregion

	#region P31 Framework
	private static Notify notify = null;
	protected override void Awake()
	{
		if (notify == null) 
		{
			notify = new Notify(this.GetType().Name);
		}

		base.Awake();
	}

	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		base.OnPoppedToTop(prevTopType);
		// Only acts when end opened a present, and clears presentID so a later pop back to top
		// does not repeat the refresh and completion.
		if (presentID != string.Empty)
		{
			uiControlInGame.powerupUI.GetComponentInChildren<Widget_Presenter>().present(true, -1f);
			uiControlInGame.refreshPowerups(onDemandType);
			gameManager.preObjectiveComplete();
			presentID = string.Empty;
		}
	}
	#endregion

	#region Public Methods
	public void controllerInit(GameManager gameManager, string presentID)
	{
		if (!fadeColorSet)
		{
			// Captured only on the first call so later calls don't pick up a color the fade left
			// on the shade.
			fadeEnd = shade.color;
			fadeColorSet = true;
		}
		this.gameManager = gameManager;
		this.presentID = presentID;
	}

	public void setGrownPowerups(bool[] enabledGrownPowerups)
	{
		// In the geo beta build every grown icon is hidden and enabledGrown is not updated.
		if (AppController.IsGeoBeta())
		{
			for (int i = 0; i < grownPowerupIcons.Length; i++)
			{
				if (grownPowerupIcons[i])
				{
					NGUITools.SetActive(grownPowerupIcons[i].gameObject, false);
				}
			}
			return;
		}

		// The first call records icon 0's scale and every icon's world position as the rest
		// layout; later calls put the icons back there before reuse.
		if (!sizeSet)
		{
			sizeSet = true;
			originalGrownIconSize = grownPowerupIcons[0].transform.localScale;
			originalPowerupPositions = new Vector3[grownPowerupIcons.Length];
			for (int i = 0; i < originalPowerupPositions.Length; i++)
			{
				originalPowerupPositions[i] = grownPowerupIcons[i].cachedTransform.position;
			}
		}
		else
		{
			for (int i = 0; i < originalPowerupPositions.Length; i++)
			{
				grownPowerupIcons[i].cachedTransform.position = originalPowerupPositions[i];
			}
		}

		enabledGrown = enabledGrownPowerups;
		// Icons and grownIconNames are indexed by the flag array's indices, so neither may be
		// shorter than it; icons past its end are left as they were.
		for (int i = 0; i < enabledGrownPowerups.Length; i++)
		{
			grownPowerupIcons[i].transform.localScale = originalGrownIconSize;
			if (enabledGrownPowerups[i])
			{
				grownPowerupIcons[i].spriteName = grownIconNames[i];
			}
			else
			{
				grownPowerupIcons[i].spriteName = defaultGrownIconName;
			}
			NGUITools.SetActive(grownPowerupIcons[i].gameObject, enabledGrownPowerups[i]);
		}
	}

	public void kickoff(UIControlInGame controlInGame)
	{
		uiControlInGame = controlInGame;
		// Time base for the 1.25 s objective start and the 3 s automatic end checked in Update.
		startTime = Time.timeSinceLevelLoad;
		slamT = 0f;
		objectivesShown = false;
		started = true;
		forward = true;

		NGUITools.SetActive(transform.gameObject, true);
		NGUITools.SetActive(crateTransform.gameObject, false);
		NGUITools.SetActive(orderTransform.gameObject, false);
		NGUITools.SetActive(recipeTransform.gameObject, false);

		// Only the goal panel matching the level type is shown; any other type leaves all three
		// hidden.
		switch (LevelReader.Instance.getCurrentLevelType(true))
		{
			case LevelType.CRATE:
				NGUITools.SetActive(crateTransform.gameObject, true);
			break;
			case LevelType.ORDER:
				NGUITools.SetActive(orderTransform.gameObject, true);
			break;
			case LevelType.RECIPE:
				NGUITools.SetActive(recipeTransform.gameObject, true);
			break;
		}

		bool allowOverrides = gameManager.AllowGCSOverrides;
		int turns = LevelReader.Instance.getNumTurns(allowOverrides);
		matchesLabel.text = turns + string.Empty;
		NGUITools.SetActive(matchesTransform.gameObject, turns > 0);
		if (title)
		{
			title.Text = TextManager.Instance.getStringWithParams(controller.GetUIIdentifier(), "PRE_LEVEL_TITLE", GameData.Instance.getCurrentLevelIndex());
		}

		// Instant fade in: fadeT starts at 1, so the next _updateFade lands the shade on fadeEnd
		// and stops the timer.
		kickoffFade(true, true);
		// animT is not started here, so the panel appears at its rest position without running the
		// intro curve.
		animatedHandle.localPosition = Vector3.zero;
	}

	public void end(bool instant)
	{
		// Instant skips the fade, slams, present and preObjectiveComplete, only parking the panel
		// off screen to the right and hiding the shade.
		if (instant)
		{
			animatedHandle.localPosition = Vector3.right * OFFSCREEN_DELTA;
			NGUITools.SetActive(shadePanel.gameObject, false);
		}
		else
		{
			forward = false;
			// forward must already be false so _updateFade runs the fade backwards; this call also
			// releases the slams.
			kickoffFade(false, false);
			animT = 0f;
			// With a present, preObjectiveComplete is deferred to OnPoppedToTop; the present gets
			// a -1,-1 map location and its on-demand type is kept for the powerup refresh there.
			if (presentID != string.Empty)
			{
				GameObject presentObject = (GameObject)Instantiate(presentPrefab);
				MapPresent present = presentObject.GetComponent<MapPresent>();
				MapLocation location = new MapLocation(-1, -1);
				present.init(location, presentID, null);
				onDemandType = present.getOnDemandType();
				present.open();
			}
			else
			{
				gameManager.preObjectiveComplete();
			}
		}
	}

	public void slamComplete(int type)
	{
		// Removes the last entry rather than the one that finished, since only the count matters;
		// type is the icon index given in prepareSlam, cast back to the grown powerup type.
		if (slamParticles.Count > 0)
		{
			slamParticles.RemoveAt(slamParticles.Count - 1);
			// Completes the deactivation deferred by _updateFade when the fade-out finished before
			// the last slam.
			if (slamParticles.Count <= 0 && requestingOff)
			{
				NGUITools.SetActive(transform.gameObject, false);
				gameManager.enableControls(true);
				requestingOff = false;
			}
			gameManager.setGrownActive((GrownPowerupTypes.Type)type);
		}
	}
	#endregion

	#region Private Methods
	private void Update()
	{
		_updateTitle(Time.deltaTime);
		_updateFade(Time.deltaTime);
		_updateObjectives(Time.deltaTime);

		// Fires once per kickoff, and also waits for kickoff to have set uiControlInGame.
		if (!objectivesShown && Time.timeSinceLevelLoad - startTime > SLAM_FLOAT_START && uiControlInGame)
		{
			objectivesShown = true;
			gameManager.preObjectiveStart();
		}

		// started limits the automatic end to once per kickoff.
		if (started && Time.timeSinceLevelLoad - startTime > 3f)
		{
			started = false;
			end(false);
		}
	}

	private void _updateTitle(float deltaTime)
	{
		if (animT >= 0f)
		{
			animT += deltaTime;
			float interp = Mathf.Clamp(animT / ANIMATION_DURATION, 0f, 1f);
			Vector3 pos = Vector3.zero;
			// Outro moves right by outroCurve(interp) times 950; the intro branch reads introCurve
			// backwards and offsets to the left.
			if (!forward)
			{
				pos.x = outroCurve.Evaluate(interp) * OFFSCREEN_DELTA;
			}
			else
			{
				pos.x = introCurve.Evaluate(1f - interp) * OFFSCREEN_DELTA * -1f;
			}
			animatedHandle.localPosition = pos;
			if (animT >= ANIMATION_DURATION)
			{
				// Stops after the frame that reaches the full duration; interp was already clamped
				// to 1 for that frame.
				animT = -1f;
			}
		}
	}

	private void _updateFade(float deltaTime)
	{
		if (fadeT >= 0f)
		{
			fadeT += deltaTime;
			// Color.Lerp clamps its factor, so overshooting the duration still lands exactly on
			// the end color.
			Color fadeColor = Color.Lerp(fadeStart, fadeEnd, fadeT / FADE_DURATION);
			if (!forward)
			{
				// The backward pass runs fadeT from 0 up again but lerps from fadeEnd to
				// fadeStart.
				fadeColor = Color.Lerp(fadeEnd, fadeStart, fadeT / FADE_DURATION);
			}
			shade.color = fadeColor;

			if (fadeT >= FADE_DURATION)
			{
				fadeT = -1f;
				// After the fade-out the overlay is hidden now, or by slamComplete if slams are
				// still flying.
				if (!forward)
				{
					NGUITools.SetActive(shadePanel.gameObject, false);
					gameManager.shimmer();
					if (slamParticles.Count > 0)
					{
						requestingOff = true;
					}
					else
					{
						NGUITools.SetActive(transform.gameObject, false);
						gameManager.enableControls(true);
					}
				}
			}
		}
	}

	private void _updateObjectives(float deltaTime)
	{
		if (slamT >= 0f)
		{
			slamT += deltaTime;
			if (slamT >= SLAM_FLOAT_START)
			{
				if (enabledGrown != null)
				{
					// Delays follow enabled order, not slot order: flags {true,false,true} give
					// slots 0 and 2 delay indices 0 and 1.
					int delayIndex = 0;
					for (int i = 0; i < enabledGrown.Length; i++)
					{
						if (enabledGrown[i])
						{
							Vector3 toPos = gameManager.getGrownPosition((GrownPowerupTypes.Type)i);
							prepareSlam(i, delayIndex, toPos);
							delayIndex++;
						}
					}
				}
				slamT = -1f;
			}
		}
	}

	private void kickoffFade(bool fadeIn, bool instant = false)
	{
		NGUITools.SetActive(shadePanel.gameObject, true);
		// A fade cut off mid-way is mirrored: forward fadeT 0.3 becomes 0.7 on the way back, so
		// the reversed lerp starts from the current shade color.
		if (instant)
		{
			fadeT = 1f;
		}
		else if (fadeT != -1f)
		{
			fadeT = 1f - fadeT;
		}
		else
		{
			fadeT = 0f;
		}

		// Every fade-out also releases the prepared slams.
		if (!fadeIn)
		{
			slamIntoGrid();
		}
	}

	private void prepareSlam(int index, int delayIndex, Vector3 toPos)
	{
		// A pooled group is placed at the icon and played; only groups carrying SlamParticleGrown
		// are tracked and later call slamComplete with this index.
		ParticleGroupPrime group = gameManager.getParticlePool().getParticleGroupUsingName("UI_GrownSlamGroup");
		group.setPosition(grownPowerupIcons[index].cachedTransform.position);
		group.play(-1, -1);

		SlamParticleGrown slam = group.GetComponent<SlamParticleGrown>();
		if (slam)
		{
			// Flies from the icon's recorded rest position to toPos, staggered by delayIndex.
			slam.setAnimation(originalPowerupPositions[index], toPos, delayIndex, slamComplete, index, grownPowerupIcons[index].cachedTransform, Camera.main, false, true);
			slamParticles.Add(slam);
		}
	}

	private void slamIntoGrid()
	{
		// Releases all prepared slams together; the stagger comes from the delay index each one
		// was given.
		for (int i = 0; i < slamParticles.Count; i++)
		{
			slamParticles[i].slam();
		}
	}
	#endregion
}
