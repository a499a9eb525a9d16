using UnityEngine;
using System.Collections.Generic;

public partial class InputManager : MonoBehaviour
{
	protected List<Camera> cameras;
	
	protected List<IInputHandler> HandlerList = new List<IInputHandler>();
	/// <summary>
	/// FingerOwners and FingerToCamera are always added and removed together. The camera value is
	/// an index into cameras.
	/// </summary>
	protected Dictionary<int,IInputHandler> FingerOwners = new Dictionary<int, IInputHandler>();
	protected Dictionary<int,int> FingerToCamera = new Dictionary<int, int>();
	protected int MaxInputs = 5;
	
	private bool MouseDown = false;
	private bool MouseReleased = false;
	private TouchPhase MousePhase = TouchPhase.Ended;
	private Vector3 MousePrevPos = Vector3.zero;
	
	/// <summary>
	/// Filled by OnPress, which NGUI sends here through fallThrough. Only finger ids with an entry
	/// are processed. True means pressed; false waits for the release pass at the end of Update.
	/// </summary>
	private Dictionary<int,bool> fingerIDtoState = new Dictionary<int, bool>();
	private bool multitouchEnabled = true;
	private List<int> toRemove = new List<int>();
	
	public bool IgnoreCameraLayers = false;
	
	private void OnPress(bool pressed)
	{
		int id = UICamera.currentTouchID;
		bool bLogic = false;
		// With multitouch off, only an already-tracked finger, or the first one while nothing is
		// tracked, gets recorded.
		if(this.multitouchEnabled)
		{
			bLogic = true;
		}
		else if(this.fingerIDtoState.ContainsKey(id))
		{
			bLogic = true;
		}
		else if(this.fingerIDtoState.Count <= 0)
		{
			bLogic = true;
		}
		
		if(bLogic)
		{
			this.fingerIDtoState[id] = pressed;
		}
	}
	
	private static Notify notify = null;
	
	
	// Use this for initialization
	void Awake()
	{
		if (notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
		
	    cameras = new List<Camera>();
	}
	
	void Start()
	{
		// Touches that no NGUI widget handles fall through to this object's OnPress.
		UICamera.fallThrough = this.gameObject;
		
		// The UI camera is always index 0 of cameras.
		cameras.Add(UIManagerMS.Instance.cameraUI);
		multitouchEnabled = UIManagerMS.Instance.cameraUIScript.allowMultiTouch;
	}
	
	// Update is called once per frame
	void Update ()
	{
		int touchCount = Input.touches.Length;
		int i = 0;
		// Off mobile, the loop starts at -1, which stands for the mouse.
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
		{
			i = -1;
			updateMouseInfo();
		}
		for (; i < touchCount; i++)
		{
			int fingerID = i < 0 ? i : Input.touches[i].fingerId;
			
            if (multitouchEnabled && !this.fingerIDtoState.ContainsKey(fingerID))
            {
                continue;
            }
            else if (!multitouchEnabled)
			{
				// With multitouch off, only the mouse and touch index 0 are processed, and nothing
				// is processed once no finger is tracked.
				if (i > 0)
				{
					//skip this touch input
					break;
				}
				else if (this.fingerIDtoState.Count <= 0)
				{
					//nothing is getting input, skip
					break;
				}
			}
			TouchPhase phase = TouchPhase.Began;
			Vector3 scrPos = Vector3.zero;
			bool gotInfo = getTouchInfo(i, out phase, out scrPos);
			if (!gotInfo)
			{
				//something went wrong, skip this one
				continue;
			}
			
			IInputHandler owner;
			owner = getOwner(fingerID);
			// This is -1 when there is no owner, and it is only used when an owner exists.
			int camindex = getOwnerCamera(fingerID);
			if (owner != null)
			{
				//is it still down?
				if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
				{
					//we have an owner, but something else may have claimed it, that is if hte new owner accepts it
					Vector3 localPos;
					Ray fingerRay;
					int newOwnerCamera;
					//find the current potential owner, using the current owners priority, no more than 0
					IInputHandler newOwner = findPotentialOwner(scrPos, out fingerRay, out newOwnerCamera, out localPos, 0, owner.getPriority());
                    
					if (newOwner != null)
					{
                        if (newOwner.acceptFingerEntered(fingerID, localPos))
                        {
                            //NOTE this is the only spot where a widget should be deciding whether it missed something
                            //important due to ignoring mouse/touch events
                            //tell the old owner they lost it
                            owner.fingerStolen(fingerID);
                            //reassign the owner
                            FingerOwners[fingerID] = newOwner;
                            FingerToCamera[fingerID] = newOwnerCamera;
                            continue;
						}
					}
                    
					// The ray is recast through the owner's own camera, since that is the camera
					// it was first hit through.
					fingerRay = cameras[camindex].ScreenPointToRay(scrPos);
					//we didn't find a new owner, check our previous
					Vector3 hitLocalSpace;
					if (collisionCheck(fingerRay, owner,out hitLocalSpace))
					{
						//we are still hitting the old owner, tell it with it's own local position
						owner.fingerStayed(fingerID, hitLocalSpace);
						continue;
					}
					else
					{
						//no hit, fall through
						if (owner.releaseFingerLeft(fingerID))
						{
							FingerOwners.Remove(fingerID);
                            FingerToCamera.Remove(fingerID);
						}
						else
						{
							continue;
						}
					}
				}
				else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
				{
					//tell the owner things are up, and remove it
					owner.fingerUp(fingerID, (phase == TouchPhase.Canceled));
					// The finger is dropped from every map, so the release pass below will not
					// send a second fingerUp.
					FingerOwners.Remove(fingerID);
                    FingerToCamera.Remove(fingerID);
					fingerIDtoState.Remove(fingerID);
					continue;
				}
			}
			
			
		    //else look for a new owner, only if the touch is down and there is nowon
		            
            //start checking priority at 0
            int curPriority = 0;
            //priory of the last widget to process this input
            int maxPriority = 0;
            if (HandlerList.Count > 0)
            {
                // sortList keeps HandlerList in ascending priority order, so the last entry holds
                // the highest priority.
                maxPriority = HandlerList[HandlerList.Count - 1].getPriority();
            }
            while (true)
            {
                Ray fingerRay;
                Vector3 localPos;
                int newCamIndex;
                //find the current potential owner
                IInputHandler newOwner = findPotentialOwner(scrPos, out fingerRay, out newCamIndex, out localPos, curPriority, int.MaxValue);
                if (newOwner != null)
                {
                    bool accepted = false;
                    if (phase == TouchPhase.Began)
                    {
                        accepted = newOwner.acceptFingerDown(fingerID, localPos);
                    }
                    else if ((phase == TouchPhase.Stationary || phase == TouchPhase.Moved))
                    {
                        accepted = newOwner.acceptFingerEntered(fingerID, localPos);
                    }
                    
                    if (accepted)
                    {
                        //we belong to this guy, break out of the loop
                        FingerOwners[fingerID] = newOwner;
                        FingerToCamera[fingerID] = newCamIndex;
                        break;
                    }
                    else
                    {
                        //accepter wasn't accepted, skip to the next one
                        //continue and set it owner should move cur priority
                        //NOTE there could be no widgets for that priority, in which case
                        //cur priority gets skipped, Im not sure if this is correct,
                        //atm there is a widget at 0, and at 1, (no widgets at priority zero), so this isn't an issue
                        curPriority = newOwner.getPriority() + 1;
                        // The search stops after passing the highest registered priority,
                        // otherwise the loop would never end.
                        if(curPriority > maxPriority)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    //we are at the end of the list, no owner is available
                    break;
                }
            }
            
            
        }
        
        // Release pass: false entries are releases reported by OnPress. When the device reports no
        // touches, non-negative touch ids are stale and are also released. The mouse id -1 is
        // kept.
        if(this.fingerIDtoState.Count > 0)
		{
			//check to see if a release has been issued and handle any ghosts.
			this.toRemove.Clear();
			bool bNoFingers = Input.touches.Length <= 0;
			foreach(KeyValuePair<int, bool> findID in this.fingerIDtoState)
			{
				if(!findID.Value)
				{
					this.toRemove.Add(findID.Key);
				}
                else if (bNoFingers && findID.Key >= 0)
                {
                    toRemove.Add(findID.Key);
                }
			}
			
			for(int a=0; a<this.toRemove.Count; a++)
			{
				int id = this.toRemove[a];
				//handle an id release
				IInputHandler owner;
				owner = getOwner(id);
				if(owner != null)
				{
					owner.fingerUp(id, true);
				}
				
				//don't worry about widgets that grab again
				this.fingerIDtoState.Remove(id);
				
				if(this.FingerOwners.ContainsKey(id))
				{
					this.FingerOwners.Remove(id);
				}
				if(this.FingerToCamera.ContainsKey(id))
				{
					this.FingerToCamera.Remove(id);
				}
			}
		}
	}
	
	/// <summary>
	/// Maps mouse button 0 onto touch phases: Began on the press frame, Moved or Stationary while
	/// held depending on movement, and Ended on the release frame.
	/// </summary>
	private void updateMouseInfo()
	{
		if (!MouseDown)
		{
			if (Input.GetMouseButton(0))
			{
				MouseDown = true;
				MousePhase = TouchPhase.Began;
			}
			else
			{
				MouseReleased = false;
			}
		}
		else
		{
			if (!Input.GetMouseButton(0))
			{
				MouseDown = false;
				MouseReleased = true;
				MousePhase = TouchPhase.Ended;
			}
			else
			{
				MousePhase = ((MousePrevPos != Input.mousePosition)) ? TouchPhase.Moved : TouchPhase.Stationary;
			}
			MousePrevPos = Input.mousePosition;
		}
	}
	
	public bool getLocalFingerPosition(Transform t, int fingerID, out Vector3 localPos)
	{
		localPos = Vector3.zero;
		TouchPhase phase;
		Vector3 scrPos;
		int touchIndex = fingerID;
		if (fingerID >= 0)
		{
			touchIndex = System.Array.FindIndex(Input.touches, tch => tch.fingerId == fingerID);
			if (touchIndex < 0)
				return false;
		}
		if (getTouchInfo(touchIndex, out phase, out scrPos))
		{
			// fingerID must currently be owned. An unowned id maps to camera index -1.
			Camera camera = cameras[getOwnerCamera(fingerID)];
			Ray fingerRay = camera.ScreenPointToRay(scrPos);
			// The plane goes through t and faces along its back axis, so the hit lies on the
			// widget's own plane.
			Plane p = new Plane(t.TransformDirection(Vector3.back), t.position);
			float enter = 0;
			if (p.Raycast(fingerRay, out enter))
			{
				Vector3 worldHit = fingerRay.GetPoint(enter);
				worldHit = t.InverseTransformPoint(worldHit);
				localPos = worldHit;
				return true;
			}
			return false;
			
			
		}
		return false;
	}
	
	private IInputHandler getOwner(int touchID)
	{
		if (FingerOwners.ContainsKey(touchID))
		{
			return FingerOwners[touchID];
		}
		return null;
	}
	
	private int getOwnerCamera(int touchID)
	{
		if (FingerToCamera.ContainsKey(touchID))
			return FingerToCamera[touchID];
		return -1;
	}
	
	/// <summary>
	/// Registers the handler. Should be called by any widget that wants to get input
	/// </summary>
	/// <param name='handler'>
	/// Handler.
	/// </param>
	public void registerHandler(IInputHandler handler)
	{
		if (!HandlerList.Contains(handler))
		{
			HandlerList.Add(handler);
		}
		sortList();
	}
	
	/// <summary>
	/// Unregisters the handler. Should be called by any widget that no longer wishes to get input (deactivated)
	/// </summary>
	/// <param name='handler'>
	/// </param>
	public void unregisterHandler(IInputHandler handler)
	{
		
		// Removing inside the foreach only works because the loop breaks straight afterwards.
		foreach(IInputHandler thing in HandlerList)
		{
			if (thing == handler)
			{
				HandlerList.Remove(thing);
				break;
			}
		}
		sortList();
		
	}
	
	/// <summary>
	/// Unregisters all handlers, should be called on scene transitions
	/// </summary>
	public void unregisterAllHandlers()
	{
		HandlerList.Clear();
	}
	
	private void sortList()
	{
		// List.Sort is not stable, so handlers with equal priority may swap places.
		HandlerList.Sort(delegate(IInputHandler a, IInputHandler b)
						 {
							return a.getPriority().CompareTo(b.getPriority());
						 });
	}
	
	private bool collisionCheck(Ray fingerRay,IInputHandler b, out Vector3 hitLocalSpace)
	{
		hitLocalSpace = Vector3.zero;
		Collider c;
		c = b.getGameObject().GetComponent<Collider>();
        if (c)
		{
			RaycastHit info;
			if (c.Raycast(fingerRay, out info, 10000))
			{
				//object local space
				hitLocalSpace = b.getGameObject().transform.InverseTransformPoint(info.point);
				return true;
			}
		    return false;
		}
		// A handler without a collider always counts as hit. Its local position is the ray origin
		// in its own space.
		hitLocalSpace = b.getGameObject().transform.InverseTransformPoint(fingerRay.origin);
        return true;
    }
	
	public Camera getCamera()
	{
		// This uses the component's own camera, falling back to Camera.main.
		Camera ret = camera;
		if (ret == null)
			ret = Camera.main;
		return ret;
	}
	
	/// <summary>
	/// Get the position of any finger, be it the mouse, or touch. Best practice usage is to call this during Update, not when a finger is down.
	/// </summary>
	/// <returns>
	/// The position of the finger in screen space 
	/// </returns>
	/// <param name='id'>
	/// Identifier index. -1 for mouse, any other index indicates touch where 0-5, is the index of the touch
	/// </param>
	public Vector2 requestScreenPosition(int id)
	{
		TouchPhase phase = TouchPhase.Began;
		Vector3 pos = Vector3.zero;
		getTouchInfo(id, out phase, out pos);
		return pos;
	}
	
	public void addCamera(Camera cam)
	{
		cameras.Add(cam);
	}
	
	public void removeCamera(Camera cam)
	{
		cameras.Remove(cam);
	}
	
	public bool hasFinger()
	{
		return this.fingerIDtoState.Count > 0;
	}
}
