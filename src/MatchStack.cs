/*
 * Keeps a vertical stack of Matchable pieces, finds runs of matching pieces in it and moves those
 * runs through match, clear and removal. addMatchable appends a piece and calls matchCheck, which
 * uses stackSummary to find a run and then either marks it matched or clears it. Each run is
 * stored as a MatchableGroup in matchableToGroup, keyed by the run's first piece. Each frame,
 * externalUpdate advances the pieces, removes groups whose first piece reports removal, grants
 * clears that groups request, and reruns matchCheck after any removal. Registered callbacks hear
 * about each group when its clear is granted and again when it is removed, while overstack and
 * clear empty the whole stack.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class MatchStack : World3DMember
{
 

    /// <summary>
    /// A help help logging method
    /// </summary>
    private static Notify notify = null;

    // Use this for initialization
    void Awake()
    {
        // The logger is static, so it is created by the first instance to wake and then shared by
        // every later MatchStack.
        if (notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }
    
    }

    #region Member Variables

    // describs a group of matchables treated as one match
    private struct MatchableGroup
    {
        /// <summary>
        /// Pieces in stack order; the first entry is the key under which the group is stored in
        /// matchableToGroup.
        /// </summary>
        public Matchable[] matchables;
        public bool isSandwich;
        /// <summary>
        /// Set by matchCheck when another run is already waiting above this group at the moment the
        /// group clears immediately.
        /// </summary>
        public bool pendingSandwich;
        public bool isRecipe;

        /// <summary>
        /// pendingSandwich always starts false; matchCheck sets it later by copying the struct out
        /// of the dictionary and writing it back.
        /// </summary>
        public MatchableGroup(Matchable[] matchables, bool isSandwich, bool isRecipe)
        {
            this.matchables = matchables;
            this.isSandwich = isSandwich;
            this.isRecipe = isRecipe;
            pendingSandwich = false;
        }

        public int getSize()
        {
            return matchables.Length;
        }

        /// <summary>
        /// Counts only Block pieces that report isCrate; any other kind of Matchable adds nothing.
        /// </summary>
        public int getCrates()
        {
            int crates = 0;
            for (int i = 0; i < matchables.Length; i++)
            {
                if (matchables[i] is Block && ((Block)matchables[i]).isCrate())
                {
                    crates++;
                }
            }
            return crates;
        }

        /// <summary>
        /// Recipe groups have no single match index and report -1. Otherwise the index of the first
        /// non-wild piece is used, so [wild, wild, red] reports red's index; a group made only of
        /// wilds also gives -1.
        /// </summary>
        public int getMatchIndex()
        {
            if (isRecipe)
            {
                return -1;
            }
            for (int i = 0; i < matchables.Length; i++)
            {
                if (!matchables[i].isWild())
                {
                    return matchables[i].getMatchIndex();
                }
            }
            return -1;
        }
    }

    public WobbleStack wobbleStack;
    /// <summary>
    /// Stays -1 until init sets it, and the index buffers below are sized from it, so init must run
    /// before any piece is added.
    /// </summary>
    private int maxStackHeight = -1;

    /// <summary>
    /// Index 0 is the bottom of the stack; addMatchable appends at the top.
    /// </summary>
    private List<Matchable> matchableStack = new List<Matchable>();
    /// <summary>
    /// When false, clearCheck grants no clears, so groups requesting a clear wait until it is set
    /// true again.
    /// </summary>
    private bool safeToClear = true;
    /// <summary>
    /// Reused buffer for removeCheck, because entries cannot be removed from matchableToGroup while
    /// it is being enumerated.
    /// </summary>
    private List<Matchable> toRemove = new List<Matchable>();

    private List<MatchCallback> matchCallbacks = new List<MatchCallback>();
    private List<RecipeCallback> recipeCallbacks = new List<RecipeCallback>();
    private int minMatchHeight = 3;
    private GameStateManager gameStateManager;

    private ParticlePool particlePool;
    private ObjectMaker objectMaker;
    /// <summary>
    /// Only the first piece of each run is a key here, so this holds one entry per pending group,
    /// and isMatchPending tests whether it is empty.
    /// </summary>
    private Dictionary<Matchable, MatchableGroup> matchableToGroup = new Dictionary<Matchable, MatchableGroup>();
    /// <summary>
    /// Shared scratch buffers of length maxStackHeight. stackSummary, clearRecipe and getTopDepth
    /// all overwrite them, so a result must be used before the next of these calls.
    /// </summary>
    private int[] cachedValidIndices;
    private int[] cachedMatchIndices;
    /// <summary>
    /// Group structs handed back by removeCheck and clear, reused by getMatchableGroup.
    /// </summary>
    private List<MatchableGroup> matchableGroupPool = new List<MatchableGroup>();

    int matchesSinceObjective = 0;

    private Fabric.EventManager FabricEventMgr;

    const float OVERSTACK_DELAY = 1f;

    #endregion

    #region Init

    /// <summary>
    /// Must be called before addMatchable; it sets the height limit, the minimum run length passed
    /// to the wobble stack, and sizes the index buffers.
    /// </summary>
    public void init(int stackHeight, ParticlePool pPool)
    {
        maxStackHeight = stackHeight;
        particlePool = pPool;
        wobbleStack.init(maxStackHeight, minMatchHeight, pPool);
        cachedValidIndices = new int[maxStackHeight];
        cachedMatchIndices = new int[maxStackHeight];
    }

    /// <summary>
    /// Looks up the scene managers once; matchCheck, removeCheck and clear use gameStateManager
    /// afterwards without a null check.
    /// </summary>
    public override void onPrefabsLoaded()
    {
        gameStateManager = FindObjectOfType(typeof(GameStateManager)) as GameStateManager;
        objectMaker = FindObjectOfType(typeof(ObjectMaker)) as ObjectMaker;
        FabricEventMgr = Fabric.EventManager.Instance;
    }

    #endregion

    /// <summary>
    /// The order matters: pieces advance first, so removal and clear requests made this frame are
    /// seen at once. Removal runs before clear granting, so a removed group is never reported as a
    /// pre-match. matchCheck is rerun only after a removal, because that is when the pieces above
    /// can form a new run.
    /// </summary>
    public void externalUpdate(float deltaTime)
    {
        bool removed = false;
        for (int i = 0; i < matchableStack.Count; i++)
        {
            matchableStack[i].externalUpdate(deltaTime);
        }
        removed = removeCheck();
        clearCheck();
        if (removed)
        {
            matchCheck();
        }
    }

    private bool removeCheck()
    {
        bool removed = false;

        toRemove.Clear();
        // Only the first piece of a group is asked whether it is removed; the rest of the group
        // leaves with it.
        foreach(KeyValuePair<Matchable, MatchableGroup> entry in matchableToGroup)
        {
            MatchableGroup matchables = entry.Value;

            if (matchables.matchables[0].isRemoved())
            {
                bool horizontalMatch = false;
                int matchIndex = matchables.getMatchIndex();

                int crates = 0;
                int ordersFound = 0;
                // The remaining order count for this match index is read once per group. crates
                // and ordersFound are then passed by reference, so they add up across every piece
                // the group clears.
                int orders = ((GS_Order)gameStateManager.getGameStateType(BaseGameState.GameStateTypes.Order)).getRemainingMatches(matchIndex);
                for (int i = 0; i < matchables.getSize(); i++)
                {
                    int recipeIndex = -1;
                    if (matchables.isRecipe)
                    {
                        // For a recipe group, each piece gets its position in the group as its
                        // recipe index; other groups pass -1.
                        recipeIndex = i;
                    }
                    setClearParticles(matchables.matchables[i], matchIndex, matchables.getSize(),
                                      matchables.isSandwich,
                                      ref crates, ref ordersFound, orders,
                                      recipeIndex);
                    toRemove.Add(matchables.matchables[i]);
                }
                if (horizontalMatch)
                {
                    matchesSinceObjective = 0;
                }
                else
                {
                    matchesSinceObjective++;
                }

                // Post-match report: preMatch is false, after the particles have been started.
                reportMatch(matchables, false);
                removed = true;
            }
        }

        // Runs after the enumeration ends. Every piece is ended, taken off the wobble visuals and
        // dropped from the list, and the group struct, found only under its first piece, goes back
        // to the pool.
        for (int i = 0; i < toRemove.Count; i++)
        {
            if(matchableToGroup.ContainsKey(toRemove[i]))
            {
                matchableGroupPool.Add(matchableToGroup[toRemove[i]]);
                matchableToGroup.Remove(toRemove[i]);
            }
            toRemove[i].endMatch();
            wobbleStack.removeTransform(toRemove[i].transform);
            matchableStack.Remove(toRemove[i]);
        }

        return removed;
    }

    /// <summary>
    /// Only Block pieces spawn clear particles; other matchables return false and leave the
    /// counters unchanged.
    /// </summary>
    private bool setClearParticles(Matchable matchable, int matchIndex, int amount, bool isSandwich, 
                                   ref int crates, ref int ordersFound, int orders, int recipeIndex)
    {

        if (matchable is Block)
        {
            return ((Block)matchable).clearParticle(matchIndex, amount, isSandwich,
                                                    ref crates, ref ordersFound, orders, recipeIndex,
                                                    particlePool, objectMaker, gameStateManager);
        }

        return false;
    }

    private void clearCheck()
    {
        if(!safeToClear)
        {
            return;
        }

        foreach (KeyValuePair<Matchable, MatchableGroup> entry in matchableToGroup)
        {
            MatchableGroup matchables = entry.Value;

            // A group is granted only when its first piece asks; each piece then gets clearGranted
            // and the spin particle group, if the pool has one by that name.
            if (matchables.matchables[0].requestingClear())
            {
                for (int i = 0; i < matchables.getSize(); i++)
                {
                    matchables.matchables[i].clearGranted();
                    ParticleGroupPrime initialSpinGroup = particlePool.getParticleGroupUsingName("BlockSpinGroup");
                    if (initialSpinGroup)
                    {
                        matchables.matchables[i].setSpinParticles(initialSpinGroup);
                    }
                }

                // Pre-match report: preMatch is true, sent once the clear has been granted.
                reportMatch(matchables, true);
            }
        }
    }

    private void reportMatch(MatchableGroup matchableGroup, bool preMatch)
    {
        bool isSingleMatch = false;
        // A group of one piece, such as a single immediate piece, is flagged as a single match to
        // the callbacks.
        if(matchableGroup.getSize() <= 1)
        {
            isSingleMatch = true;
        }

        for (int i = 0; i < matchCallbacks.Count; i++)
        {
            // Every registered callback gets the same values for the group, worked out again for
            // each callback.
            matchCallbacks[i](preMatch, matchableGroup.getMatchIndex(), matchableGroup.getSize(), matchableGroup.getCrates(), matchableGroup.isSandwich, matchableGroup.pendingSandwich, isSingleMatch);
        }
    }

    #region Match Finding

    // Used upon adding a new matchable to the stack. Finds a row(s) of a certain height
    // Does not care about whether one matchable is clear and another is not
    private bool matchCheck(bool ignoreClearedMatchables = false)
    {
        if (gameStateManager)
        {
            gameStateManager.notifyGameState(BaseGameState.GameStateEvents.MatchCheck);
        }
        // The sweat warning turns on one piece before the limit; with maxStackHeight 6 it starts
        // at 5 pieces, unless a match is pending.
        setOverstackWarning(matchableStack.Count >= maxStackHeight - 1);


        int[] validIndices;
        int matchAmount = 0;
        bool matchImmediately = false;
        bool matchFound = false;

        stackSummary(out validIndices, out matchAmount, out matchImmediately, out matchFound, ignoreClearedMatchables);

        if (matchFound)
        {
            if (matchImmediately)
            {
                // Clears the run at once. If the first piece then requests a clear, matchCheck is
                // rerun with cleared pieces skipped, to see whether a further run sits above; if
                // one does, this group is marked pendingSandwich.
                bool focusClear = clearRange(validIndices, matchAmount, false);
                if (focusClear)
                {
                    Matchable clearedFirst = matchableStack[validIndices[0]];
                    bool pendingSandwich = matchCheck(true);
                    if (pendingSandwich)
                    {
                        // MatchableGroup is a struct, so the copy must be written back into the
                        // dictionary for the flag to stick.
                        var group = matchableToGroup[clearedFirst];
                        group.pendingSandwich = true;
                        matchableToGroup[clearedFirst] = group;
                    }
                }
            }
            else if(!ignoreClearedMatchables && validIndices[matchAmount - 1] >= maxStackHeight - 1)
            {
                // stack must be full in order to clear when bottom, don't play focus sound
                clearRange(validIndices, matchAmount, false);
            }
            else
            {       
                // A run that reaches the top of an unfull stack is only marked matched, not
                // cleared. In the rerun that skips cleared pieces, ignoreClearedMatchables is
                // passed as isSandwich, so such a run is a sandwich group.
                matchRange(validIndices, matchAmount, ignoreClearedMatchables);
            }

            int startIndex = matchableStack.IndexOf(matchableStack[validIndices[0]]);
            // The pieces of the run are kept from waggling, and the game is held in a delay under
            // the "stack" key until a check finds no run.
            wobbleStack.setNoWaggleRange(startIndex, matchAmount);
            gameStateManager.setGameDelay(true, "stack");
            return true;
        }

        wobbleStack.setNoWaggleRange(-1, 0);
        gameStateManager.setGameDelay(false, "stack");
        return false;
    }

    // Creates an array of the indices of relevant matchables for matching/clearing
    private void stackSummary(out int[] validIndices, out int matchAmount, out bool matchImmediately, out bool matchFound, bool ignoreClearedMatchables)
    {
        // validIndices aliases cachedValidIndices, so the caller reads indices from that shared
        // buffer.
        validIndices = cachedValidIndices;
        matchAmount = 0;
        matchImmediately = false;
        matchFound = false;

        Matchable firstMatchable = null;
        int indiceAmount = 0;
        int otherRecipeIndex = -1;

        // Only the lowest maxStackHeight pieces are searched.
        int searchAmount = Mathf.Min(matchableStack.Count, maxStackHeight);
        for (int i = 0; i < searchAmount; i++)
        {
            // An immediate piece ends the search at once as a one-piece run, discarding any run
            // counted so far below it.
            if (matchableStack[i].isImmediate())
            {
                if(!ignoreClearedMatchables || !matchableStack[i].isCleared())
                {
                    validIndices[0] = i;
                    indiceAmount = 1;
                    matchImmediately = true;
                    matchFound = true;
                    break;
                }
            }
            if (firstMatchable == null)
            {
                firstMatchable = matchableStack[i];
                indiceAmount = 0;

                // if first one's cleared, and don't want cleared ones, don't start counting matches at this index
                if(ignoreClearedMatchables && firstMatchable.isCleared())
                {
                    firstMatchable = null;
                }
            }
            if (firstMatchable != null && firstMatchable.canMatch(matchableStack[i]))
            {
                // Only the first uncleared wild after the start of a run is remembered, so that a
                // failed run can restart from that wild.
                if (matchableStack[i].isWild() && otherRecipeIndex == -1)
                {
                    if (!matchableStack[i].isCleared())
                    {
                        if (indiceAmount > 0)
                        {
                            // save offset where wild can match with the second match
                            otherRecipeIndex = i;
                        }
                    }
                    else
                    {
                        // A cleared wild only continues a run whose first piece is non-wild and
                        // whose match index equals the wild's goal index; any other case ends the
                        // search.
                        int recipeIndex = ((GP_Wild)matchableStack[i]).getGoalIndex();

                        if(ignoreClearedMatchables)
                        {
                            continue;
                        }

                        if (!firstMatchable.isWild() && firstMatchable.getMatchIndex() == recipeIndex)
                        {
                            // wild cleared, and is first indice, or is not wild, then fall to adding to indices
                        }
                        else
                        {
                            // wild cleared, but is not first indice. Don't add it. Break!
                            break;
                        }
                    }
                }
                validIndices[indiceAmount] = i;
                indiceAmount++;
                // While the run's first piece is wild, each added piece becomes the new first, so
                // canMatch is tested against the latest piece until a non-wild piece takes that
                // place.
                if (firstMatchable.isWild())
                {
                    firstMatchable = matchableStack[i];
                }
            }
            else
            {
                if(ignoreClearedMatchables && matchableStack[i].isCleared())
                {
                    continue;
                }

                // didn't just reach the end of the stack
                if (indiceAmount >= minMatchHeight)
                {
                    // ends early, so clear immediately
                    int topMatchableIndex = validIndices[indiceAmount - 1];
                    if (topMatchableIndex < matchableStack.Count - 1)
                    {
                        matchImmediately = true;
                    }
                    matchFound = true;
                    break;
                }

                // not enough, no match here, go to other recipe amount
                if (otherRecipeIndex != -1)
                {   
                    i = otherRecipeIndex;
                    otherRecipeIndex = -1;
                }

                // Without a saved wild, the decrement makes the piece that broke the run the first
                // piece of a new run. In [A, A, B, A], B at index 2 fails a two-piece run and
                // starts its own.
                i--;
                firstMatchable = null;
            }
        }

        matchAmount = indiceAmount;

        // A run still open at the end of the search counts as found when it is long enough, with
        // matchImmediately left false. A found immediate piece keeps matchFound true even though
        // its count is 1.
        matchFound = matchFound || !(matchAmount < minMatchHeight);
    }

    // functions corresond to validIndices output of stackSummary
    private void matchRange(int[] validIndices, int amount, bool isSandwich)
    {
        _actOnRange(true, validIndices, amount, isSandwich, false);
    }
    private bool clearRange(int[] validIndices, int amount, bool isRecipe)
    {
        return _actOnRange(false, validIndices, amount, false, isRecipe);
    }

    /// <summary>
    /// The caller must give a range inside the stack, with amount no more than maxStackHeight.
    /// Indices past amount are filled but unused, and matchIndices slots past amount are set to -1.
    /// </summary>
    public void clearRecipe(int startIndex, int amount)
    {
        int[] indices = cachedValidIndices;
        for (int i = 0; i < indices.Length; i++)
        {
            indices[i] = startIndex + i;
        }
        int[] matchIndices = cachedMatchIndices;
        for (int i = 0; i < matchIndices.Length; i++)
        {
            if (i < amount)
            {
                matchIndices[i] = matchableStack[indices[i]].getMatchIndex();
            }
            else
            {
                matchIndices[i] = -1;
            }
        }
        // Recipe callbacks get the piece indices before the pieces are cleared.
        for (int i = 0; i < recipeCallbacks.Count; i++)
        {
            recipeCallbacks[i](amount, matchIndices);
        }
        clearRange(indices, amount, true);
    }

    private bool _actOnRange(bool match, int[] validIndices, int amount, bool isSandwich, bool isRecipe)
    {
        // First, every piece in the range is marked matched or cleared; then the group is built
        // from the same indices.
        for (int i = 0; i < amount; i++)
        {
            int matchableIndex = validIndices[i];
            if(match)
            {
                matchableStack[matchableIndex].match();
            }
            else
            {
                matchableStack[matchableIndex].clear();
            }
        }

        Matchable[] matchables = new Matchable[amount];
        for (int i = 0; i < matchables.Length; i++)
        {
            int matchableIndex = validIndices[i];
            matchables[i] = matchableStack[matchableIndex];
        }
        MatchableGroup matchableGroup = getMatchableGroup(matchables, isSandwich, isRecipe);
        Matchable firstMatchable = matchables[0];

        // need this for recipe clears when the recipe clear was set (clear granted) before the last piece was added
        if (matchableToGroup.ContainsKey(firstMatchable))
        {
            matchableGroup.isSandwich = matchableToGroup[firstMatchable].isSandwich;
            if (firstMatchable.isCleared() && !firstMatchable.requestingClear())
            {
                for (int i = matchableToGroup[firstMatchable].getSize(); i < matchableGroup.getSize(); i++)
                {
                    matchableGroup.matchables[i].clear();
                    matchableGroup.matchables[i].clearGranted();
                    matchableGroup.matchables[i].copyAnimationTimeFrom(firstMatchable);
                }
            }
        }
        // The new group replaces any earlier entry under the same first piece.
        matchableToGroup[firstMatchable] = matchableGroup;

        if(!isRecipe)
        {
            for (int i = 0; i < matchableGroup.getSize(); i++)
            {
                // In a non-recipe group, each wild is told the group's match index, which is the
                // first non-wild piece's index or -1.
                if (matchableGroup.matchables[i] is GP_Wild)
                {
                    ((GP_Wild)matchableGroup.matchables[i]).notifyMatchIndex(matchableGroup.getMatchIndex());
                }
            }
        }

        // The caller learns whether the first piece went straight to requesting a clear.
        return firstMatchable.requestingClear();
    }

    private MatchableGroup getMatchableGroup(Matchable[] matchables, bool isSandwich, bool isRecipe)
    {
        // Pooled groups are struct copies; matchables, isSandwich, isRecipe and pendingSandwich
        // are overwritten before reuse.
        if (matchableGroupPool.Count > 0)
        {
            // Takes the most recently returned struct from the end of the pool.
            var matchableGroup = matchableGroupPool[matchableGroupPool.Count - 1];
            matchableGroupPool.RemoveAt(matchableGroupPool.Count - 1);
            matchableGroup.matchables = matchables;
            matchableGroup.isSandwich = isSandwich;
            matchableGroup.isRecipe = isRecipe;
            matchableGroup.pendingSandwich = false;
            return matchableGroup;
        }
        return new MatchableGroup(matchables, isSandwich, isRecipe);
    }

    #endregion

    /// <summary>
    /// Returns false only when the piece fills the stack to maxStackHeight and no group is pending
    /// after the check; true means play can go on.
    /// </summary>
    public bool addMatchable(Matchable newMatchable, IGridValue owner)
    {
        if (wobbleStack)
        {
            // The wobble visuals get the piece and its height before the match check runs.
            wobbleStack.addTransform(newMatchable.transform, newMatchable.getSize().y);
        }

        Matchable newPiece = newMatchable;
        matchableStack.Add(newPiece);
        newPiece.setOwner(owner);


        matchCheck();

        if (isStackFull())
        {
            if (isMatchPending())
            {
                return true;
            }
            return false;
        }
        return true;
    }

    public Matchable getMatchableAt(int i)
    {
        // Returns null for any index at or above the stack count.
        if (i < matchableStack.Count)
        {
            return matchableStack[i];
        }
        return null;
    }

    public int getStackCount()
    {
        return matchableStack.Count;
    }

    /// <summary>
    /// Counts pieces neither cleared nor waiting on a clear request.
    /// </summary>
    public int getUnclearedStackCount()
    {
        int stackCount = 0;
        for(int i = 0; i < matchableStack.Count; i++)
        {
            if(!matchableStack[i].isCleared() && !matchableStack[i].requestingClear())
            {
                stackCount++;
            }
        }
        return stackCount;
    }

    private bool isStackFull()
    {
        if (matchableStack.Count >= maxStackHeight)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Coroutine. The pieces leave the list first, top to bottom, and blocks switch to physics.
    /// After OVERSTACK_DELAY, the blocks are handled from the bottom one up, 0.1 s apart.
    /// </summary>
    public IEnumerator overstack()
    {
        setOverstackWarning(false);

        List<Matchable> oldStack = new List<Matchable>();

        // separate the matchable from the stack for easier reference, remove crates and destroy blocks
        for (int i = matchableStack.Count - 1; i >= 0; i--)
        {
            // oldStack is filled top first, so the later reverse loop starts from the bottom
            // piece.
            oldStack.Add(matchableStack[i]);

            if (matchableStack[i] is Block)
            {
                ((Block)matchableStack[i]).activateRigidbody();
            }

            matchableStack.RemoveAt(i);
        }

        wobbleStack.overstack();

        yield return new WaitForSeconds(OVERSTACK_DELAY);

        int count = 0;
        for (int i = oldStack.Count - 1; i >= 0; i--)
        {
            if (oldStack[i] is Block)
            {
                Block blockScript = oldStack[i] as Block;

                // Crates go back to the grid. Other blocks play the overstack particles and sound,
                // if available, before every block leaves the scene.
                if (blockScript.isCrate())
                {
                    blockScript.returnToGrid();
                }
                else
                {
                    ParticleGroupPrime deathGroup = particlePool.getParticleGroupUsingName("OverstackGroup");
                    if (deathGroup)
                    {
                        deathGroup.setPosition(blockScript.cachedTransform.position);
                        deathGroup.play(-1, -1);
                    }
                    if (FabricEventMgr != null)
                    {
                        FabricEventMgr.PostEvent("Overstack/DestroyBlock");
                    }
                }

                blockScript.removeFromScene();

                // On the third block handled, the game manager records a turn taken with 3.
                // Whether seeds grow comes from a game parameter compared with the text "true",
                // with "false" as the default.
                if (count == 2)
                {
                    bool overstackGrowsSeeds = GameData.GetGameParameterString(GameParameters.OVERSTACK_GROWS_SEEDS, "false") == "true";
                    var gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
                    gameManager.turnTaken(3, false, overstackGrowsSeeds);
                }
                // Only Block pieces advance the count and wait; other matchables are skipped with
                // no delay.
                count++;
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// Empties the stack from the top down, returning crates to the grid. It then pools every
    /// group, resets the visuals and warning, and lifts the "stack" game delay.
    /// </summary>
    public void clear()
    {
        for (int i = matchableStack.Count - 1; i >= 0; i--)
        {
            if (matchableStack[i] is Block)
            {
                Block block = matchableStack[i] as Block;
                if (block.isCrate())
                {
                    block.returnToGrid();
                }
                block.removeFromScene();
            }
            matchableStack.RemoveAt(i);
            
        }
        foreach(KeyValuePair<Matchable, MatchableGroup> entry in matchableToGroup)
        {
            matchableGroupPool.Add(entry.Value);
        }
        matchableToGroup.Clear();
        wobbleStack.clear();
        setOverstackWarning(false);
        gameStateManager.setGameDelay(false, "stack");
    }

    public bool containsType(LevelParser.GridTypes gridType)
    {
        for (int i = 0; i < matchableStack.Count; i++)
        {
            // Only pieces that implement IGridValue are compared; others never match.
            if (matchableStack[i] is IGridValue)
            {
                if (((IGridValue)matchableStack[i]).getGridType() == gridType)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void setSafeToClear(bool newVal)
    {
        safeToClear = newVal;
    }

    /// <summary>
    /// Runs the same search as matchCheck without acting on it. matchAmount is the length of the
    /// run found, and matchIndex is the first index in that run that is not -1, or -1 if none is
    /// found.
    /// </summary>
    public void getTopDepth(out int matchIndex, out int matchAmount, bool ignoreClearedMatchables)
    {
        int[] validIndices = null;
        bool imm = false;
        bool fnd = false;

        stackSummary(out validIndices, out matchAmount, out imm, out fnd, ignoreClearedMatchables);
        matchIndex = -1;
        for(int i = 0; i < matchAmount; i++)
        {
            int index = validIndices[i];
            matchIndex = matchableStack[index].getMatchIndex();
            if (matchIndex != -1)
            {
                break;
            }
        }
    }

    public void registerMatchCallback(MatchCallback matchCallback)
    {
        matchCallbacks.Add(matchCallback);
    }

    public void registerRecipePreMatchCallback(RecipeCallback callback)
    {
        recipeCallbacks.Add(callback);
    }

    bool overstackWarningOn = false;
    /// <summary>
    /// Acts only when the value changes. A request to turn the warning on while a group is pending
    /// is dropped, so the flag stays off and a later call checks again.
    /// </summary>
    private void setOverstackWarning(bool val)
    {
        if (overstackWarningOn != val)
        {
            if (val && isMatchPending())
            {
                // don't warn about overstack if there is a match pending
                return;
            }

            overstackWarningOn = val;
            // The wobble stack's sweat effect mirrors the warning flag.
            wobbleStack.setSweatActive(overstackWarningOn);
        }
    }

    public bool isOverstackWarningOn()
    {
        return overstackWarningOn;
    }

    public Transform getStackTopTransform()
    {
        return wobbleStack.topTransform;
    }

    public int getMaxHeight()
    {
        return maxStackHeight;
    }

    public int getMatchesSinceObjective()
    {
        return matchesSinceObjective;
    }

    public void clearMatchable(Matchable matchable)
    {
        for (int i = 0; i < matchableStack.Count; i++)
        {
            // Only the first piece equal to the given one is cleared, as a one-piece, non-recipe
            // group.
            if (matchableStack[i] == matchable)
            {
                int[] indices = new int[] { i };
                clearRange(indices, 1, false);
                break;
            }
        }
    }

    public void removeMatchableVisuals(Matchable matchable)
    {
        // Only the visuals are removed; the piece stays in the stack list and in any group.
        wobbleStack.removeTransform(matchable.cachedTransform);
    }

    public bool isMatchPending()
    {
        // A group stays pending from when it is matched or cleared until removeCheck or clear
        // drops it.
        return matchableToGroup.Count > 0;
    }
}
