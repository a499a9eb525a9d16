/*
 * open() plays "Open" on the box. After openDuration seconds of frames, Update fills the screen's
 * icons with the present's powerup and places them at the icon anchors through presentCamera. Only
 * after that can dismiss collect the present and destroy its object.
 */
using UnityEngine;

// The present's 3D box.
public class MapPresentCharacter : MonoBehaviour
{
	public Transform iconCenter;
	public Transform iconUpperLeft;
	public float openDuration = 1.0f;

	private SubAnimator subAnimator;
	private MapPresent present;
	private UIControlPresentBase screen;
	private Camera presentCamera;
	/// <summary>
	/// -1 means no opening is running, so Update does nothing.
	/// </summary>
	private float openT = -1.0f;
	private bool opened = false;
	private bool dismissed = false;

	private void Awake()
	{
		subAnimator = GetComponentInChildren<SubAnimator>();
	}

	private void Start()
	{
		if (subAnimator != null && SystemManager.PlayMapPresentIdle())
		{
			subAnimator.play("Idle", true, true);
		}
	}

	public void open(MapPresent present, UIControlPresentBase screen, Camera presentCamera)
	{
		this.present = present;
		this.screen = screen;
		this.presentCamera = presentCamera;
		opened = false;
		dismissed = false;
		openT = 0.0f;
		if (subAnimator != null)
		{
			subAnimator.play("Open", false, false);
		}
	}

	private void Update()
	{
		if (openT < 0.0f)
		{
			return;
		}
		openT += Time.deltaTime;
		if (openT >= openDuration)
		{
			openT = -1.0f;
			opened = true;
			UI_PresentIcons icons = screen.presentIcons;
			icons.setPowerup(present.IconName, present.TextKey, present.getGrownType(), present.getOnDemandType());
			// A missing anchor falls back to the box's own transform.
			icons.setupIcon(iconCenter != null ? iconCenter : transform, iconUpperLeft != null ? iconUpperLeft : transform, presentCamera);
		}
	}

	public bool canDismiss()
	{
		return opened && !dismissed;
	}

	public void dismiss()
	{
		if (!canDismiss())
		{
			return;
		}
		// This is set before collecting, so a second dismiss returns early.
		dismissed = true;
		present.collect();
		Destroy(present.gameObject);
	}
}
