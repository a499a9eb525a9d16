using UnityEngine;

/// <summary>
/// Base class for tap-driven power-ups. It logs usage, plays the flagged sounds, and supplies the
/// defaults the subclasses override.
/// </summary>
public abstract class OnDemandPowerup : MonoBehaviour
{
    protected OnDemandPowerupTypes.Type onDemandPowerupType = OnDemandPowerupTypes.Type.NONE;
    protected int numberTaps = -1;                              //what do we need to do to use them?
    /// <summary>
    /// Indexed by SoundType values 0 to 2, so its size must match the enum.
    /// </summary>
    protected bool[] soundTypeSupported = new bool[3];          //does the powerup support Intro, Loop and Tap?

    protected enum SoundType
    {
        Intro,      //play at the start of the powerup
        Loop,       //start playing in a loop for the duration of the powerup
        Tap         //play on a Tap if supported
    };

	/// <summary>
	/// Static, so one instance is shared by every subclass and named after whichever subclass wakes
	/// first.
	/// </summary>
	private static Notify notify = null;
    protected virtual void Awake()
    {
		if(notify == null) {
			notify = new Notify(this.GetType().Name);
		}
    }

    virtual public bool canApplyPowerup(Grid grid, Player player)
    {
        return true;
    }

    //Applies the powerup to the Grid, and if not extended with an OnDemand function will cause the powerup to immediately apply
    virtual public bool applyPowerup(Grid grid, Player player)
    {
        //Analytics
        //Use Power Up
        AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "use_powerup_ondemand", onDemandPowerupType.ToString(), GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());


        //we are always applying the loop in here, as it is the same for each powerup at the moment
        if (this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Intro])
        {
            this._playSound(OnDemandPowerup.SoundType.Intro);
        }
        if (this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Loop])
        {
            this._playSound(OnDemandPowerup.SoundType.Loop);
        }
        
        // Subclasses may return true. The base reports false.
        return false;   //powerup is never applied straight away
    }

    //Called from OD_Powerups_Handler when the powerup has finished
    virtual public void powerupFinished()
    {
        if (this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Loop])
        {
            this._stopSound(OnDemandPowerup.SoundType.Loop);
        }
    }

    //For powerups with disabled controls while in progress
    virtual public bool allowControls()
    {
        return true;
    }

    //Handle tapping of the grid
    virtual public bool tapPosition(int x, int y, Grid grid, Player player)
    { // This doesn't do anything, but is needed so that it overrides the base class (see OD_Telepathy,OD_Fertilizer for example implementations)
      // It is virtual because the Telepathy and Fertilizer need to use something, but the others don't, so they can over-ride explicitly

        return false;
    }

    //override the "protected" class name sound calls for Fabric support
    protected void _playSound(string name, bool play)
    {
        // Fabric events are addressed by path, for example "PowerUps/OD_Telepathy/Tap". If there
        // is no EventManager, nothing plays and nothing fails.
        Fabric.EventManager eventManager = Fabric.EventManager.Instance;
        if (eventManager != null)
        {
            //OD_... is slow to type for audio, but should prevent any sorts of conflicts
            eventManager.PostEvent("PowerUps/" + this.GetType().Name+"/"+name, play ? Fabric.EventAction.PlaySound : Fabric.EventAction.StopSound);
        }
    }
    protected void _playSound(OnDemandPowerup.SoundType t)
    {
        this._playSound(t.ToString(), true);
    }
    /// <summary>
    /// Posts StopSound to the same event path that _playSound used.
    /// </summary>
    protected void _stopSound(OnDemandPowerup.SoundType t)
    {
        this._playSound(t.ToString(), false);
    }

    static public OnDemandPowerupTypes.Type getRandomType()
    {
        //returns a random type that is supported
        System.Collections.Generic.List<OnDemandPowerupTypes.Type> availableTypes = new System.Collections.Generic.List<OnDemandPowerupTypes.Type>();

        // Covers values 0 to SIZE-1. NONE is -1 and is never considered.
        for (int i = 0; i < (int)OnDemandPowerupTypes.Type.SIZE; i++)
        {
            if (OnDemandPowerup.isOnDemandTypeEnabled((OnDemandPowerupTypes.Type)i))
            {
                availableTypes.Add((OnDemandPowerupTypes.Type)i);
            }
        }

        if (availableTypes.Count > 0)
        {
            // The int Random.Range excludes its upper bound, so each enabled type is equally
            // likely.
            return availableTypes[Random.Range(0, availableTypes.Count)];
        }
        else
        {
            return OnDemandPowerupTypes.Type.NONE;      //none are supported
        }
    }
    static public bool isOnDemandTypeEnabled(OnDemandPowerupTypes.Type type)
    {
        // Only these three can be picked by getRandomType. Every other type, Fertilizer included,
        // never is.
        if (type == OnDemandPowerupTypes.Type.ClearStack ||
            type == OnDemandPowerupTypes.Type.CropDuster ||
            type == OnDemandPowerupTypes.Type.Telepathy
            )
        {
            return true;
        }
        return false;
    }
    static public string getSpriteName(OnDemandPowerupTypes.Type type)
    {
        switch (type)
        {
            case OnDemandPowerupTypes.Type.ClearStack: return "ms_ui_power_clear";
            case OnDemandPowerupTypes.Type.CropDuster: return "ms_ui_power_cropduster";
            case OnDemandPowerupTypes.Type.Telepathy: return "ms_ui_power_tap";
        }
        // Types with no mapping get "NOT_FOUND".
        return "NOT_FOUND";
    }

    static public string getTextKey(OnDemandPowerupTypes.Type type)
    {
        switch (type)
        {
            case OnDemandPowerupTypes.Type.ClearStack: return "ClearStack";
            case OnDemandPowerupTypes.Type.CropDuster: return "CropDuster";
            case OnDemandPowerupTypes.Type.Telepathy: return "Telepathy";
        }
        return "NOT_FOUND";
    }
}
