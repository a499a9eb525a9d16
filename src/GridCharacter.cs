using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract base for a character that steps from cell to cell on the Grid. moveRelative asks the
/// grid to move it, externalUpdate then interpolates the transform over moveDuration and calls
/// onLand, which may chain a further step; subclasses override the protected hooks.
/// </summary>
public abstract class GridCharacter : World3DMember, IGridValue
{
    /// <summary>
    /// Duration of one step, in the same units as the deltaTime passed to externalUpdate.
    /// </summary>
    protected const float DEFAULT_MOVE_DURATION = 0.133f;

    protected Grid grid;
    public SubAnimator subAnimator;
    protected GameStateManager gameStateManager;
    protected ParticlePool particlePool;
    protected Transform cachedTransform;

    protected float moveDuration = DEFAULT_MOVE_DURATION;
    /// <summary>
    /// -1 means no step is pending; while zero or more it holds the time elapsed in the current
    /// step or hop.
    /// </summary>
    protected float moveTime = -1;
    /// <summary>
    /// -1 means no delay; while zero or more, externalUpdate counts it up to delayDuration before
    /// the step advances.
    /// </summary>
    protected float delayTime = -1;
    protected float delayDuration;
    /// <summary>
    /// When true, moveRelative rejects input while a non-hop step is still running.
    /// </summary>
    protected bool moveOnMove;
    /// <summary>
    /// Set for zero-direction moves so that isMoving reports false while the hop timer runs.
    /// </summary>
    protected bool moveIsHop;
    protected Vector3 fromPos = Vector3.one;
    protected Vector3 toPos = Vector3.one;
    protected Quaternion fromRot = Quaternion.identity;
    protected Quaternion toRot = Quaternion.identity;
    /// <summary>
    /// Direction of the last accepted step; onLand sends its sign to the grid, and a cancelled move
    /// sets it to zero.
    /// </summary>
    protected int lastMoveX;
    protected int lastMoveZ;
    /// <summary>
    /// Grid value reported by the previous landing; onLand checks whether it is an Obs_Burrow.
    /// </summary>
    protected IGridValue lastGridValue = null;
    /// <summary>
    /// Compared with the current animation's interp. With the default of 1, a non-interruptible
    /// animation blocks input until its interp passes 1.
    /// </summary>
    public float interruptThreshold = 1f;
    protected bool forceThrough = false;

    protected LevelParser.GridTypes lastGridType;
    /// <summary>
    /// Counts steps in a row onto the same grid type. For example, three steps onto one type after
    /// a different type give 0, 1, 2. A cancelled move resets it.
    /// </summary>
    protected int consequtiveGridTypes = 0;

    /// <summary>
    /// Reset by landings and by accepted input, and grows on every externalUpdate.
    /// </summary>
    protected float timeSinceLand = 0.0f;

    protected bool doAutomate = false;
    protected bool preAnimated = true;
    protected Vector2 goalCell = Vector2.zero;

    protected AutomatedMovementCompleteCallback automatedMovementCallback = null;

    protected GridCharacter()
        : base()
    {

    }

    /// <summary>
    /// Static, so every instance of every subclass shares it; the first _awake creates it with that
    /// instance's type name.
    /// </summary>
    static Notify notify = null;
    /// <summary>
    /// Starts the idle loop. If UIManagerMS exists and the main menu is not on its stack,
    /// updateSelf is turned off, so the animator advances only through externalUpdate.
    /// </summary>
    protected void _awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);
        cachedTransform = transform;
        subAnimator.setDefaultIdle(startIdle);
        subAnimator.play(startIdle, true, true);
        if (UIManagerMS.Instance && !UIManagerMS.Instance.stackContains(ScreenType.ST_MainMenu))//if we are going to go straight into a game
        {
            subAnimator.updateSelf = false;
        }
    }

    /// <summary>
    /// Looks up the scene objects by type. grid and particlePool must be set before any movement,
    /// because every step and effect uses them.
    /// </summary>
    public override void onPrefabsLoaded()
    {
        grid = FindObjectOfType(typeof(Grid)) as Grid;
        gameStateManager = FindObjectOfType(typeof(GameStateManager)) as GameStateManager;
        particlePool = FindObjectOfType(typeof(ParticlePool)) as ParticlePool;
    }

    public string startIdle = "Breathe";
    public string onExtraMovesAnimation = string.Empty;
    /// <summary>
    /// Faces along negative z (yaw 180) and clears both timers, so no step is pending.
    /// </summary>
    public virtual void init()
    {
        faceDirection(0, -1);
        moveTime = delayTime = -1;

        _setupForRealTimeShadows();

        subAnimator.setDefaultIdle(startIdle);
        subAnimator.play(startIdle, true, true);
    }

    /// <summary>
    /// Collects the root and its descendants whose layer matches; GetComponentsInChildren without
    /// includeInactive skips inactive children.
    /// </summary>
    protected static List<GameObject> GetObjectsInLayer(GameObject root, int layer)
    {
        var ret = new List<GameObject>();
        Transform[] trans = root.transform.GetComponentsInChildren<Transform>();
        foreach (var t in trans) {
            if (t.gameObject.layer == layer) {
                ret.Add(t.gameObject);
            }
        }
        return ret;
    }

    /// <summary>
    /// With real-time shadows off, only objects named SHADOW_PROXY on the ShadowCaster layer are
    /// hidden; any other object on that layer is left active and only logged.
    /// </summary>
    protected virtual void _setupForRealTimeShadows()
    {
        if (!SystemManager.UseRealTimeShadows())
        {
            List<GameObject> visShadowProxies = GetObjectsInLayer(gameObject, LayerMask.NameToLayer("ShadowCaster"));
            foreach (GameObject visShadow in visShadowProxies)
            {
                if (visShadow.name == "SHADOW_PROXY")
                {
                    visShadow.SetActive(false);
                }
                else
                {
                    notify.Warning("game object " + visShadow + " has the shadow caster layer but is not named SHADOW_PROXY");
                }
            }
        }
    }

    /// <summary>
    /// Order matters: the animator is updated first, then automation may start a new step, and then
    /// the step timers advance. With delayDuration 0, the first frame sets delayTime to dt, which
    /// is at least 0, so it goes to -1 and the step advances that same frame.
    /// </summary>
    public virtual void externalUpdate(float deltaTime)
    {
        subAnimator.externalUpdate(deltaTime);

        if (doAutomate)
        {
            _updateAutoMove(deltaTime);
        }

        if (moveTime >= 0.0f)
        {
            if (delayTime >= 0.0f) //if we are delaying, count and return
            {
                delayTime += deltaTime;
                if (delayTime >= delayDuration)
                    delayTime = -1.0f;
                else
                    return;
            }

            moveTime += deltaTime;
            // percent can exceed 1 on the last frame, and Slerp and Lerp clamp it. With a duration
            // of 0.133 and dt 0.05, moveTime goes 0.05, 0.10, 0.15, so percent reaches 1.13, the
            // character ends exactly on toPos, and it lands.
            float percent = moveTime / moveDuration;

            // A hop leaves the transform alone while its timer still runs, so the character stays
            // in place for the hop animation.
            if (isMoving())
            {
                //do the slerp
                transform.position = Vector3.Slerp(fromPos, toPos, percent);

                transform.rotation = Quaternion.Lerp(fromRot, toRot, percent);
            }

            // moveTime is cleared before onLand, so a step chained from onLand sets moveTime to 0
            // again and is not overwritten.
            if (moveTime >= moveDuration)
            {
                moveTime = -1;
                onLand();
            }
        }

        timeSinceLand += deltaTime;
    }

    public Transform modelHandle;
    public string[] hopAnimations;
    public string[] moveAnimations;
    public string[] pickupAnimations;
    public string[] cancelMoveAnimations;
    public string[] winLoseAnimations;



    /// <summary>
    /// Moves one axis at a time, x first. From (2,5) toward (4,3), dif is (2,-2), y is zeroed,
    /// normalising gives (1,0), and it steps right until x matches before moving along y. It also
    /// waits until a move animation is a quarter through.
    /// </summary>
    private void _updateAutoMove(float deltaTime)
    {
        if (isMoving())
            return;

        //wait while the start of a move animation is still playing
        for (int i = 0; i < moveAnimations.Length; ++i)
        {
            if (subAnimator.getCurrentAnimationName() == moveAnimations[i] && subAnimator.getCurrentAnimationInterp() < .25f)
                return;
        }

        Vector2 currentCell = grid.getCellOf(this);

        // On arrival, automation stops and the callback fires once.
        if (goalCell == currentCell)
        {
            doAutomate = false;
            if (automatedMovementCallback != null)
                automatedMovementCallback();
            return;
        }

        Vector2 dif = goalCell - currentCell;

        if (dif.x != 0.0f)
            dif.y = 0.0f;
        else
            dif.x = 0.0f;
        dif.Normalize();

        moveRelative((int)dif.x, (int)dif.y, true);
    }



    /// <summary>
    /// Sends the sign of the last step to grid.characterLanded. If that returns true, the returned
    /// follow-up step is taken, unless the previous landing was on an Obs_Burrow and reached by a
    /// nonzero step. Otherwise, landing on a ROUND_LOST cell plays the cancelled-move feedback.
    /// lastGridValue is replaced only at the end, so the burrow test sees the previous landing.
    /// </summary>
    protected virtual void onLand()
    {
        bool notOnBURROW = true;
        if (lastGridValue is Obs_Burrow && Mathf.Abs(lastMoveX) + Mathf.Abs(lastMoveZ) != 0)
            notOnBURROW = false;

        int newMoveX = 0;
        int newMoveZ = 0;
        IGridValue newLastGridValue = null;
        bool newAnimationCalled = false;
        int dirXSign = 0;
        int dirZSign = 0;
        if (lastMoveX != 0)
            dirXSign = (int)Mathf.Sign(lastMoveX);
        if (lastMoveZ != 0)
            dirZSign = (int)Mathf.Sign(lastMoveZ);
        if (grid.characterLanded(this, dirXSign, dirZSign, out newMoveX, out newMoveZ, out newLastGridValue, out newAnimationCalled) == true)
        {
            if (notOnBURROW)
                moveRelative(newMoveX, newMoveZ, newAnimationCalled);
        }
        else
        {
            if (grid.inBounds(this) && grid.getGridTypeOf(this) == LevelParser.GridTypes.ROUND_LOST)
                onCancelledMove(dirXSign, dirXSign);
        }

        acceptGridValue(newLastGridValue, LevelParser.GridTypes.Null);

        if (animationOnLand != string.Empty)
        {
            subAnimator.play(animationOnLand, false, true);
            animationOnLand = string.Empty;
        }

        lastGridValue = newLastGridValue;
        timeSinceLand = 0;
    }

    /// <summary>
    /// One-shot animation played at the next landing and then cleared; an empty value means none.
    /// </summary>
    protected string animationOnLand = string.Empty;

    /// <summary>
    /// Returns true only when the grid accepts a real step. Rejected input (paused, already moving
    /// with moveOnMove, or a non-interruptible animation below the threshold) calls onInputIgnored
    /// and changes no other state.
    /// </summary>
    public virtual bool moveRelative(int xMove, int zMove, bool ignoreConnections = false)
    {
        if (pauseMovement)
            return false;

        if (isMoving() && moveOnMove)
        {
            onInputIgnored();
            return false;
        }
        if (!subAnimator.canInterrupt() && subAnimator.getCurrentAnimationInterp() <= interruptThreshold)
        {
            onInputIgnored();
            return false;
        }

        timeSinceLand = 0.0f;

        // A zero direction is a hop. Its duration is read after onHop has started a hop animation,
        // with a delay of 0, and it returns false.
        if (xMove == 0 && zMove == 0)
        {
            onHop();
            lastMoveX = xMove;
            lastMoveZ = zMove;
            setMoveDuration(subAnimator.getCurrentAnimationLength());
            moveTime = 0;
            delayTime = 0;
            moveIsHop = true;
            return false;
        }

        moveIsHop = false;

        // Captured before grid.moveCharacter, so these hold the old cell's pose.
        fromPos = grid.getPositionOf(this);
        fromRot = grid.getRotationOf(this);
        faceDirection(xMove, zMove);
        IGridValue newGridValue = null;

        LevelParser.GridTypes toGT = LevelParser.GridTypes.Null;
        LevelParser.GridTypes fromGT = LevelParser.GridTypes.Null;

        if (grid.moveCharacter(this, xMove, zMove, out newGridValue, out fromGT, out toGT, forceThrough || ignoreConnections) == true)
        {
            moveTime = 0;
            delayTime = 0;

            lastMoveX = xMove;
            lastMoveZ = zMove;
            // Read after the grid has moved the character, so these give the new cell's pose.
            toPos = grid.getPositionOf(this);
            toRot = grid.getRotationOf(this);

            //after we move, we should accept that potential grid value.
            bool animationCalled = acceptGridValue(newGridValue, fromGT);

            onMove(xMove, zMove, newGridValue, fromGT, toGT, animationCalled);
            return true;
        }
        else
        {
            // On refusal the target equals the start pose, so the character does not drift.
            toPos = fromPos;
            toRot = fromRot;
            onCancelledMove(xMove, zMove);

            lastMoveX = 0;
            lastMoveZ = 0;
        }

        return false;
    }


    protected virtual void onInputIgnored()
    {
    }

    /// <summary>
    /// hopAnimations must not be empty, because Random.Range(0, 0) returns 0 and the index would
    /// throw. The dust effect keeps the model's yaw and is pitched to x = 270.
    /// </summary>
    protected virtual void onHop()
    {
        int rnd = (UnityEngine.Random.Range(0, hopAnimations.Length));
        subAnimator.play(hopAnimations[rnd], false, true);

        ParticleGroupPrime particleGroup = particlePool.getParticleGroupUsingName("MoveStillGroup");
        if (particleGroup)
        {
            particleGroup.setPosition(cachedTransform.position);
            Vector3 rot = modelHandle.eulerAngles;
            rot.x = 270;

            particleGroup.setRotation(Quaternion.Euler(rot));
            particleGroup.play();
        }
    }

    /// <summary>
    /// Breaks the same-type streak, then plays a random cancel animation with the same dust effect
    /// as a hop; cancelMoveAnimations must not be empty.
    /// </summary>
    protected virtual void onCancelledMove(int dirX, int dirZ)
    {
        consequtiveGridTypes = 0;
        int rnd = (UnityEngine.Random.Range(0, cancelMoveAnimations.Length));
        subAnimator.play(cancelMoveAnimations[rnd], false, true);

        ParticleGroupPrime particleGroup = particlePool.getParticleGroupUsingName("MoveStillGroup");
        if (particleGroup)
        {
            particleGroup.setPosition(cachedTransform.position);
            Vector3 rot = modelHandle.eulerAngles;
            rot.x = 270;

            particleGroup.setRotation(Quaternion.Euler(rot));
            particleGroup.play();
        }
    }

    /// <summary>
    /// Updates the same-type streak, plays a move animation only if acceptGridValue did not start
    /// one, and places the MoveGroup effect at the destination.
    /// </summary>
    protected virtual void onMove(int dirX, int dirZ, IGridValue gridValue, LevelParser.GridTypes fromGridType, LevelParser.GridTypes toGridType, bool animationCalled)
    {
        if (lastGridType == toGridType)
        {
            ++consequtiveGridTypes;
        }
        else
        {
            lastGridType = toGridType;
            consequtiveGridTypes = 0;
        }


        if (!animationCalled)//if we have not called an animation, call a move animation now!
        {
            int rnd = (UnityEngine.Random.Range(0, moveAnimations.Length));
            subAnimator.play(moveAnimations[rnd], false, true);
        }

        ParticleGroupPrime particleGroup = particlePool.getParticleGroupUsingName("MoveGroup");
        if (particleGroup)
        {
            particleGroup.setPosition(toPos);
            Vector3 rot = modelHandle.eulerAngles;
            // The effect is turned by the model's Euler angles plus (0, 180, 90).
            rot += new Vector3(0, 180, 90);
            particleGroup.setRotation(Quaternion.Euler(rot));
            particleGroup.play();
        }
    }

    /// <summary>
    /// x takes priority over z: +x gives 90, -z gives 180, -x gives 270, and +z or (0,0) gives 0.
    /// For example, (1,-1) gives 90.
    /// </summary>
    public virtual void faceDirection(int xDir, int zDir)
    {
        float newRotY = 0.0f;
        if (xDir > 0)
            newRotY = 90.0f;
        else if (zDir < 0)
            newRotY = 180.0f;
        else if (xDir < 0)
            newRotY = 270.0f;

        Vector3 model = modelHandle.localEulerAngles;
        model.y = newRotY;
        modelHandle.localEulerAngles = model;
    }

    /// <summary>
    /// Returns whether an animation was triggered. Values arriving from an Armory_Spawner are
    /// refused, a Matchable goes to addGridValue with x and y passed through (default -1), a Rock
    /// goes to addRock and returns true, and anything else returns false.
    /// </summary>
    public virtual bool acceptGridValue(IGridValue gridObject, LevelParser.GridTypes fromGridType, int x = -1, int y = -1)
    {
        if (gridObject != null)
        {
            if (fromGridType == LevelParser.GridTypes.Armory_Spawner)
            {
                return false;
            }
            else if (gridObject is Matchable)
            {
                return addGridValue(gridObject, x, y);
            }
            else if (gridObject is Rock)
            {
                addRock(gridObject);
                return true;
            }
        }

        return false;
    }

    protected virtual bool addGridValue(IGridValue gridValue, int x, int y)
    {
        return false;
    }

    protected virtual void addRock(IGridValue gridObject)
    {
    }

    public virtual bool spotOccupiedBy(IGridValue gridValue, int xDir, int zDir)
    {
        return false;
    }

    /// <summary>
    /// True while either timer runs, except during a hop.
    /// </summary>
    public bool isMoving()
    {
        if ((moveTime >= 0 || delayTime >= 0) && !moveIsHop)
            return true;

        return false;
    }

    /// <summary>
    /// Picks uniformly from animations, which must not be empty.
    /// </summary>
    protected void playRandomAnimationFrom(ref string[] animations, bool loop, bool interruptible = true)
    {
        int rnd = (UnityEngine.Random.Range(0, animations.Length));
        subAnimator.play(animations[rnd], loop, interruptible);
    }

    /// <summary>
    /// The new values stay in effect for later steps until this is called again.
    /// </summary>
    protected void setMoveDuration(float newMoveDuration, float newDelayDuration = 0)
    {
        moveDuration = newMoveDuration;
        delayDuration = newDelayDuration;
    }

    public virtual bool containsType(LevelParser.GridTypes gridType)
    {
        return false;
    }

    public LevelParser.GridTypes getGridType()
    {
        return LevelParser.GridTypes.Character;
    }

    /// <summary>
    /// winLoseType, cast to int, indexes winLoseAnimations; an out-of-range index or an empty entry
    /// skips the animation. The character still turns to yaw 180.
    /// </summary>
    public virtual void notifyRoundComplete(BaseGameState.WinLoseTypes winLoseType)
    {
        if ((int)winLoseType < winLoseAnimations.Length && winLoseAnimations[(int)winLoseType] != string.Empty)
        {
            subAnimator.play(winLoseAnimations[(int)winLoseType], false, false);
        }
        faceDirection(0, -1);
    }

    /// <summary>
    /// Skips the call if the animation is already current, so it is not restarted.
    /// </summary>
    public virtual void onExtraMoves()
    {
        if (subAnimator.getCurrentAnimationName() != onExtraMovesAnimation)
            subAnimator.play(onExtraMovesAnimation, false, false);
    }

    /// <summary>
    /// Checked first in moveRelative; it blocks new steps but does not halt a step already being
    /// interpolated.
    /// </summary>
    protected bool pauseMovement = false;

    public void setPauseMovement(bool val)
    {
        pauseMovement = val;
    }

    public bool isMovementPaused()
    {
        return pauseMovement;
    }

    /// <summary>
    /// Only records the goal and callback; the stepping happens in externalUpdate through
    /// _updateAutoMove.
    /// </summary>
    public void automateMovementToCell(Vector2 endCell, bool preAnimated, AutomatedMovementCompleteCallback callback = null)
    {
        goalCell = endCell;
        doAutomate = true;
        this.preAnimated = true;
        automatedMovementCallback = callback;
    }

    /// <summary>
    /// Characters do nothing when a turn is taken.
    /// </summary>
    public void turnTaken(int turns)
    {
    }


    /// <summary>
    /// Characters do nothing here when removed from the scene.
    /// </summary>
    public void removeFromScene()
    {
    }
}
