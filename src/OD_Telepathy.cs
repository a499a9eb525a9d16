using UnityEngine;

/// <summary>
/// Three-tap power-up. The camera glides to game camera 1, the board levitates, and each accepted
/// tap launches a water spout. After the third tap, the camera glides back to camera 0 while the
/// model slides out.
/// </summary>
public class OD_Telepathy: OnDemandPowerup {

    private Grid grid = null;
    private GameManager gameManager = null;

    [HideInInspector]
    public GameObject mainHandle = null;
    [HideInInspector]
    public Transform modelHandle = null;
    [HideInInspector]
    public SubAnimator subAnimator = null;
    [HideInInspector]
    public string startAnim = string.Empty;
    [HideInInspector]
    public string gagAnim = string.Empty;

    public Camera powerupCamera = null; //the telepathy camera
    /// <summary>
    /// The loops below assume exactly two entries.
    /// </summary>
    private Camera[] gameCameras = new Camera[2]; //[0] = standard game camera, [1] third game camera

    public Transform originalTarget = null; //the Telepathy camera is in here

    /// <summary>
    /// For example, 1.0 s into the 2 s intro gives t = 0.5. In the 0.5 s outro, that same 1.0 s
    /// already gives t = 2.0, which ends the glide.
    /// </summary>
    private float followT = -1.0f;   //-1 when inactive, 0-1 followCurveDuration, >1 finished
    private bool followIsIntro = false;
    public AnimationCurve followPositionCurve = null;
    public AnimationCurve followRotationCurve = null;
    public AnimationCurve followRotationCurveOutro = null;
    private const float FOLLOW_DURATION_INTRO = 2.0f;
    private const float FOLLOW_DURATION_OUTRO = 0.5f;

    public AnimationCurve gagCurve = null;
    public Transform originalTransform = null;
    public Transform gagTransformStart = null;
    public Transform gagTransformEnd = null;
    /// <summary>
    /// With gagDuration 1.5 s, the model reaches gagTransformEnd after 1.5 s.
    /// </summary>
    private float gagT = -1.0f; //-1 when inactive, 0-1 for duration of curve, >1 finished
    public float gagDuration = 1.5f;

    private int moveCameraIndex = 0;

    private Vector3 moveStartPosition = Vector3.zero;
    private Quaternion moveStartRotation = Quaternion.identity;

    protected override void Awake()
    {
        onDemandPowerupType = OnDemandPowerupTypes.Type.Telepathy;
    }

    // Use this for initialization
    public void Start()
    {
        // Loop is left false, so the base applyPowerup and powerupFinished never touch it. This
        // class starts the loop after the intro glide and stops it itself.
        this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Intro] = true;
        this.soundTypeSupported[(int)OnDemandPowerup.SoundType.Tap] = true;

        this.gameManager = UnityEngine.Object.FindObjectOfType(typeof(GameManager)) as GameManager;

        //ensure that the mainHandle is disabled
        this.mainHandle.SetActive(false);
    }

    /// <summary>
    /// Blocks a second activation while the board is already lifted.
    /// </summary>
    override public bool canApplyPowerup(Grid grid, Player player)
    {
        //check if the board is already levitating
        if (grid.isLevitating()) { return false; }

        //run the default check
        return base.canApplyPowerup(grid, player);
    }

    /// <summary>
    /// The model handle is reset to originalTransform because the previous run's gag left it at
    /// gagTransformEnd.
    /// </summary>
    override public bool applyPowerup(Grid grid, Player player)
    {
        //notify the parent class
        base.applyPowerup(grid, player);

        //set the number of taps that are required before the powerup ends
        //one for each WaterSpout
        this.numberTaps = 3;   //3 spouts

        //enable the handles
        this.mainHandle.SetActive(true);

        //play the animation loaded in the editor
        this.subAnimator.play(this.startAnim, false, true);

        //get a reference to the grid
        this.grid = grid;

        //reset the modelHandle
        this.modelHandle.position = this.originalTransform.position;

        //check the game cameras
        this.gameCameras[0] = this.gameManager.getGameCamera(0);
        this.gameCameras[1] = this.gameManager.getGameCamera(1);

        //kill the game cameras
        for (int i = 0; i < 2; i++) { this.gameCameras[i].enabled = false; }

        //match the power camera to the start transform of the intro
        this.powerupCamera.transform.position = this.originalTarget.position;
        this.powerupCamera.transform.rotation = this.originalTarget.rotation;
        // From here only the power-up camera renders until a glide ends.
        this.powerupCamera.enabled = true;

        //the powerup has already been applied to the board
        return true;
    }

    override public bool tapPosition(int x, int y, Grid grid, Player player)
    {
        IGridValue gridValue = grid.getGridCell(x, y);
        if (player.acceptGridValue(gridValue, LevelParser.GridTypes.Null, x, y))
        {
            //remove the nearest waterspout
            Transform waterSpout = grid.getWaterSpoutAt(x, y);
            // The returned spout must carry a WaterSpout component.
            waterSpout.GetComponent<WaterSpout>().launch();

            //end only when all three have been tapped,
            //at which point the animation should have been doing something for a few seconds
            this.numberTaps -= 1;
            // The third accepted tap ends the power-up here, and the same tap returns true.
            if (this.numberTaps <= 0)
            {
                this.powerupFinished();
            }

            //notify sound of event
            this._playSound(SoundType.Tap);

            return this.numberTaps <= 0;
        }

        //failed to tap
        return false;
    }

    /// <summary>
    /// The glide and the gag run independently. After powerupFinished both run together: a 0.5 s
    /// outro glide and a 1.5 s gag.
    /// </summary>
    void Update()
    {
        //check if the powerup_camera needs to be moved
        if (this.followT >= 0.0f)
        {
            //iterate through the function
            this.followT += Time.deltaTime;

            //get the t value for this iteration
            float t = this.followT / (this.followIsIntro ? FOLLOW_DURATION_INTRO : FOLLOW_DURATION_OUTRO);

            //retrieve the value of the curve at time t
            float posT = this.followPositionCurve.Evaluate(t);
            // The position curve is shared by intro and outro. Only the rotation curve differs.
            float rotT = this.followIsIntro ? this.followRotationCurve.Evaluate(t) : this.followRotationCurveOutro.Evaluate(t);

            //slowly move the camera towards the target
            Vector3 lerpPos = Vector3.Lerp(this.moveStartPosition, this.gameCameras[this.moveCameraIndex].transform.position, posT);
            Quaternion lerpRotation = Quaternion.Lerp(this.moveStartRotation, this.gameCameras[this.moveCameraIndex].transform.rotation, rotT);

            //change the transform of the powerup camera accordingly
            this.powerupCamera.transform.position = lerpPos;
            this.powerupCamera.transform.rotation = lerpRotation;

            //check if we've finished the animation
            if (t >= 1.0f)
            {
                //stop the iteration
                this.followT = -1.0f;

                //enable the correct game camera
                for (int i = 0; i < 2; i++) { this.gameCameras[i].enabled = (i == this.moveCameraIndex); }
                // Exactly one game camera is left enabled: index 1 after the intro, index 0 after
                // the outro.
                this.powerupCamera.enabled = false;

                //if we're supposed to be levitating, make the board levitate
                if (this.followIsIntro)
                {
                    // Levitation and the loop sound start only once the intro glide has landed.
                    this.grid.setLevitate(true, false);
                    this._playSound("WaterIntro", true);
                    this._playSound(SoundType.Loop);
                }
            }
        }

        //check if we have to move the train from the left hand side to right
        if (this.gagT >= 0.0f)
        {
            //iterate through the function
            this.gagT += Time.deltaTime;

            //get the t value for this iteration
            float t = this.gagT / this.gagDuration;

            //retrieve the value of the curve at time t
            float posT = this.gagCurve.Evaluate(t);

            //slowly move the train towards the target
            Vector3 lerpPos = Vector3.Lerp(this.gagTransformStart.position, this.gagTransformEnd.position, posT);

            //change the position of the model handle accordingly
            this.modelHandle.position = lerpPos;

            //check if we've finished the animation
            if (t >= 1.0f)
            {
                //stop the iteration
                this.gagT = -1.0f;

                //and reset everything we had done
                this.mainHandle.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts the intro glide from originalTarget to game camera 1.
    /// </summary>
    public void transitionToGame()
    {
        this.followT = 0.0f;
        this.followIsIntro = true;
        this.moveStartPosition = this.originalTarget.position;
        this.moveStartRotation = this.originalTarget.rotation;
        this.moveCameraIndex = 1;
    }

    /// <summary>
    /// Snaps the power-up camera to camera 1's pose and turns both game cameras off, so the glide
    /// back to camera 0 starts without a jump.
    /// </summary>
    public void transitionBackToGame()
    {
        this.followT = 0.0f;
        this.followIsIntro = false;
        this.moveStartPosition = this.gameCameras[1].transform.position;
        this.moveStartRotation = this.gameCameras[1].transform.rotation;
        this.moveCameraIndex = 0;

        //change the transform of the powerup camera accordingly
        this.powerupCamera.transform.position = this.moveStartPosition;
        this.powerupCamera.transform.rotation = this.moveStartRotation;
        for (int i = 0; i < 2; i++) { this.gameCameras[i].enabled = false; }
        this.powerupCamera.enabled = true;
    }

    /// <summary>
    /// The base call does not stop the loop here because Loop is not flagged as supported, so the
    /// loop is stopped explicitly.
    /// </summary>
    public override void powerupFinished()
    {
        //call the base function
        base.powerupFinished();

        //stop sound
        this._stopSound(SoundType.Loop);

        //transition the camera back to the game
        this.transitionBackToGame();

        //ensure the grid stops levitating
        this.grid.setLevitate(false, false);

        //start moving the handle
        this.gagT = 0.0f;

        //play the gag animation
        this.subAnimator.play(this.gagAnim, false, true);
    }

    /// <summary>
    /// Input is blocked only while a camera glide runs.
    /// </summary>
    override public bool allowControls()
    {
        //skip controls while transiting
        return !(this.followT >= 0.0f);
    }
}
