using UnityEngine;

/// <summary>
/// Flyover power-up. An optional camera cut plays first, then the handle follows a randomly chosen
/// node path, dusting and shuffling the board at fixed fractions of duration. If no animation
/// handle is found, it only shuffles, at once.
/// </summary>
public class OD_CropDuster : OnDemandPowerup
{
    private Grid grid = null;
    private GameManager gameManager = null;
    private ParticlePool particlePool = null;

    [HideInInspector]
    public GameObject mainHandle = null;

    [HideInInspector]
    public Transform animHandle = null;         //container for animations
    [HideInInspector]
    public Transform biplane = null;            //container for animations
    private ParticleGroupPrime dustGroup = null;

    public NodePath[] nodePathOptions = null;   //which of the three paths to use from camera to in-play view
    public int nodePathSelection = 0;
    public Camera powerupCamera = null;         //powerup camera used to perform cut to path
    public Camera powerupInGameCamera = null;   //powerup camera used in-play
    private Camera gameCamera = null;           //camera from the gameManager (used as the start of the transition and reverted to after the duster)

    public float duration = 5.0f;               //how long the animation will last

    private Vector3 originalPosition = Vector3.zero;        //where the crop duster is meant to start
    private Quaternion originalRotation = Quaternion.identity;

                        //Biplane needs to stay at 0,0,0
                        //Crop Duster needs to stay at 0,0,0
                        //FollowPath needs to be at the center of the play area
                        //BiHandle needs to be in a position where it can travel along the FollowPath
                        //Powerup Camera needs to be inset on a pivot and have matching start and end transforms


    private float animT = -1.0f;                //-1 when inactive
    private bool finishPending = false;         //set by the instant shuffle, finished in the next Update
    /// <summary>
    /// With duration 5 s, dust emits from 3.0 s to 4.0 s, the shuffle fires at 4.75 s and the
    /// power-up finishes at 5.0 s.
    /// </summary>
    public float shuffleTime = 0.95f;           //0-1 when the shuffle should occur
    public float dustStartTime = 0.6f;          //0-1 when the dust effect should start emitting
    public float dustEndTime = 0.8f;            //0-1 when the dust effect should stop emitting

    private float introT = -1.0f;               //-1 when inactive
    private float introDuration = 1.5f;         //how long the cut should take to the follow path

    public bool useCameraCut = true;            //should the cut for the duster be used?

    /// <summary>
    /// Both power-up cameras must be assigned in the inspector. They are disabled here so neither
    /// renders before the power-up runs.
    /// </summary>
    protected override void Awake()
    {
        onDemandPowerupType = OnDemandPowerupTypes.Type.CropDuster;

        //ensure that the powerupCameras are set to be not enabled
        this.powerupCamera.enabled = false;
        this.powerupInGameCamera.enabled = false;
    }

    void Start()
    {
        this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Intro] = true;
        this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Loop] = false;
        this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Tap] = false;

        //if no animation handle has been supplied, find it
        if (this.animHandle == null)
        {
            // This is a lookup by name. If the object is absent, animHandle stays null and
            // _startAnimation falls back to an instant shuffle.
            GameObject animationHandle = GameObject.Find("CropDusterHandle");
            if (animationHandle)
            {
                this.animHandle = animationHandle.transform;
                this.biplane = animHandle.FindChild("powerup_anims__crop_duster");
            }
        }

        //if no node path options have been supplied, find them
        if (this.nodePathOptions == null || this.nodePathOptions.Length == 0)
        {
            // Both path objects must exist in the scene, because GetComponent on a null from
            // GameObject.Find throws.
            this.nodePathOptions = new NodePath[2];
            this.nodePathOptions[0] = GameObject.Find("CD_Path_01").GetComponent<NodePath>();
            this.nodePathOptions[1] = GameObject.Find("CD_Path_02").GetComponent<NodePath>();
        }
        

        //start to bring in the crop duster if it exists
        if (this.animHandle)
        {
            // The starting pose is saved so every camera-cut run can put the handle back there
            // before playing.
            this.originalPosition = this.animHandle.position;
            this.originalRotation = this.animHandle.rotation;
            this.mainHandle.SetActive(false);
        }

        this.gameManager = UnityEngine.Object.FindObjectOfType(typeof(GameManager)) as GameManager;
        this.particlePool = UnityEngine.Object.FindObjectOfType(typeof(ParticlePool)) as ParticlePool;
    }

    void Update()
    {
        if (this.finishPending)
        {
            this.powerupFinished();
            return;
        }

        // The intro phase runs first. animT stays -1 until setToPath starts the path phase, so the
        // two phases never advance in the same frame.
        if (this.introT >= 0.0f)
        {
            this.introT += Time.deltaTime;
            if (this.introT >= this.introDuration)
            {
                this.introT = -1.0f;
                this.setToPath();
            }
        }
        else if (this.animT >= 0.0f)
        {
            // Comparing the previous fraction with the current one fires each timed event exactly
            // once, on the frame that crosses its threshold, even after a long frame.
            float lastT = this.animT / this.duration;
            this.animT += Time.deltaTime;
            float t = this.animT / this.duration;

            //check if board shuffle should start
            if (t >= this.shuffleTime && lastT < this.shuffleTime)
            {
                this._shuffleBoard();
            }

            //check for dust effects
            if (t >= this.dustStartTime && lastT < this.dustStartTime)
            {
                // The dust group is fetched from the pool on every run rather than kept between
                // runs.
                this.dustGroup = this.particlePool.getParticleGroupUsingName("CropDusterGroup");
                if (this.dustGroup) { this.dustGroup.play(); }
            }
            if (t >= this.dustEndTime && lastT < this.dustEndTime)
            {
                this.dustGroup.stop();
            }

            //update particle position
            if (this.dustGroup) { this.dustGroup.setPosition(this.animHandle.position); }

            //check if the animation has ended
            if (this.animT >= this.duration)
            {
                this.powerupFinished();
            }
        }
    }

    private void _startAnimation()
    {
        //if the crop duster was assigned, start
        if (this.animHandle != null)
        {
            //get the game camera and disable it
            this.gameCamera = gameManager.getGameCamera(0);
            // Game camera 0 stays off through the cut and is re-enabled by setToPath.
            this.gameCamera.enabled = false;

            //enable the main handle
            this.mainHandle.SetActive(true);
            this.biplane.animation.Play();

            //decide what level of animation to play based on flags
            if(!this.useCameraCut)
            {
                //start to set the position to the follow path straight away
                this.introT = -1.0f;
                // With no cut, the path starts at once. gameCamera has already been fetched above,
                // and setToPath needs it.
                this.setToPath();
            }
            else
            {
                //move the animation handles into their original position (used if animation stalled)
                this.animHandle.position = this.originalPosition;
                this.animHandle.rotation = this.originalRotation;

                //enable the powerup_camera, disable the CropDuster camera
                this.powerupCamera.enabled = true;
                this.powerupInGameCamera.enabled = false;

                //start playing the crop duster animation
                this.animHandle.animation.Play();

                //begin nicely over the top of the animation to set up the transition to once it has completed.
                //begin to set the crop duster path
                this.introT = 0.0f;
                // The cut lasts exactly one play of the handle's clip, replacing the 1.5 s
                // default.
                this.introDuration = this.animHandle.animation[this.animHandle.animation.clip.name].length;
            }
        }
        else
        {
            //otherwise the crop duster is just an instantaneous powerup
            this._shuffleBoard();
            // Finished from the next Update: applyOnDemandPowerup sets the powerup screen state
            // after applyPowerup returns, so finishing here would leave it set.
            this.finishPending = true;
        }
    }

    /// <summary>
    /// Hands over from the cut camera to the in-play camera. The in-play camera is placed on the
    /// game camera's pose so the switch shows no jump. It then starts the path motion and the animT
    /// clock.
    /// </summary>
    private void setToPath()
    {
        //return to the blended
        this.powerupCamera.enabled = false;
        this.powerupInGameCamera.enabled = true;
        this.gameCamera.enabled = true;

        //match the transform of the incamera to the previous game camera
        this.powerupInGameCamera.transform.position = this.gameCamera.transform.position;
        this.powerupInGameCamera.transform.rotation = this.gameCamera.transform.rotation;

        //select a random node path from the ones supplied
        this.nodePathSelection = Random.Range(0, this.nodePathOptions.Length);

        //start the duster's animation
        this.animT = 0.0f;

        //perform a move along path animation on the duster handle
        iTween.MoveTo(this.animHandle.gameObject, iTween.Hash(
            "time", this.duration * 0.9f, //needs to complete slightly quicker otherwise the cropduster not being in the right position bugs out
            "path", this.nodePathOptions[this.nodePathSelection].PathTransforms, 
            "orienttopath", true, 
            "easetype", iTween.EaseType.linear,
            "movetopath", false));
    }

    /// <summary>
    /// Needs the grid stored by applyPowerup.
    /// </summary>
    private void _shuffleBoard()
    {
        bool[] noop = { false, false, false };
        this.grid.turnTaken(3, ref noop);
    }

    override public bool canApplyPowerup(Grid grid, Player player)
    {
        //check that there are seeds on the board
        if(grid.getNumSeeds() <= 0) { return false; }

        //run the default check
        return base.canApplyPowerup(grid,player);
    }

    /// <summary>
    /// The grid is stored before _startAnimation because the no-handle branch shuffles immediately.
    /// </summary>
    override public bool applyPowerup(Grid nGrid, Player player)
    {
        //notify the parent class
        base.applyPowerup(nGrid, player);

        //store the grid
        this.grid = nGrid;

        //start the animation if it isn't already going
        if (this.animT == -1.0f)
        {
            // animT is -1 except while the path phase is running.
            this._startAnimation();
        }

        //not done on tap necessarily
        return false;
    }

    /// <summary>
    /// Called from Update once animT reaches duration. Resetting animT lets applyPowerup start a
    /// new run, and disableOnDemandPowerup hands control back.
    /// </summary>
    override public void powerupFinished()
    {
        //call the base function
        base.powerupFinished();

        //revert back to the game camera
        this.animT = -1.0f;
        this.finishPending = false;
        if(this.dustGroup)
        {
            this.dustGroup.stop();
        }

        this.powerupCamera.enabled = false;
        this.powerupInGameCamera.enabled = false;

        this.mainHandle.SetActive(false);

        this.gameManager.disableOnDemandPowerup();
    }

    /// <summary>
    /// Controls stay blocked for the whole flyover, not only during the cut.
    /// </summary>
    override public bool allowControls()
    {
        //skip controls while transiting
        return false;
    }
}
