/// <summary>
/// Drives a gate character on the map that opens the gating screen when tapped. Start registers it
/// for touch and plays an idle loop. A tap counts only on finger up of the captured finger, and
/// only while the player's progress sits at this gate's node. WalkAway or PigGetUpFinished moves
/// the gate aside for walkAwayDuration seconds. PlayDigAnim instead sinks it for digDuration
/// seconds while a shared dirt particle plays, then removes the gate and stops the particle.
/// </summary>
public class Gate : UnityEngine.MonoBehaviour, IInputHandler
{
	private InputManager inputManager;
	private MapLocation mapLocation;
	private string gateTicketStoreID;
	private SubAnimator subAnimator;
	private float walkAwayTimer;
	private bool isWalkingAway;
	private float digTimer;
	private bool isDigging;
	private float walkAwayDuration = 3f;
	private float digDuration = 2f;
	/// <summary>
	/// -2 means no finger is captured.
	/// </summary>
	private int fingerID = -2;
	
	bool IInputHandler.acceptFingerDown (int id, UnityEngine.Vector3 localPos)
	{
		if (fingerID == -2)
		{
			fingerID = id;
			pressed(true);
			return true;
		}
		return false;
	}
	
	bool IInputHandler.acceptFingerEntered (int id, UnityEngine.Vector3 localPos)
	{
		// A finger sliding onto the gate never captures it; only a direct press does.
		return false;
	}
	
	void IInputHandler.fingerStayed (int id, UnityEngine.Vector3 localPos)
	{
	}
	
	bool IInputHandler.releaseFingerLeft (int id)
	{
		if (fingerID == id)
		{
			fingerID = -2;
			pressed(false);
			return true;
		}
		return false;
	}
	
	void IInputHandler.fingerUp (int id, bool wasCancel)
	{
		if (fingerID == id)
		{
			pressed(false);
			released();
			fingerID = -2;
		}
	}
	
	void IInputHandler.fingerStolen (int id)
	{
		if (fingerID == id)
		{
			fingerID = -2;
			pressed(false);
		}
	}
	
	UnityEngine.GameObject IInputHandler.getGameObject ()
	{
		return base.gameObject;
	}
	
	int IInputHandler.getPriority ()
	{
		return 1;
	}
	
	bool IInputHandler.getEnabled ()
	{
		return base.enabled;
	}
	
	private void Start ()
	{
		inputManager = (UnityEngine.Object.FindObjectOfType(typeof(InputManager)) as InputManager);
		if (inputManager != null)
		{
			inputManager.registerHandler(this);
		}
		subAnimator = base.transform.GetComponent<SubAnimator>();
		subAnimator.play("Idle4", true, true);
	}
	
	public void released ()
	{
		MapLocation progress = GameData.Instance.PlayerInfo.Progress;
		// MapLocation must be set before a tap arrives. A gate away from the player's current node
		// ignores taps.
		if (progress.mapID == mapLocation.mapID && progress.nodeID == mapLocation.nodeID)
		{
			string levelName = MapManager.Instance.GetLevelIcon(mapLocation).LevelName;
			System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
			// The gating screen receives the ticket store ID under this key, together with the
			// level name of this node's icon.
			dictionary.Add("gateTicketIAPID", gateTicketStoreID);
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Gating, true, dictionary, levelName);
		}
	}
	
	public void pressed (bool isPressed)
	{
	}
	
	public void WalkAway ()
	{
		isWalkingAway = true;
		subAnimator.play("walk", false, false);
	}
	
	private void Update ()
	{
		if (isWalkingAway)
		{
			walkAwayTimer += UnityEngine.Time.deltaTime;
			if (walkAwayTimer > walkAwayDuration)
			{
				walkAwayTimer = 0f;
				isWalkingAway = false;
			}
			else
			{
				// The gate steps a fixed amount each frame, not scaled by deltaTime.
				base.transform.position = base.transform.position + new UnityEngine.Vector3(0.035f, -0.005f, 0f);
			}
		}
		if (isDigging)
		{
			digTimer += UnityEngine.Time.deltaTime;
			if (digTimer > digDuration)
			{
				digTimer = 0f;
				isDigging = false;
				// The handler is unregistered before Destroy so the InputManager does not keep a
				// destroyed handler. Destroy takes effect after this frame, so the particle Stop
				// after it still runs.
				if (inputManager != null)
				{
					inputManager.unregisterHandler(this);
				}
				UnityEngine.Object.Destroy(base.transform.gameObject);
				MapManager.Instance.pigGateDirtParticle.Stop();
			}
			else
			{
				base.transform.position = base.transform.position + new UnityEngine.Vector3(0f, -0.01f, 0f);
			}
		}
	}
	
	public void PigGetUpFinished ()
	{
		isWalkingAway = true;
	}
	
	public void ShouldUnlockLevelNode ()
	{
		MapNode mapNode = base.transform.parent.GetComponent<MapNode>();
		if (mapNode != null)
		{
			mapNode.PlayUnlockAnimation();
		}
	}
	
	public void PlayDigAnim ()
	{
		// This cancels any walk so only the sinking motion applies. The dirt particle is placed at
		// a small offset from the gate.
		isWalkingAway = false;
		isDigging = true;
		MapManager.Instance.pigGateDirtParticle.transform.position = base.transform.position - new UnityEngine.Vector3(0.2f, 0.1f, 0.5f);
		MapManager.Instance.pigGateDirtParticle.gameObject.SetActive(true);
		MapManager.Instance.pigGateDirtParticle.Play();
	}

	public MapLocation MapLocation
	{
		get
		{
			return mapLocation;
		}
		set
		{
			mapLocation = value;
		}
	}

	public string GateTicketStoreID
	{
		set
		{
			gateTicketStoreID = value;
		}
	}
}
