using UnityEngine;

/// <summary>
/// Manages the 3d world of the title screen inside the World3DGameObject. 
/// </summary>
public class TitleWorldManager : World3DMember
{
	// Datamembers ///////////////////
	Transform player;
	public Camera titleCamera;
	
	// Positions we need to lock player to
	public Transform PlayerPlacementReference;
	
	public Animation rotatingAnimation;
	public Animation treeAnimation;
	public SimpleScrollLoop[] clouds;
	
	///////////////////////////////// Methods ////////////////////////////////

	/// <summary>
	/// Called when the prefabs have loaded
	/// </summary>
	override public void onPrefabsLoaded()
	{		
		// Grab references to all the prefabs -->
		
		// Grab player
		Player p = this.gameObject.transform.parent.gameObject.GetComponentInChildren<Player>();		
		// A Player must exist under this object's parent, or this throws.
		player = p.gameObject.transform;
		
		// Update copies the same pose every frame, so the reference transform decides where the
		// player stands.
		player.position = PlayerPlacementReference.position;
		player.rotation = PlayerPlacementReference.rotation;
		player.localScale = PlayerPlacementReference.localScale;		
		
		// Set up player in main menu mode
		p.setMainMenu("TitleIdle");
		
		// Give the player's slightfollow object what it needs (which is the player's head bone as looking target)
		SlightFollow sf = this.GetComponentInChildren<SlightFollow>();
		if (sf != null)
		{
			sf.setup(p.lookAtMeTransform, true);
		}
		
		// Add our camera for message events
		InputManager inputMngr = (InputManager)GameObject.FindObjectOfType(typeof(InputManager));
		// The title camera is registered so input raycasts through it, and OnDestroy removes it.
		// Both steps do nothing when no InputManager exists.
		if(inputMngr)
			inputMngr.addCamera(titleCamera);
	}
	
	public void PauseAnimationInTitle()
	{
		if (rotatingAnimation != null)
		{
			rotatingAnimation.Stop();
		}
		
		if (treeAnimation != null)
		{
			treeAnimation.Stop();
		}
		
		// Disabling the cloud scripts halts their Update while keeping their progress, so resuming
		// continues from the same point.
		for (int i = 0; i < clouds.Length; i ++)
		{
			clouds[i].enabled = false;
		}
	}
	
	// WorldManager is controlling what player's visibility
	public void ShowPlayer(bool shouldShowPlayer)
	{
		// player stays null until onPrefabsLoaded has run.
		if(player != null)
		{
			player.gameObject.SetActive(shouldShowPlayer);
		}
	}
	
	
	public void ResumeAnimationInTitle()
	{
		if (rotatingAnimation != null)
		{
			rotatingAnimation.Play();
		}
		
		if (treeAnimation != null)
		{
			treeAnimation.Play();
		}

		for (int i = 0; i < clouds.Length; i ++)
		{
			clouds[i].enabled = true;
		}
	}
	
	public void PlayAnimationInTitle()
	{
		if (rotatingAnimation != null)
		{
			// Setting time to 0 and sampling shows the first frame without starting playback. The
			// clip names must exist on these Animation components.
			rotatingAnimation["title_world_spin"].time = 0.0f;
			rotatingAnimation.Sample();
		}
		
		if (treeAnimation != null)
		{
			treeAnimation["title_trees"].time = 0.0f;
			treeAnimation.Sample();
		}
	}
	
	void OnDestroy()
	{
		InputManager inputMngr = (InputManager)GameObject.FindObjectOfType(typeof(InputManager));
		if(inputMngr)
			inputMngr.removeCamera(titleCamera);
	}
	
	// Update is called once per frame
	void Update() 
	{
		// player stays null until onPrefabsLoaded has run.
		if(player == null)
			return;
		
		//Keep player in correct position/orientation/scale
		player.position = PlayerPlacementReference.position;
		player.rotation = PlayerPlacementReference.rotation;
		player.localScale = PlayerPlacementReference.localScale;
	}
}
