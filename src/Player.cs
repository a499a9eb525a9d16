/*
 * Drives the player rabbit on the grid, adding stack handling, animation choice, sound events and
 * achievement tracking on top of the grid character's movement. Each frame the owner calls
 * externalUpdate, which ticks the match stack, the overstack warning blink, the overstack and bone
 * timers, and any immediate powerup being cleared. Pickups arrive through addGridValue and go onto
 * the match stack; when the stack refuses one, the overstack sequence runs at once or waits for
 * onLand. A successful moveRelative marks the stack unsafe to clear and onLand marks it safe
 * again, finishing other deferred work too. Match and recipe callbacks from the stack feed the
 * idle animations and the data the round-end achievements read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : GridCharacter {
    /// <summary>
    /// Base capacity of the match stack; init adds the BiggerStack powerup count on top of this.
    /// </summary>
    public const int STACK_HEIGHT = 7;
    /// <summary>
    /// Capacity handed to matchStack.init; increaseStackHeight resets it from STACK_HEIGHT plus an
    /// amount rather than adding to it.
    /// </summary>
    private int maxStackHeight = Player.STACK_HEIGHT;
    /// <summary>
    /// Seconds after landing (timeSinceLand) before the pending-move animation may start.
    /// </summary>
    private const float PENDING_MOVE_COOLOFF = 0.5f;
    /// <summary>
    /// Length in seconds of one blink cycle while the overstack warning is on.
    /// </summary>
    private const float BLINK_DURATION = 0.6667f;
    /// <summary>
    /// Seconds between onExtraMoves showing the bone and throwBone firing.
    /// </summary>
    private const float BONE_TIMER_DURATION = 1f;

    public MatchStack matchStack;
    public Dog theDog;

    public Transform lookAtMeTransform;

    /// <summary>
    /// Set when the stack rejects a pickup mid-move, so onLand runs the overstack intro once the
    /// rabbit is down.
    /// </summary>
    private bool overstackOnLand = false;
    /// <summary>
    /// Countdown for the overstack outro, negative when idle; overstack(true) sets it to 4.25 and
    /// externalUpdate calls overstack(false) when it reaches zero.
    /// </summary>
    private float overstackT = -1;
    /// <summary>
    /// Invoked by overstack on both intro and outro with no null check, so it must be registered
    /// before any pickup can overstack.
    /// </summary>
    private OverstackCallback overstackCallback;
    public string overstackAnimation = string.Empty;
    public Block[] blocks = new Block[3];
    /// <summary>
    /// Immediate powerup taken on the current move; externalUpdate ticks it until it reports
    /// removed, and onLand clears it if the rabbit was moving at pickup.
    /// </summary>
    private Matchable clearMatchableOnLand;
    public string[] stackHeightIdles;
    public string pendingMoveAnimation = string.Empty;
    private bool isMovePending = false;
    public Material[] blinkMaterials;
    public GameObject bodyBatch;
    /// <summary>
    /// Set once the body renderer's material has been put into the last blinkMaterials slot.
    /// </summary>
    private bool foundBatchMaterial = false;
    /// <summary>
    /// False while the materials show a blink color, so the reset to defaultColor runs only after a
    /// warning ends.
    /// </summary>
    private bool colorSet = true;
    private float blinkT;
    public AnimationCurve blinkCurve;
    public Color defaultColor = Color.gray;
    public Color blinkColor = Color.red;
    public ConstrainedLook[] lookScriptsNeck;
    public ConstrainedEyeLook[] lookScriptsPupils;
    public GameObject dogBonePrefab;
    public Transform boneHandle;
    public Transform signTransform; // The transform of the "sign" on the rabbit you would actually see. (instead of using the actual transform of the rabbit.)
	/// <summary>
	/// Bone throw timer: negative when idle, counted up from zero by externalUpdate after
	/// onExtraMoves.
	/// </summary>
	private float boneT = -1f;

#region Achievement tracking variables

    //for hop count achievements
    private int hopCount = 0;
    //for overstacking achievements
    private int overstackCount = 0;
    //for invalid move achievements
    private int invalidMoves = 0;
    //used for best last veggie in wet mud imp
    private bool lastPickupCameFromMud = false;
    /// <summary>
    /// Match index of the last veggie picked up from mud, compared with lastMatchIndex at a win.
    /// </summary>
    private int lastMudPickupIndex = -1;
    /// <summary>
    /// Last match index reported by a pre-match or recipe callback; -1 until one arrives.
    /// </summary>
    private int lastMatchIndex = -1;
    //used for perfect toro achievement
    private int toroCount = 0;

    //visiting cells achievement
    bool[,] visitedCells;
    
#endregion Achievement tracking variables

    /// <summary>
    /// Cached in onPrefabsLoaded; every sound post checks it first, so no sounds are posted before
    /// that.
    /// </summary>
    private Fabric.EventManager FabricEventMgr = null;
	
	/// <summary>
	/// Set when the rabbit leaves a hole, so onLand snaps the wobble stack's top into place.
	/// </summary>
	private bool stackSnapQueued = false;

    #region monobehavior & callbacks

    /// <summary>
    /// Shared by all Player instances and created by the first one to wake.
    /// </summary>
    static Notify notify = null;
    void Awake() {
        if(notify == null) {
            notify = new Notify(GetType().Name);
        }
        _awake();

        moveOnMove = true;
    }

    /// <summary>
    /// Called when prefabs are done getting preloaded. (and executed by the service locator)
    /// </summary>
    public override void onPrefabsLoaded() {
        base.onPrefabsLoaded();

        // Init the stack in code for now.
        matchStack.init(maxStackHeight, particlePool);

        // Both callbacks go to the match stack, which calls matchCallback around matches and
        // recipeCallback before recipe matches.
        registerMatchCallback(matchCallback);
        registerRecipePreMatchCallback(recipeCallback);

        //if we're in the main menu, put the preset tiles on the rabbit's stack
        if(startIdle == "HopInPlace") {
            for(int i = 0; i < blocks.Length; i++) {
                if(blocks[i] != null) {
                    blocks[i].setMatchIndex(i);
                    matchStack.addMatchable(blocks[i], this);
                }
            }
        }

        // reset the Rabbit's blink materials to the default color
        for(int i = 0; i < blinkMaterials.Length; i++) {
            blinkMaterials[i].color = defaultColor;
        }

        // Looked up once; the dog code below checks it for null, so levels without a dog still
        // run.
        theDog = GameObject.FindObjectOfType(typeof(Dog)) as Dog;

        FabricEventMgr = Fabric.EventManager.Instance;
    }

    public override void externalUpdate(float deltaTime) {
        base.externalUpdate(deltaTime);

        matchStack.externalUpdate(deltaTime);
        if(matchStack.isOverstackWarningOn()) {
            //set blinking materials             
            if(!foundBatchMaterial) {
                // Renderer.material returns an instance for that renderer, and that instance goes
                // into the last slot so the body blinks with the other materials.
                Renderer render = bodyBatch.GetComponentInChildren<Renderer>();
                if(render) {
                    blinkMaterials[blinkMaterials.Length - 1] = render.material;
                    foundBatchMaterial = true;
                }
            }
            blinkT += deltaTime;
            // Wraps the timer into one cycle even after a long frame; e.g. blinkT 0.7 becomes
            // about 0.033, giving t about 0.05 on the curve.
            while(blinkT >= BLINK_DURATION) {
                blinkT -= BLINK_DURATION;
            }
            float t = blinkT / BLINK_DURATION;
            // The curve value sets how far toward blinkColor every material is tinted.
            Color c = Color.Lerp(defaultColor, blinkColor, blinkCurve.Evaluate(t));
            for(int i = 0; i < blinkMaterials.Length; i++) {
                blinkMaterials[i].color = c;
            }
            colorSet = false;

            // Nervous plays only while standing still and is not restarted if already playing.
            if(!isMoving() && subAnimator.getCurrentAnimationName() != "Nervous") {
                subAnimator.play("Nervous", true, true);
            }

        } else if(!colorSet) {
            for(int i = 0; i < blinkMaterials.Length; i++) {
                blinkMaterials[i].color = defaultColor;
            }
            // Colors reset at once, but the flag and idle wait until the rabbit stops, so this
            // branch repeats each frame until then.
            if(!isMoving()) {
                blinkT = 0.0f;
                colorSet = true;
                // Idle is not forced over the overstack animation.
                if(subAnimator.getCurrentAnimationName() != overstackAnimation) {
                    subAnimator.play(startIdle, true, true);
                }
            }
        }

        // Counts down the overstack outro started by overstack(true).
        if(overstackT >= 0) {
            overstackT -= deltaTime;
            if(overstackT <= 0) {
                overstackT = -1;
                overstack(false);
            }
        }

        // A pending move shows its animation only when standing still, more than
        // PENDING_MOVE_COOLOFF seconds after landing, and when the current animation can be
        // interrupted.
        if(!isMoving() && isMovePending) {
            if(timeSinceLand > PENDING_MOVE_COOLOFF) {
                if(subAnimator.canInterrupt()) {
                    if(subAnimator.getCurrentAnimationName() != pendingMoveAnimation) {
                        subAnimator.play(pendingMoveAnimation, true, true);
                    }
                }
            }
        }

        // The held immediate powerup is ticked here until it reports removed, then dropped.
        if(clearMatchableOnLand != null) {
            clearMatchableOnLand.externalUpdate(deltaTime);
            if(clearMatchableOnLand.isRemoved()) {
                clearMatchableOnLand = null;
            }
        }

        // After BONE_TIMER_DURATION seconds throwBone fires and sets boneT back to -1, which stops
        // this timer.
        if(boneT >= 0f) {
            boneT += deltaTime;
            if(boneT >= BONE_TIMER_DURATION) {
                throwBone();
            }
        }
    }

    #endregion

    public override void init() {
        base.init();

        // Empties the previous round's stack before capacity is set.
        matchStack.clear();

        subAnimator.setPreferredLinkAnimation("Breathe", stackHeightIdles[0]);
        //increase stack size if the player is using a bigger stack powerup
        PlayerProfileData profile = PlayerProfileData.Instance;

        // The stored powerup amount raises capacity; e.g. 2 gives 7 + 2 = 9 slots.
        uint powerupCount = profile.AmountOfPowerUp(ItemType.BiggerStack);
        if(powerupCount > 0) {
            increaseStackHeight((int)powerupCount);
        }

        //reset the achievement tracking variables when a new level starts
        hopCount = 0;
        overstackCount = 0;
        invalidMoves = 0;
        toroCount = 0;
        
        //setup matrix for visiting every cell
        if(LevelReader.Instance != null) {
            int cols = LevelReader.Instance.getCols();
            int rows = LevelReader.Instance.getRows();
            if(cols > 0 && rows > 0) {
                visitedCells = new bool[cols, rows];
                for(int col = 0; col < cols; ++col) {
                    for(int row = 0; row < rows; ++row) {
                        if(LevelReader.Instance.validSquare(LevelReader.Instance.getGridTypeAt(col, row))) {
                            visitedCells[col, row] = false;
                        } else {
                            visitedCells[col, row] = true;
                        }
                    }
                }
            }
        }
    }

    public override bool moveRelative(int xMove, int zMove, bool ignoreConnections = false) {
        // On success the stack is flagged unsafe to clear until onLand sets it back.
        bool result = base.moveRelative(xMove, zMove, ignoreConnections);
        if(result) {
            matchStack.setSafeToClear(false);
            
            // hopCount is zeroed on every successful move.
            hopCount = 0;
        }
        // Any pending-move animation is dropped whether or not the move happened.
        isMovePending = false;
        return result;
    }

    protected override bool addGridValue(IGridValue gridValue, int x, int y) {
		// Seeds are never picked up; false tells the caller nothing was taken.
		if(gridValue is Seed) { return false; }
        //If we are passed default value for x AND y we should request the value from the grid location we're currently standing on... overloading is wordy
        if(x == -1 || y == -1)
            gridValue = grid.requestGridValueAt(this);
        else
            gridValue = grid.requestGridValueAt(x, y, this);
        if(FabricEventMgr) {
            int matchIndex, matchAmount;
            // Reads the top depth before adding, so the pickup sound matches the stack as it was.
            matchStack.getTopDepth(out matchIndex, out matchAmount, false);
            string fabricEvent = ("Rabbit/PickUp/" + matchAmount);
            FabricEventMgr.PostEvent(fabricEvent);
            FabricEventMgr.PostEvent("Rabbit/PickupEmote");
        }

        //if the item is immediate mark it as active and return
        if(((Matchable)gridValue).isImmediate()) {
            // The powerup kind is the grid type's offset from GrownPowerup.
            GrownPowerupTypes.Type type = (GrownPowerupTypes.Type)(gridValue.getGridType() - LevelParser.GridTypes.GrownPowerup);
            switch(type) {
            case GrownPowerupTypes.Type.SeedPacket:
                subAnimator.play("GroundPoundStrong", false, false);
                // Seed packet timing uses 40% of the ground pound length as move time and 25% as
                // delay.
                setMoveDuration(subAnimator.getCurrentAnimationLength() * 0.4f, subAnimator.getCurrentAnimationLength() * 0.25f);
                break;
            case GrownPowerupTypes.Type.WeedWhacker:
                subAnimator.play("PickupHeavy", false, false);
                setMoveDuration(DEFAULT_MOVE_DURATION, subAnimator.getCurrentAnimationLength() * 1f);
                subAnimator.setPreferredLinkAnimation("PickupHeavy", "HopSmall");
                break;

            }

            ((Matchable)gridValue).setOwner(this);
            // Immediate powerups never enter the stack; they are kept here, cleared now if
            // standing still or by onLand otherwise, and movement is paused.
            clearMatchableOnLand = ((Matchable)gridValue);
            if(theDog != null) {
                theDog.resetToTop(false);
            }
            if(!isMoving()) {
                if(!clearMatchableOnLand.isCleared()) {
                    clearMatchableOnLand.clear();
                    if(type == GrownPowerupTypes.Type.WeedWhacker) {
                        ((GP_WeedWacker)clearMatchableOnLand).launch();
                    }
                }
            }
            pauseMovement = true;
            return true;
        } else {
            //play animation
            int pickupIndex = UnityEngine.Random.Range(0, pickupAnimations.Length);
            subAnimator.play(pickupAnimations[pickupIndex], false, true);

            if(matchStack.addMatchable((Matchable)gridValue, this)) {
                // The idle follows stack height, clamped to the idles available; e.g. 9 blocks
                // with 8 idles uses the last one.
                int linkIndex = Mathf.Clamp(matchStack.getStackCount(), 0, stackHeightIdles.Length - 1);
                subAnimator.setPreferredLinkAnimation("Breathe", stackHeightIdles[linkIndex]);

                //if the player has to pause after picking up, tell the actor not to move
                if(gridValue is GrownPowerup && ((Matchable)gridValue).isImmediate()) {
                    pauseMovement = true;
                }

                //achievement stuff
                if(PlayerProfileData.Instance != null) {
                    PlayerProfileData.Instance.addBlocksCollected(1, false);
                    // Progress is the fraction of 10000, clamped to 0..1; e.g. 2500 collected
                    // reports 0.25.
                    StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.Collect10000Veggies, Mathf.Clamp(PlayerProfileData.Instance.blocksCollected / (float)10000, 0f, 1f));
                }


                //if the last grid type was mud we save it for the best veggie in wet mud achievement
                lastPickupCameFromMud = (lastGridType == LevelParser.GridTypes.Mud);
                if(lastPickupCameFromMud) {
                    lastMudPickupIndex = ((Matchable)gridValue).getMatchIndex();
                }
            } else {
                // A rejected pickup means overstack, deferred to onLand while moving so it starts
                // once the rabbit is down.
                if(isMoving()) {
                    overstackOnLand = true;
                } else {
                    overstack(true);
                }
            }
            // Returns true even on overstack, so the grid value counts as taken.
            return true;
        }
    }

    protected override void addRock(IGridValue gridValue) {
		// The rock on the rabbit's own cell is removed and the whole stack topples.
		gridValue = grid.requestGridValueAt(this);
        gridValue.removeFromScene();
        clearStack();
    }

    protected override void onInputIgnored() {
        base.onInputIgnored();

        // Attempt to twist if we're on mud
        if(subAnimator.getCurrentAnimationName() == "MudLoop") {
            subAnimator.play("MudTwist", false, true);
        }
    }

    protected override void onHop() {
        base.onHop();

        hopCount++;
        // Reported only on exactly the 21st hop since the counter was last zeroed.
        if(hopCount == 21) {
            StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.JumpTwentyOneTimes, 1);
        }    

        LevelParser.GridTypes fromType = grid.getGridTypeOf(this);
        //Hide the rabbit hole...
        if(fromType == LevelParser.GridTypes.RabbitHole) {
            subAnimator.play("RabbitHoleEnter", false, true);
            setMoveDuration(subAnimator.getCurrentAnimationLength(), 0);
        }
        _playHop(fromType);
    }

    protected override void onCancelledMove(int dirX, int dirZ) {
        base.onCancelledMove(dirX, dirZ);

        // A win with zero invalid moves, on a level with fences or ramps, earns an achievement.
        invalidMoves++;

        if(FabricEventMgr) {
            FabricEventMgr.PostEvent("Rabbit/InvalidMove");
            FabricEventMgr.PostEvent("Rabbit/Hop/Wood");
        }
    }

    protected override void onMove(int dirX, int dirZ, IGridValue gridValue,
                                   LevelParser.GridTypes fromGridType, LevelParser.GridTypes toGridType, bool animationCalled) {

        // Resets timing to the default unless the current animation can't be interrupted, in which
        // case earlier timing stays.
        if(subAnimator.canInterrupt()) {
            setMoveDuration(DEFAULT_MOVE_DURATION, 0);
        }
        bool playDefaultMoveAnimation = true;
        bool playHopFmodEvent = true;

        // The branches below pick special animations; each that does clears
        // playDefaultMoveAnimation, and most also clear playHopFmodEvent.
        if(fromGridType == LevelParser.GridTypes.Mud) {
            //Test to see we have no powerups...
            if(clearMatchableOnLand == null) {
                playDefaultMoveAnimation = false;
                if(toGridType != LevelParser.GridTypes.Mud) {
                    subAnimator.play("MudLand", false, true);
                    playHopFmodEvent = false;
                } else {
                    if(subAnimator.getCurrentAnimationName() != "MudLoop" &&
                        subAnimator.getCurrentAnimationName() != "MudTwist") {
                        subAnimator.play("MudLoop", true, true);
                    }
                    // Each consecutive mud square lengthens the move by 0.05 s; e.g. 3 gives
                    // 0.16625 + 0.15 = 0.31625 s.
                    float mudMoveDuration = 0.16625f + consequtiveGridTypes * 0.05f;
                    setMoveDuration(mudMoveDuration, 0);

                }
            }
        } else if(fromGridType == LevelParser.GridTypes.Spring) {
            playDefaultMoveAnimation = false;
            playHopFmodEvent = false;
            subAnimator.play("Spring", false, true);
            float inpAdjust = 0.075f;
            // The spring animation is split into a 0.075 s delay and a move of its length minus
            // 0.15 s.
            setMoveDuration(subAnimator.getCurrentAnimationLength() - inpAdjust * 2f, inpAdjust);
        } else if(fromGridType == LevelParser.GridTypes.RabbitHole || toGridType == LevelParser.GridTypes.RabbitHole) {
            playDefaultMoveAnimation = false;
            playHopFmodEvent = false;

            // A hole-to-hole move is the automatic exit: facing down, no move time, and the stack
            // top snapped on landing.
            if(fromGridType == LevelParser.GridTypes.RabbitHole && toGridType == LevelParser.GridTypes.RabbitHole) {
                //the rabbit auto-"moved" out of the rabbit hole...
                faceDirection(0, -1);

                subAnimator.play("RabbitExitHole", false, true);
                setMoveDuration(0, 0);
                stackSnapQueued = true;
            } else if(toGridType == LevelParser.GridTypes.RabbitHole) {
                subAnimator.play("RabbitHoleEnter", false, true);
                setMoveDuration(subAnimator.getCurrentAnimationLength(), 0);
            } else if(fromGridType == LevelParser.GridTypes.RabbitHole) {
                playDefaultMoveAnimation = true;
            } else {
                //cover the rabbit and put him back in the level...                
                subAnimator.play("RabbitExitHole", false, true);
                setMoveDuration(subAnimator.getCurrentAnimationLength(), 0);
            }
        }

        // The toro check runs only when a dog exists, the move is horizontal, and the default
        // animation would play.
        if(theDog != null && playDefaultMoveAnimation && dirX != 0 && dirZ == 0) {
            //check for faux-toro (aka toros button mashing)
            Vector2 dogCell = grid.getCellOf(theDog);
            //we check the cell we were in before the move
            Vector2 lastCell = grid.getCellOf(this) - new Vector2(dirX, dirZ);
            // Needs the dog in the same column as the cell just left, with dog row minus that row
            // at most 2, and that cell not on the last row; e.g. leaving (2,3) with the dog at
            // (2,5) qualifies.
            if(dogCell.x == lastCell.x) {
                notify.Info("dog Y " + dogCell.y + "  my Y " + lastCell.y);
                if((dogCell.y - lastCell.y <= 2) && (lastCell.y < (grid.getRows() - 1))) {
                    subAnimator.play("Toro", false, true);
                    setMoveDuration(subAnimator.getCurrentAnimationLength(), 0);
                    toroCount++;
                    // Reported once, on exactly the third toro of the level.
                    if(toroCount == 3) {
                        StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.ToroDogThreeTimesInOneLevel, 1);
                    }
                    //make sure we use the right fmod event
                    playHopFmodEvent = false;
                    playDefaultMoveAnimation = false;
                    if(FabricEventMgr) {
                        FabricEventMgr.PostEvent("Rabbit/Toro");
                        FabricEventMgr.PostEvent("Toro");
                    }
                }
            }
        }

        // Special moves zero the hop counter and add one to the saved total hops; default hops add
        // nothing in this block.
        if(!playHopFmodEvent) {
            hopCount = 0;
            //achievement story
            if(PlayerProfileData.Instance != null) {
                PlayerProfileData.Instance.addHops(1, false);
                StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.Hop5000Hops, Mathf.Clamp(PlayerProfileData.Instance.hopCount / (float)5000, 0f, 1f));
            }
        }

        //base class will call this if we need it... double calling --- bad
        base.onMove(dirX, dirZ, gridValue, fromGridType, toGridType, animationCalled || !playDefaultMoveAnimation);

        ///setup visited variables for achievement
        if(LevelReader.Instance != null) {
            // Marks both the new cell and the one just left, then scans the grid and reports when
            // every cell is visited; the scan stops at the first unvisited cell.
            Vector2 colRow = grid.getCellOf(this);
            Vector2 lastCol = colRow - new Vector2(dirX, dirZ);
            if(grid.inBounds((int)colRow.x, (int)colRow.y, false) && visitedCells != null) {
                visitedCells[(int)colRow.x, (int)colRow.y] = true;
            }
            if(grid.inBounds((int)lastCol.x, (int)lastCol.y, false) && visitedCells != null) {
                visitedCells[(int)lastCol.x, (int)lastCol.y] = true;
            }
            bool hitEveryCell = true;
            for(int col = 0; col < LevelReader.Instance.getCols(); ++col) {
                for(int row = 0; row < LevelReader.Instance.getRows(); ++row) {
                    if(visitedCells != null) {
                        if(!visitedCells[col, row]) {
                            hitEveryCell = false;
                            break;
                        }
                    }
                }
                if(!hitEveryCell) {
                    break;
                }
            }
            if(hitEveryCell) {
                StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.VisitEverySpotOnTheBoardInOneLevel, 1);
            }
        }//end visited cells achievement

        // Default moves post the surface sound for the cell left.
        if(FabricEventMgr && playHopFmodEvent) {
            _playHop(fromGridType);
        }
    }

    protected override void onLand() {
        // The snap runs before base.onLand.
        if(stackSnapQueued) {
            stackSnapQueued = false;
            matchStack.wobbleStack.SnapTop();
        }

        // The stack may be cleared again now that the rabbit is down, pairing with moveRelative.
        matchStack.setSafeToClear(true);

        base.onLand();
        // Runs the overstack deferred by a pickup during the move.
        if(overstackOnLand) {
            overstackOnLand = false;
            overstack(true);
        }

        // Clears a held immediate powerup picked up while moving.
        if(clearMatchableOnLand != null) {
            if(!clearMatchableOnLand.isCleared()) {
                clearMatchableOnLand.clear();
            }
        }
    }

    /// <summary>
    /// Kickoff this instance. Called by the dog when it kicks the Rabbit
    /// </summary>
    public void kickoff(int xDir, int zDir) {
        // The stack is emptied first; the kick moves three cells in the given direction, e.g.
        // (1,0) to three columns right, ignoring grid connections.
        matchStack.clear();
        int kickRangeAmount = 3;
        moveRelative(xDir * kickRangeAmount, zDir * kickRangeAmount, true);
        subAnimator.play("KickedByDog", false, false);
        // Move time is the kicked animation length minus 0.25 s.
        setMoveDuration(subAnimator.getCurrentAnimationLength() - 0.25f, 0);

        hopCount = 0;
    }

    /// <summary>
    /// intro true starts the overstack: animation, 4.25 s timer, facing down, sounds, count and the
    /// stack's own coroutine; false, called by the timer, returns to the idle and the lowest stack
    /// idle.
    /// </summary>
    private void overstack(bool intro) {
        if(intro) {
            subAnimator.play(overstackAnimation, false, false);
            overstackT = 4.25f;
            faceDirection(0, -1);

            if(FabricEventMgr) {
                FabricEventMgr.PostEvent("Rabbit/Overstacked");
                FabricEventMgr.PostEvent("Overstack/OnOverstack");
            }

            overstackCount++;

            StartCoroutine(matchStack.overstack());
        } else {
            subAnimator.play(startIdle, false, true);
            subAnimator.setPreferredLinkAnimation("Breathe", stackHeightIdles[0]);
        }
        // The listener is told on both intro and outro.
        overstackCallback(intro);

    }

    public void clearStack() {
        subAnimator.play("StackToppled", false, false);
        matchStack.clear();
    }

    public void increaseStackHeight(int amount) {
        // Capacity is base plus amount, not added to the current value; the stack is
        // re-initialised only when it changes.
        maxStackHeight = Player.STACK_HEIGHT + amount;
        if(matchStack.getMaxHeight() != maxStackHeight){
            matchStack.init(maxStackHeight, particlePool);
        }
    }

    public override bool containsType(LevelParser.GridTypes gridType) {
        return matchStack.containsType(gridType);
    }

    public void getTopDepth(out int matchIndex, out int matchAmount) {
        // Passes true where addGridValue passes false to the same stack query.
        matchStack.getTopDepth(out matchIndex, out matchAmount, true);
    }

    //Trigger match animations and logic
    public void matchCallback(bool preMatch, int matchIndex, int matchAmount, int crates, bool isSandwich, bool pendingSandwich, bool ignoreTurn) {
        // preMatch true picks the clear animation (MatchClearMore when nothing uncleared remains),
        // plays it now or on landing, starts the sounds and records achievements; false re-picks
        // the idle from what remains.
        if(preMatch) {
            string animationName = "MatchClearNormal";
            if(matchStack.getUnclearedStackCount() <= 0) {
                animationName = "MatchClearMore";
            }

            if(isMoving()) {
                animationOnLand = animationName;
            } else {
                subAnimator.play(animationName, false, true);
            }
            // Started by name, so the coroutine receives matchAmount as its single argument.
            StartCoroutine("matchSounds", matchAmount);

            //achievement stuff
            if(matchAmount >= 7) {
                StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.ClearAStackOf7, 1f);
            }
            if(PlayerProfileData.Instance != null) {
                PlayerProfileData.Instance.addSandwichMatches(1, false);
                StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.Make25SandwichMatches, Mathf.Clamp(PlayerProfileData.Instance.sandwichMatches / (float)25, 0f, 1f));
            }
            // -1 is not stored, so the previous index survives.
            if(matchIndex != -1) {
                lastMatchIndex = matchIndex;
            }
        } else {
            int linkIndex = Mathf.Clamp(matchStack.getUnclearedStackCount(), 0, stackHeightIdles.Length - 1);
            subAnimator.setPreferredLinkAnimation("Breathe", stackHeightIdles[linkIndex]);
        }
    }

	public void registerMatchCallback(MatchCallback matchCallback) {
		matchStack.registerMatchCallback(matchCallback);
	}

	public void recipeCallback(int amount, int[] matchIndices) {
        //check for best last veggie
        int lastMatchIndex = matchIndices[amount - 1];
        if(lastMatchIndex == -1) {
            for(int i = amount - 2; i >= 0 && lastMatchIndex == -1; i-- ) {
                lastMatchIndex = matchIndices[i];
            }
        }
        this.lastMatchIndex = lastMatchIndex;
	}

    public override void notifyRoundComplete(BaseGameState.WinLoseTypes winLoseType) {
        base.notifyRoundComplete(winLoseType);
        if(winLoseType == BaseGameState.WinLoseTypes.Win) {
			if(Fabric.EventManager.Instance != null) {
				Fabric.EventManager.Instance.PostEvent("Rabbit/Win");
			}
            if(overstackCount >= 1) {
                StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.CompleteOverstacking1Time, 1);
            }
            // The no-invalid-move achievement counts only on levels with fences or ramps.
            if(LevelReader.Instance.hasFences() || LevelReader.Instance.hasObstacle(ObstacleTypes.Type.Ramp)) {
                if(invalidMoves == 0) {
                    StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.CompleteWithoutInvalidMove,1);
                }
            }
            // The mud slide needs the last pickup to have come from mud and its match index to
            // equal the last matched index.
            if(lastPickupCameFromMud) {
                if(lastMudPickupIndex == lastMatchIndex) {
                    StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.MudSlideIntoFinalVeggie,1);
                }
            }
            
        } else {
            if(Fabric.EventManager.Instance != null) {
                Fabric.EventManager.Instance.PostEvent("Rabbit/Lose");
            }
        }
        // Any held immediate powerup is ended and released whatever the result.
        if(clearMatchableOnLand != null) {
            clearMatchableOnLand.endMatch();
            clearMatchableOnLand = null;
        }
    }

	public void registerRecipePreMatchCallback(RecipeCallback callback) {
		matchStack.registerRecipePreMatchCallback(callback);
	}

    private IEnumerator matchSounds(int matchAmount) {
        if(FabricEventMgr) {
            FabricEventMgr.PostEvent("Rabbit/Match/Swirl");
        }
        // Swirl first, then 0.4 s later the amount-specific sound.
        yield return new WaitForSeconds(0.4f);

        if(FabricEventMgr) {
            // Rabbit/Match/{matchAmount}
			string eventName = "Rabbit/Match/" + Mathf.Clamp(matchAmount, 3, 8).ToString();
            FabricEventMgr.PostEvent(eventName);
        }
    }

    public void registerOverstackCallback(OverstackCallback callback) {
        overstackCallback = callback;
    }

    public void PlayerAnimation(string animationName, bool loop) {
        subAnimator.play(animationName, loop, true);
    }

    public void resetBlinking() {
        for(int i = 0; i < blinkMaterials.Length; i++) {
            blinkMaterials[i].color = defaultColor;
        }
    }

    public void setLookTransform(Transform t) {
        foreach(ConstrainedLook lookScript in lookScriptsNeck) {
            lookScript.Target = t;
        }
        foreach(ConstrainedEyeLook lookScript in lookScriptsPupils) {
            lookScript.Target = t;
        }
    }

    /// <summary>
    /// Weights scale by per-part factors; with the defaults, w = 1 gives neck 0.3 and pupils 1.
    /// </summary>
    public void setLookWeight(float w, float pupilWeightFactor = 1, float neckWeightFactor = 0.3f) {
        foreach(ConstrainedLook lookScript in lookScriptsNeck) {
            lookScript.LookWeightFactor = w * neckWeightFactor;
        }
        foreach(ConstrainedEyeLook lookScript in lookScriptsPupils) {
            lookScript.LookWeightFactor = w * pupilWeightFactor;
        }
    }

    public Transform getStackTopTransform() {
        return matchStack.getStackTopTransform();
    }

    public void movePending(bool val) {
        isMovePending = val;
    }

    public int getMatchesSinceObjective() {
        return matchStack.getMatchesSinceObjective();
    }

    public void playIntro(bool isSetup) {
        if(isSetup) {
            //play "two frame" intro setup
            subAnimator.play("IntroSetup", true, true);
            // Updating at zero time applies the setup pose at once.
            subAnimator.manualUpdate(0f);
        } else {
            subAnimator.play("Intro", false, false);
        }
    }

    public Transform getSignTransform() {
        return signTransform;
    }

    public override void onExtraMoves() {
        base.onExtraMoves();
        // Shows the bone in hand and starts the timer externalUpdate uses to throw it.
        boneHandle.GetComponentInChildren<Renderer>().enabled = true;

        boneT = 0f;
    }

    public void throwBone() {
        // The guard allows one throw per onExtraMoves; boneT -1 afterwards stops the timer.
        if(boneT >= 0f) {
            GameObject bone = (GameObject)Instantiate(dogBonePrefab);
            bone.transform.position = boneHandle.position;
            bone.transform.rotation = boneHandle.rotation;
            boneHandle.GetComponentInChildren<Renderer>().enabled = false;

            DogBone db = bone.GetComponent<DogBone>();
            // The dog is looked up at throw time; the bone heads to its position and reports
            // through the dog's callback.
            Dog d = GameObject.FindObjectOfType(typeof(Dog)) as Dog;
            db.throwBone(d.transform.position, d.dogBoneCallback);
            boneT = -1f;
        }
    }

    public bool isMatchPending() {
        return matchStack.isMatchPending();
    }
    

    private void _playHop(LevelParser.GridTypes type) {

        if(FabricEventMgr == null) { return; }

        // The sound follows the surface type; anything not wood, grass or mud uses dirt.
        if(type == LevelParser.GridTypes.Wood) {
            //Rabbit/Hop/Wood
            FabricEventMgr.PostEvent("Rabbit/Hop/Wood");
        } else if(type == LevelParser.GridTypes.Grass) {
            //Rabbit/Hop/Grass
            FabricEventMgr.PostEvent("Rabbit/Hop/Grass");
        } else if(type == LevelParser.GridTypes.Mud) {
            //Rabbit/Hop/Mud
            FabricEventMgr.PostEvent("Rabbit/Hop/Mud");
        } else {
            //Rabbit/Hop/Dirt
            FabricEventMgr.PostEvent("Rabbit/Hop/Dirt");
        }


    }

    public void setMainMenu(string animName) {
        startIdle = animName;
        subAnimator.setDefaultIdle(startIdle);
        subAnimator.play(startIdle, false, true);

        // Adds a 2 by 4 by 1 box collider and a TouchMeAlert whose receiver is this object, so the
        // look-at transform can be touched.
        lookAtMeTransform.gameObject.AddComponent<BoxCollider>();        
        BoxCollider boxCollider = lookAtMeTransform.gameObject.GetComponent<BoxCollider>();        
        boxCollider.size = new Vector3(2,4,1);

        lookAtMeTransform.gameObject.AddComponent<TouchMeAlert>();
        TouchMeAlert touchMeAlert = lookAtMeTransform.gameObject.GetComponent<TouchMeAlert>();
        touchMeAlert.messageReciever = gameObject;
    }
    public void TouchedAlert() {
        string animName = "TitleFlavor3";
        //only play if we're not currently in the "Flavor3" animation
        if(subAnimator.getCurrentAnimationName() != animName) {
            // Keeps progress: if the current animation was under 75% done, the new one jumps to
            // the same fraction, otherwise it starts from the beginning.
            float t = subAnimator.getCurrentAnimationInterp();
            subAnimator.play(animName, false, true);
            if(t < 0.75f) {
                subAnimator.jumpToInterp(t);
            }
        }
    }

    public void weedWhackerPull() {

        // Launches only if the held powerup is a weed whacker.
        if(clearMatchableOnLand != null && clearMatchableOnLand is GP_WeedWacker) {
            (clearMatchableOnLand as GP_WeedWacker).launch();
        }
    }

    public void onExit() {
        //send the total vegetables & total hops to the server
        if(PlayerProfileData.Instance != null) {
            // Saved hop, block and sandwich totals are synced on exit.
            PlayerProfileData.Instance.syncHopsBlocksAndSandwiches();
        }


        //I don't think this is necessary, but I'm just putting it here for hte sake of putting it here + safety
        if(clearMatchableOnLand != null) {
            clearMatchableOnLand.endMatch();
            clearMatchableOnLand = null;
        }
    }
}
