/*
 * Holds the game board: a layered per-cell table of placed objects and characters, per-direction
 * connection flags, and ground-snapped world positions and rotations for a 17 by 20 area that
 * includes a border around the playable cells. The owner calls firstInit once, then init and
 * layoutGrid for each level (optionally layoutGrass), then drives externalUpdate and
 * externalLateUpdate each frame. Characters move through moveCharacter and characterLanded, which
 * consult connections and obstacles, while requestGridValueAt removes collected values and lets
 * the grid mod manager insert replacements. generateIndex picks new colors so the board drifts
 * toward the level's color weights, and a combined shadow mesh is recolored lazily whenever the
 * board changes.
 */
using Fabric;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Grid : MonoBehaviour
{
    /// <summary>
    /// Lift applied above raycast ground hits along the hit object's up axis; layoutGrass also uses
    /// the same value as its default grass probability and as the amount each tuft is sunk.
    /// </summary>
    private const float GROUND_BUFFER = 0.1f;

    /// <summary>
    /// Number of extra cells kept on each side of the board in gridPositions; gridToBorder adds
    /// COL_BORDER_DEPTH to columns, and inBounds uses both constants when includeBorder is set.
    /// </summary>
    public const int COL_BORDER_DEPTH = 5;
    public const int ROW_BORDER_DEPTH = 5;

    /// <summary>
    /// Depth layers of the grid array: Grid holds the cell's block, seed, obstacle, rock or grown
    /// powerup, Characters holds the character standing there, and SIZE is the layer count passed
    /// to grid.init.
    /// </summary>
    public enum GridLayers
    {
        Grid = 0,
        Characters,

        SIZE
    }
    /// <summary>
    /// Bit flags for generateIndex's consider argument; combine them with | to count both plain
    /// blocks and crates, e.g. Blocks | Crates = 3.
    /// </summary>
    public enum GenerateIndexConsider
    {
        Blocks      = 1 << 0,
        Crates      = 1 << 1,
    }
    /// <summary>
    /// The order must match the order in which layoutGrid's offset loop visits orthogonal
    /// neighbours, (-1,0), (0,-1), (0,1), (1,0), because that loop numbers directions by counting,
    /// and getConnectionLayer must map moves to the same values.
    /// </summary>
    private enum ConnectionLayers
    {
        West = 0,
        South,
        North,
        East,
        
        SIZE
    }

    /// <summary>
    /// Cell a character stands on, kept even when it lies in the border. Being a struct, reading it
    /// from charactersToInfo yields a copy, so after setColRow the copy has to be stored back into
    /// the dictionary, as moveCharacter and setCharacterCell do.
    /// </summary>
    private struct CharacterInfo
    {
        private int row;
        private int col;

        public CharacterInfo(int c, int r)
        {
            col = c;
            row = r;
        }

        public void setColRow(int c, int r)
        {
            col = c;
            row = r;
        }

        public int getCol() { return col; }
        public int getRow() { return row; }
    }

    /// <summary>
    /// Board size in cells, -1 until init runs; grid and connections are always allocated 10 rows
    /// high, so rows marks how many of those rows are playable.
    /// </summary>
    private int cols = -1;
    private int rows = -1;

    private GameManager gameManager;
    private ObjectMaker objectMaker;
    private LevelReader levelReader;
    private GridModManager gridModManager;
    private GridOperations gridOperations;
    /// <summary>
    /// Scratch arrays reused by generateIndex (cachedBlockCounts also by highestBlockCount) to
    /// avoid allocating per call; they only grow, and their contents are zeroed and rebuilt on
    /// every call, so nothing read from them survives between calls.
    /// </summary>
    private int[] cachedBlockCounts;
    private float[] cachedModifiedWeights;
    /// <summary>
    /// preLevitateTimer counts up from 0 while levitating and postLevitateTimer counts down after
    /// it ends; -1 means idle, and isLevitating treats any non-negative value as still active.
    /// </summary>
    private float preLevitateTimer = -1f;
    private float postLevitateTimer = -1f;
    private bool doLevitate;
    private bool gridInitialized;

    /// <summary>
    /// Per-color weights read from the level in init, with their sum; the array's length is the
    /// number of colors generateIndex can return.
    /// </summary>
    private float[] matchIndexWeights;
    /// <summary>
    /// One flag per grown powerup type (three), set by layoutGrid from the level's
    /// powerup0..powerup2 properties; grownPowerupTotalWeight sums the enabled types' weights for
    /// setGridCell's roll.
    /// </summary>
    private bool[] grownPowerupEnabled;
    private float matchIndexTotalWeight = -1f;
    private float grownPowerupTotalWeight = -1f;
    private EventManager FabricEventMgr;

    /// <summary>
    /// Indexed [column, row, GridLayers]; width is cols, height is always 10 and depth is
    /// GridLayers.SIZE.
    /// </summary>
    private Wellenia3DArray<IGridValue> grid;
    /// <summary>
    /// Every registered character with its cell; charactersFlat mirrors the keys as an array so
    /// externalUpdate can iterate without enumerating the dictionary, and only its first
    /// charactersToInfo.Count entries are meaningful.
    /// </summary>
    private Dictionary<IGridValue, CharacterInfo> charactersToInfo;
    private IGridValue[] charactersFlat;

    /// <summary>
    /// Indexed [column, row, ConnectionLayers]; true means a character may step from that cell in
    /// that direction. layoutGrid sets them from the level and setFenceEnabled toggles them.
    /// </summary>
    private Wellenia3DArray<bool> connections;

    /// <summary>
    /// Indexed in border space, 17 columns by 20 rows; board cells must go through gridToBorder
    /// before indexing.
    /// </summary>
    private Vector3[,] gridPositions;
    private Quaternion[,] gridRotations;

    /// <summary>
    /// A 7 by 10 set of spouts created by the first setLevitate(true) and reused afterwards; they
    /// share one parent object that is toggled to show or hide them all.
    /// </summary>
    private Transform[,] waterSpoutTransforms;
    private WaterSpout[,] waterSpoutScripts;

    /// <summary>
    /// Objects placed by layoutGrid and layoutGrass that are not in the grid array (squares,
    /// fences, posts, grass tufts); init and onExit remove them from the scene.
    /// </summary>
    private List<IGridValue> miscGridValues;
    /// <summary>
    /// Slat fences keyed by the midpoint of the two cells they separate, e.g. cells (2,3) and (2,4)
    /// give (2, 3.5); motorFenceAveragePositions holds midpoints claimed by switches so layoutGrid
    /// builds those as motor slats.
    /// </summary>
    private Dictionary<Vector2, Fence> averagePositionToFence;
    private List<Vector2> motorFenceAveragePositions;

    /// <summary>
    /// Combined meshes built by layoutGrid and layoutGrass, destroyed by init before a new layout.
    /// staticGridShadowMeshColors keeps the shadow mesh's vertex colors, whose red channel encodes
    /// each vertex's cell.
    /// </summary>
    private Mesh staticObjectMesh;
    private Mesh staticGridShadowMesh;
    private Color32[] staticGridShadowMeshColors;
    public GameObject gridShadowRef;
    private bool gridShadowIsDirty;

    public GameObject grassRef;
    private Mesh staticGrashMesh;

    private string groundLayerName = "GroundCollision";

    /// <summary>
    /// Shared by every Grid instance and created by the first one to wake.
    /// </summary>
    private static Notify notify = null;
    private void Awake()
    {
        if (notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }
    }

    /// <summary>
    /// Must run once before init: stores collaborators, finds the scene's GridOperations, allocates
    /// the empty containers that init and layoutGrid reuse, and samples the ground for cell
    /// positions.
    /// </summary>
    public void firstInit(GameManager gmManager, LevelReader lvlReader, ObjectMaker objMaker, GridModManager gMobManager)
    {
        this.gameManager = gmManager;
        this.objectMaker = objMaker;
        this.levelReader = lvlReader;
        this.gridModManager = gMobManager;
        gridOperations = GameObject.FindObjectOfType(typeof(GridOperations)) as GridOperations;
        this.FabricEventMgr = EventManager.Instance;

        grid = new Wellenia3DArray<IGridValue>();
        connections = new Wellenia3DArray<bool>();

        miscGridValues = new List<IGridValue>();

        charactersToInfo = new Dictionary<IGridValue, CharacterInfo>();

        averagePositionToFence = new Dictionary<Vector2, Fence>();
        motorFenceAveragePositions = new List<Vector2>();
        grownPowerupEnabled = new bool[3];

        _calculateGridPositions();
    }

    /// <summary>
    /// Fills the 17 by 20 border-space tables. Cells are 2 units apart and centred on the origin: x
    /// = (c - 8) * 2, so columns 0..16 span -16..16, and z = (r - 9.5) * 2, so rows 0..19 span
    /// -19..19; y starts at this object's height. Each point is then dropped onto the ground layer
    /// by a downward ray cast from 10 units above.
    /// </summary>
    private void _calculateGridPositions()
    {
        int totalCols = 17;
        int totalRows = 20;
        gridPositions = new Vector3[totalCols, totalRows];
        gridRotations = new Quaternion[totalCols, totalRows];
        for (int c=0; c<totalCols; ++c)
        {
            for (int r=0; r<totalRows; ++r)
            {
                Vector3 pos = transform.position;
                pos.x = (c - (totalCols - 1) / 2f) * 2;
                pos.z = (r - (totalRows - 1) / 2f) * 2;

                //temporarily lift up to get a more accurate raycast
                Vector3 raycastOrigin = (pos + new Vector3(0, 10, 0));
                Vector3 raycastDir = Vector3.down;
                Quaternion rot = Quaternion.identity;
                int layerMask = 1 << LayerMask.NameToLayer(groundLayerName);
                RaycastHit hit;
                if (Physics.Raycast(raycastOrigin, raycastDir, out hit, 100.0f, layerMask))
                {
                    // The cross product of world right and the surface normal lies in the surface
                    // pointing forward, so LookRotation along it tilts the cell to follow slopes
                    // while keeping its heading; on flat ground the cross is forward and the
                    // rotation is identity.
                    Vector3 cross = Vector3.Cross(Vector3.right, hit.normal);
                    pos = hit.point;
                    rot = Quaternion.LookRotation(cross, Vector3.up);
                    pos += hit.transform.TransformDirection(Vector3.up * GROUND_BUFFER);
                }
                // Cells whose ray misses the ground keep the flat centred position and the
                // identity rotation.
                gridPositions[c, r] = pos;
                gridRotations[c, r] = rot;
            }
        }
    }

    /// <summary>
    /// Drops any world point onto the ground layer the same way as the cell tables, with the same
    /// lift; if the ray misses, the point comes back unchanged.
    /// </summary>
    public Vector3 getGroundPosition(Vector3 worldPos)
    {
        //temporarily lift up to get a raycast intersection
        Vector3 raycastOrigin = worldPos + new Vector3(0, 10, 0);
        Vector3 raycastDir = Vector3.down;
        int layerMask = 1 << LayerMask.NameToLayer(groundLayerName);
        RaycastHit hit;
        if (Physics.Raycast(raycastOrigin, raycastDir, out hit, 100.0f, layerMask))
        {
            worldPos = hit.point;
            worldPos += hit.transform.TransformDirection(Vector3.up * GROUND_BUFFER);
        }

        return worldPos;
    }

    /// <summary>
    /// Resets the board for a level of c columns by r rows: removes every grid and misc value from
    /// the scene, destroys the combined meshes, reallocates grid and connections, stops any
    /// levitation at once, clears character and fence bookkeeping and sums the level's color
    /// weights. Pass newGridGeomotry when the ground may have changed so cell positions are sampled
    /// again. layoutGrid must follow before the board is used.
    /// </summary>
    public void init(int c, int r, bool newGridGeomotry)
    {
        //delete previous grid members if present
        if (grid != null)
        {
            for (int i=0; i<grid.getWidth(); ++i)
            {
                for (int j=0; j<grid.getHeight(); ++j)
                {
                    for (int k=0; k<grid.getDepth(); ++k)
                    {
                        IGridValue gridValue = grid.getValue(i, j, k);
                        if (gridValue != null)
                        {
                            gridValue.removeFromScene();
                            grid.setValue(i, j, k, null);
                        }
                    }
                }
            }
            
            //misc grid values
            foreach (IGridValue miscValue in miscGridValues)
            {
                miscValue.removeFromScene();
            }
            miscGridValues.Clear();

            //static mesh
            if (staticObjectMesh != null)
            {
                // DestroyImmediate is used when running in the editor and Destroy otherwise; each
                // mesh field is then nulled so a later init does not destroy it twice.
                if (Application.isEditor)
                {
                    DestroyImmediate(staticObjectMesh);
                }
                else
                {
                    Destroy(staticObjectMesh);
                }
                staticObjectMesh = null;
            }
            if (staticGridShadowMesh != null)
            {
                if (Application.isEditor)
                {
                    DestroyImmediate(staticGridShadowMesh);
                }
                else
                {
                    Destroy(staticGridShadowMesh);
                }
                staticGridShadowMesh = null;
            }
            if (staticGrashMesh != null)
            {
                if (Application.isEditor)
                {
                    DestroyImmediate(staticGrashMesh);
                }
                else
                {
                    Destroy(staticGrashMesh);
                }
                staticGrashMesh = null;
            }

            //waterSpouts are children and will be deleted by parent
        }
        // Cleared so checkForEmptyGrid cannot ask the mod manager for blocks while the board is
        // being rebuilt; layoutGrid sets it back at its end.
        gridInitialized = false;

        if (newGridGeomotry)
        {
            _calculateGridPositions();
        }

        cols = c;
        rows = r;
        // Height is 10 regardless of r; rows at or beyond r exist in storage but inBounds rejects
        // them.
        grid.init(cols, 10, (int)GridLayers.SIZE, null);

        //setup connections
        connections.init(cols, 10, (int)ConnectionLayers.SIZE, false);

        //reset stuff
        if (doLevitate)
        {
            // An immediate stop sets postLevitateTimer to 0, so the next externalUpdate runs one
            // last levitate step and then hides the spouts.
            setLevitate(false, true);
        }
        // Characters are forgotten here, so initCharacter must be called again for each of them
        // after init.
        charactersToInfo.Clear();
        averagePositionToFence.Clear();
        motorFenceAveragePositions.Clear();

        matchIndexWeights = levelReader.getColorWeights();
        matchIndexTotalWeight = 0;
        for (int i=0; i<matchIndexWeights.Length; ++i)
        {
            matchIndexTotalWeight += matchIndexWeights[i];
        }
    }

    /// <summary>
    /// Per-frame tick: updates the Grid layer of every cell, then each registered character through
    /// charactersFlat, then advances levitation.
    /// </summary>
    public void externalUpdate(float deltaTime)
    {
        for (int i=0; i<grid.getWidth(); ++i)
        {
            for (int j=0; j<grid.getHeight(); ++j)
            {
                // Only layers below Characters are updated in this loop (with the current enum,
                // just the Grid layer), so characters are not ticked twice.
                int topDepth = (int)GridLayers.Characters;
                topDepth = Math.Min(grid.getDepth(), topDepth);
                for (int k=0; k<topDepth; ++k)
                {
                    IGridValue gridValue = grid.getValue(i, j, k);
                    if (gridValue != null)
                    {
                        gridValue.externalUpdate(deltaTime);
                    }
                }
            }
        }

        //extra characters
        if (charactersFlat != null)
        {
            for (int i=0; i<charactersToInfo.Count; ++i)
            {
                IGridValue charValue = charactersFlat[i];
                charValue.externalUpdate(deltaTime);
            }
        }

        //levitate
        if (doLevitate)
        {
            // While levitation is on, the elapsed time is passed to GridOperations; after it ends,
            // -1 is passed during the countdown, and the spouts' shared parent is hidden once the
            // countdown reaches zero.
            preLevitateTimer += deltaTime;
            gridOperations.levitateGrid(this, ref grid, cols, rows, preLevitateTimer);
        }
        else if (postLevitateTimer >= 0)
        {
            postLevitateTimer -= deltaTime;
            gridOperations.levitateGrid(this, ref grid, cols, rows, -1);
            if (postLevitateTimer <= 0)
            {
                //turn off spouts
                waterSpoutTransforms[0, 0].parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the shadow colors at most once per frame, however many changes marked them dirty.
    /// </summary>
    public void externalLateUpdate()
    {
        if (gridShadowIsDirty)
        {
            gridShadowIsDirty = false;
            _updateGridShadow();
        }
    }

    /// <summary>
    /// Registers a character at cell (c, r): it is written to the Characters layer only if the cell
    /// is on the board, but it is tracked and positioned even in the border. Dictionary.Add throws
    /// if the same character is registered twice without an init in between. The flat array is
    /// reallocated to fit when it is too small and never shrinks.
    /// </summary>
    public void initCharacter(int c, int r, GridCharacter character)
    {
        character.init();
        if (inBounds(c, r))
        {
            grid.setValue(c, r, (int)GridLayers.Characters, character);
        }
        charactersToInfo.Add(character, new CharacterInfo(c, r));

        //update flat array
        if (charactersFlat == null || charactersToInfo.Count > charactersFlat.Length)
        {
            charactersFlat = new IGridValue[charactersToInfo.Count];
        }
        charactersToInfo.Keys.CopyTo(charactersFlat, 0);

        //move the character transform
        placeTransformAt(character.transform, c, r);
    }

    /// <summary>
    /// Builds the whole level after init: cell contents, checkerboard squares, connections,
    /// perimeter fences and corners, color overrides, grown powerup cells, slat fences with posts,
    /// switch indices, combined meshes and cached spare blocks and seeds. Cells picked for powerups
    /// are written into grownTypeToCell by powerup type. Order matters: switches register
    /// motor-fence midpoints while cells are created, and fences are built later so they can read
    /// them.
    /// </summary>
    public void layoutGrid(Dictionary<string, string> propertyList, ref Dictionary<GrownPowerupTypes.Type, Vector2> grownTypeToCell)
    {
        // combine meshes in static gameObjects
        List<GameObject> combineList = new List<GameObject>();
        List<GameObject> gridShadowCombineList = new List<GameObject>();
        List<Color32> gridShadowVertexColors = new List<Color32>();

        //object makers
        objectMaker.resetBatches();

        //reset powerup indices
        for (int i=0; i<grownPowerupEnabled.Length; ++i)
        {
            grownPowerupEnabled[i] = false;
        }

        for (int c=0; c<cols; ++c)
        {
            for (int r=0; r<rows; ++r)
            {
                LevelParser.GridTypes type = levelReader.getGridTypeAt(c, r);
                // Crates draw their color against crates only (flag 2) and other cells against
                // blocks and veggies (flag 1), with no padding.
                bool isCrate = (type == LevelParser.GridTypes.Crate);

                //setup gridValues
                setGridCell(type, c, r, generateIndex(isCrate ? 2 : 1, 1f));
            }
        }

        //remove char null grid vals
        foreach (KeyValuePair<IGridValue, CharacterInfo> info in charactersToInfo)
        {
            // Cells under already registered characters are emptied; requestGridValueAt returns
            // the removed value and this loop takes it out of the scene. The mod manager may
            // insert a replacement, but gridInitialized is still false so no out-of-blocks
            // handling happens yet.
            IGridValue value = requestGridValueAt(info.Key);
            if (value != null)
            {
                value.removeFromScene();
            }
        }

        //setup backgrounds first
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                // Light squares where column and row parity match, e.g. (0,0) and (1,1) are light
                // and (0,1) is dark.
                bool isLightSquare = ((c % 2) == (r % 2));
                GameObject gridSquareObj = objectMaker.createGridSquare(levelReader.getGridTypeAt(c, r), isLightSquare, c, r);

                if (gridSquareObj)
                {
                    placeTransformAt(gridSquareObj.transform, c, r);
                    gridSquareObj.transform.rotation = Quaternion.identity;

                    MeshFilter f = gridSquareObj.GetComponentInChildren<MeshFilter>();
                    if (f != null)
                    {
                        Mesh mesh = f.mesh;
                        // One color is appended per vertex with red holding r * 7 + c, which
                        // _updateGridShadow splits back as r = value / 7 and c = value - r * 7;
                        // e.g. cell (3,2) gives 17. This round-trips only while c is below 7.
                        Vector3[] verts = mesh.vertices;
                        for (int i=0; i<verts.Length; ++i)
                        {
                            // Each vertex is moved to world space, dropped to the ground and
                            // brought back, so the square's mesh follows the terrain instead of
                            // staying flat.
                            verts[i] = gridSquareObj.transform.InverseTransformPoint(getGroundPosition(gridSquareObj.transform.TransformPoint(verts[i])));

                            //encode c and r
                            gridShadowVertexColors.Add(new Color32((byte)(r * 7 + c), 0, 0, 255));
                        }

                        //manually reassign the mesh for the direct sellout scene
                        mesh.vertices = verts;
                        mesh.normals = mesh.normals;
                        mesh.uv = mesh.uv;
                        mesh.triangles = mesh.triangles;
                        f.mesh = mesh;
                    }
                    
                    miscGridValues.Add(gridSquareObj.GetComponent<GridSquare>());
                    gridShadowCombineList.Add(gridSquareObj);
                }

                if (levelReader.validSquare(levelReader.getGridTypeAt(c, r)))
                {
                    //setup connections and fences
                    int actualDir = 0;
                    // Visits the four orthogonal neighbours in the order (-1,0), (0,-1), (0,1),
                    // (1,0); actualDir counts them 0..3, matching West, South, North, East.
                    for (int xOff = -1; xOff <= 1; ++xOff)
                    {
                        for (int yOff = -1; yOff <= 1; ++yOff)
                        {
                            if (Mathf.Abs(xOff) + Mathf.Abs(yOff) != 1)
                                continue;

                            //connections
                            if (inBounds(c+xOff, r+yOff) && levelReader.validDirection(c, r, xOff, yOff, this, true))
                            {
                                // Connections start false from init, so only steps onto an
                                // on-board neighbour that the level allows become true.
                                connections.setValue(c, r, actualDir, true);
                            }

                            //fences
                            if (levelReader.isPerimeter(c, r, xOff, yOff, this))
                            {
                                GameObject fenceObj = objectMaker.createFence(c, r, c+xOff, r+yOff, Fence.FenceTypes.Perimeter);
                                placeTransformAt(fenceObj.transform, c, r, c+xOff, r+yOff, 0.5f);

                                // Fences face the +row neighbour by default; +column turns 90,
                                // -row 180 and -column 270 degrees.
                                if (xOff > 0)
                                {
                                    fenceObj.transform.Rotate(Vector3.up * 90);
                                }
                                else if (yOff < 0)
                                {
                                    fenceObj.transform.Rotate(Vector3.up, 180);
                                }
                                else if (xOff < 0)
                                {
                                    fenceObj.transform.Rotate(Vector3.up, 270);
                                }

                                miscGridValues.Add(fenceObj.GetComponent<Fence>());
                                RandomMesh randomMesh = fenceObj.GetComponentInChildren<RandomMesh>();
                                if (randomMesh)
                                {
                                    randomMesh.Choose();
                                }
                                combineList.Add(fenceObj);
                            }
                            actualDir++;
                        }
                    }

                    //perimeter corners
                    int corners = levelReader.getPerimeterCorners(c, r, this);
                    // getPerimeterCorners returns a bitmask; each set corner flag gets a corner
                    // piece placed halfway toward that diagonal neighbour.
                    foreach (LevelReader.PerimeterCorner corner in Enum.GetValues(typeof(LevelReader.PerimeterCorner)))
                    {
                        if ((corners & (int)corner) == 0)
                            continue;

                        int xOffset = 0;
                        int yOffset = 0;
                        if (corner == LevelReader.PerimeterCorner.UpLeft)
                        {
                            xOffset = -1;
                            yOffset = -1;
                        }
                        else if (corner == LevelReader.PerimeterCorner.UpRight)
                        {
                            xOffset = 1;
                            yOffset = -1;
                        }
                        else if (corner == LevelReader.PerimeterCorner.DownLeft)
                        {
                            xOffset = -1;
                            yOffset = 1;
                        }
                        else if (corner == LevelReader.PerimeterCorner.DownRight)
                        {
                            xOffset = 1;
                            yOffset = 1;
                        }
                        GameObject fenceObj = objectMaker.createFence(c, r, c+xOffset, r+yOffset, Fence.FenceTypes.PerimeterCorner);
                        placeTransformAt(fenceObj.transform, c, r, c+xOffset, r+yOffset, 0.5f);

                        // Rotation by corner: up-right 90, up-left 180, down-left 270, down-right
                        // none.
                        if (xOffset > 0 && yOffset < 0)
                        {
                            fenceObj.transform.Rotate(Vector3.up * 90);
                        }
                        else if (yOffset < 0)
                        {
                            fenceObj.transform.Rotate(Vector3.up, 180);
                        }
                        else if (xOffset < 0)
                        {
                            fenceObj.transform.Rotate(Vector3.up, 270);
                        }

                        miscGridValues.Add(fenceObj.GetComponent<Fence>());
                        combineList.Add(fenceObj);
                    }
                }
            }
        }

        // Level-specified colors replace the generated ones; overrideCell false keeps seeds as
        // seeds instead of turning them into blocks.
        Dictionary<Vector2, int> overrideValues = levelReader.getOverrideValues();
        foreach (KeyValuePair<Vector2, int> pair in overrideValues)
        {
            Vector2 pos = pair.Key;
            int index = pair.Value;
            if (inBounds((int)pos.x, (int)pos.y))
            {
                setGridCellMatchIndex((int)pos.x, (int)pos.y, index, false);
            }
        }

        //powerups
        grownPowerupTotalWeight = 0;
        // For each of the three grown powerups named in the properties (powerup0..powerup2), a
        // cell is picked at random and recorded; the cell's contents are not changed here.
        grownTypeToCell.Clear();
        for (int i=0; i<3; ++i)
        {
            bool enablePowerup = false;
            if (propertyList != null && propertyList.ContainsKey("powerup"+i))
            {
                enablePowerup = true;

                grownPowerupTotalWeight += levelReader.getGrownPowerupWeight(i);
                bool grabSieves = false;
                bool grabCrates = false;
                int tx = -1;
                int ty = -1;
                IGridValue val = null;
                int giveUpCounter = 0;
                // The test runs before each draw, so the first pass (tx = -1) always draws. A cell
                // qualifies when it is on the board, has no character and was not picked for
                // another powerup; a non-crate block is preferred, seeds are accepted after 5000
                // draws and crates after 10000, each with a warning.
                while (true)
                {
                    if (inBounds(tx, ty) && grid.getValue(tx, ty, (int)GridLayers.Characters) == null && !grownTypeToCell.ContainsValue(new Vector2(tx, ty)))
                    {
                        if (val is Block)
                        {
                            if (!((Block)val).isCrate())
                            {
                                break;
                            }
                            if (grabCrates)
                            {
                                notify.Warning("Grid.cs > layoutGrid(): Unable find block to replace for powerup...using crate instead" + " (+" + 10000 + " loops)");
                                break;
                            }
                        }
                        else if (grabSieves && (val is Seed))
                        {
                            notify.Warning("Grid.cs > layoutGrid(): Unable find block to replace for powerup...using seed instead" + " (+" + 5000 + " loops)");
                            break;
                        }
                    }

                    tx = Random.Range(0, cols);
                    ty = Random.Range(0, rows);
                    val = grid.getValue(tx, ty, (int)GridLayers.Grid);

                    giveUpCounter ++;

                    //increase flexibility of finding value if we can't find the correct type
                    if (!grabSieves && giveUpCounter > 5000)
                    {
                        grabSieves = true;
                    }
                    else if (!grabCrates && giveUpCounter > 10000)
                    {
                        grabCrates = true;
                    }
                }
                grownTypeToCell.Add((GrownPowerupTypes.Type)i, new Vector2(tx, ty));

                //get index of level
                AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "use_powerup_grown", ((GrownPowerupTypes.Type)i) + string.Empty, GameData.Instance.getCurrentLevelType(), GameData.Instance.getCurrentLevelForAnalytics());
            }
            grownPowerupEnabled[i] = enablePowerup;
        }

        //crate optimizations
        if (levelReader.getNumCrates() > 0)
        {
            // Runs once every cell exists so GridOperations can rearrange crates across the full
            // board.
            gridOperations.optimizeCrateDistribution(this, ref grid, cols, rows);
        }

        //create combined fence 
        List<KeyValuePair<Vector2, Vector2>> fences = levelReader.getFenceValues();
        // One entry per cell corner, one more than cells in each direction, so fences sharing an
        // end produce a single post.
        bool[,] postPositions = new bool[cols + 1, rows + 1];
        // Each level fence is a pair of cells; pairs with the same midpoint are built once. A
        // fence whose cells differ in column separates horizontal neighbours and is turned 90
        // degrees. Motor slats, and every fence in a boss fight, stay separate objects instead of
        // joining the combined mesh.
        for (int i = 0; i < fences.Count; ++i)
        {
            Vector2 v1 = fences[i].Key;
            Vector2 v2 = fences[i].Value;
            Vector2 avg = (v1 + v2) / 2;

            if (averagePositionToFence.ContainsKey(avg) == false)
            {
                Fence.FenceTypes fenceType = Fence.FenceTypes.Slat;
                if (motorFenceAveragePositions.Contains(avg))
                {
                    fenceType = Fence.FenceTypes.MotorSlat;
                }

                GameObject fenceObj = objectMaker.createFence((int)v1.x, (int)v1.y, (int)v2.x, (int)v2.y, fenceType);
                placeTransformAt(fenceObj.transform, (int)v1.x, (int)v1.y, (int)v2.x, (int)v2.y, 0.5f);
                bool rotationApplied = (v2.x - v1.x) != 0;
                if (rotationApplied)
                {
                    fenceObj.transform.Rotate(Vector3.up * 90);
                }

                Fence script = fenceObj.GetComponent<Fence>();
                averagePositionToFence.Add((v1 + v2) / 2, script);
                miscGridValues.Add(script);
                if (!levelReader.getIsBossFight() && fenceType != Fence.FenceTypes.MotorSlat)
                {
                    combineList.Add(fenceObj);
                }

                Vector2 average = (v1 + v2) / 2;
                Vector2 a1 = getPostPos(true,   average, rotationApplied);
                Vector2 a2 = getPostPos(false,  average, rotationApplied);
                postPositions[(int)a1.x, (int)a1.y] = true;
                postPositions[(int)a2.x, (int)a2.y] = true;
            }
        }

        // A post at corner (i, j) is placed halfway between cells (i-1, j-1) and (i, j), which is
        // that corner's point.
        for (int i = 0; i < postPositions.GetLength(0); ++i)
        {
            for (int j = 0; j < postPositions.GetLength(1); ++j)
            {
                if (postPositions[i, j] == false)
                    continue;
                
                GameObject postObj = objectMaker.createFence(i, j, 0, 0, Fence.FenceTypes.Post);
                placeTransformAt(postObj.transform, i-1, j-1, i, j, 0.5f);
                miscGridValues.Add(postObj.GetComponent<Fence>());
                combineList.Add(postObj);
            }
        }

        //init switches
        int switchIndex = 0;
        // Switches are numbered from 0 in the grid's iteration order.
        foreach (IGridValue gridValue in grid.iteratreGrid())
        {
            if (gridValue is Obstacle)
            {
                if (gridValue is Obs_Switch)
                {
                    ((Obs_Switch)gridValue).setIndex(switchIndex++, this);
                }
            }
        }

        //combine meshes not using a gameObject member (non renderers)
        staticObjectMesh = MeshCombineHelper.combineTheseIntoThis(combineList.ToArray(), gameObject);

        //combine grid shadow meshes separately
        for (int i = 0; i < gridShadowCombineList.Count; i++)
            gridShadowCombineList[i].SetActive(true);
        // The shadow mesh takes its colors from gridShadowVertexColors as built, so they line up
        // only while the combined mesh keeps the squares' vertices in the order and count they
        // were added.
        staticGridShadowMesh = MeshCombineHelper.combineTheseIntoThis(gridShadowCombineList.ToArray(), gridShadowRef);
        staticGridShadowMeshColors = gridShadowVertexColors.ToArray();
        staticGridShadowMesh.colors32 = staticGridShadowMeshColors;

        //- check for missing block types and correct
        int blockCount = 0;
        // Counts blocks and seeds per color for six colors; a color outside 0..5 still adds to
        // blockCount but to no color.
        int[] counts = new int[6];
        int[] seedCounts = new int[6];
        for (int i = 0; i < 6; ++i)
        {
            counts[i] = 0;
            seedCounts[i] = 0;
        }
        for (int c = 0; c < levelReader.getCols(); ++c)
        {
            for (int r = 0; r < levelReader.getRows(); ++r)
            {
                IGridValue gridValue = getGridCell(c, r);

                if (gridValue is Block)
                {
                    blockCount++;
                    int matchIndex = (gridValue as Block).getMatchIndex();
                    if (matchIndex >= 0 && matchIndex < 6)
                    {
                        counts[matchIndex]++;
                    }
                }
                else if (gridValue is Seed)
                {
                    blockCount++;
                    int matchIndex = (gridValue as Seed).getMatchIndex();
                    if (matchIndex >= 0 && matchIndex < 6)
                    {
                        seedCounts[(gridValue as Seed).getMatchIndex()]++;
                    }
                }
            }
        }

        // The level's weights turn the counted total into a target count per color in
        // distPerColor.
        float[] weights = levelReader.getColorWeights();
        int[] distPerColor;

        //create blocks if counts are off
        GridOperations.getColorDistributionForBlockCount(blockCount, ref weights, out distPerColor);
        // For each color, enough extra blocks are created to reach 1.25 times its share and enough
        // seeds to reach its share, then removed at once so they wait in the object caches; e.g. a
        // share of 4 with 3 blocks present gives (int)5 - 3 = 2 extra blocks. A negative surplus
        // creates nothing.
        for (int i = 0; i < 6; ++i)
        { //create pad blocks
            int blocksNeeded = (int)(distPerColor[i] * 1.25f);
            int surplus = blocksNeeded - counts[i];
            List<GameObject> tempBlocksForCaching = new List<GameObject>();
            for (int j = 0; j < surplus; j++)
            {
                GameObject blockObj = objectMaker.createBlock(i, -1, -1, false, this, false);
                tempBlocksForCaching.Add(blockObj);
            }
            for (int j = 0; j < tempBlocksForCaching.Count; j++)
            { //immediately put these ordinary blocks into the caches
                tempBlocksForCaching[j].GetComponent<Block>().removeFromScene();
            }
            
            //create pad seeds
            blocksNeeded = (int)(distPerColor[i] * 1.0f);
            surplus = blocksNeeded - seedCounts[i];
            tempBlocksForCaching.Clear();
            for (int j = 0; j < surplus; j++)
            {
                GameObject blockObj = objectMaker.createSeed(i, -1, -1, GrownPowerupTypes.Type.NONE, this, false);
                tempBlocksForCaching.Add(blockObj);
            }
            for (int j = 0; j < surplus; j++)
            { //immediately put these ordinary blocks into the caches
                tempBlocksForCaching[j].GetComponent<Seed>().removeFromScene();
            }
        }
        // Set last so out-of-blocks handling starts only once the full layout exists.
        gridInitialized = true;
        
        this._markGridShadowDirty();
    }

    /// <summary>
    /// Scatters grass tufts over the 17 by 20 border area, skipping valid board squares, and
    /// combines them into grassRef's mesh. Each other cell gets a tuft with probability 0.1 (the
    /// GROUND_BUFFER value) unless the level's grassdensity property parses as a float.
    /// </summary>
    public void layoutGrass(Dictionary<string, string> propertyList)
    {
        List<GameObject> combineList = new List<GameObject>();

        float probability = GROUND_BUFFER;
        if (propertyList != null && propertyList.ContainsKey("grassdensity"))
        {
            float temp = -1;
            if (float.TryParse(propertyList["grassdensity"], out temp))
            {
                probability = temp;
            }
        }

        int totalWidth = 17;
        int totalHeight = 20;
        for (int i = 0; i < totalWidth; ++i)
        {
            for (int j = 0; j < totalHeight; ++j)
            {
                bool plant = true;
                // Reverses gridToBorder so the cell can be checked against the level; e.g. with 8
                // rows, border row 7 maps to board row 0.
                int checkIndex_i = i - COL_BORDER_DEPTH;
                int checkIndex_j = j - (10 - rows + ROW_BORDER_DEPTH);
                if (inBounds(checkIndex_i, checkIndex_j) && levelReader.validSquare(levelReader.getGridTypeAt(checkIndex_i, checkIndex_j)))
                {
                    plant = false;
                }

                if (plant == true && Random.Range(0.0f, 1.0f) <= probability)
                {
                    GameObject grassObj = objectMaker.createGrassTuft(i, j);

                    // Integer Random.Range excludes its maximum, so each offset is -1, 0 or 1;
                    // offsets are zeroed at the table edges to keep the neighbour inside 0..16 and
                    // 0..19.
                    int offsetNeighbor_i = Random.Range(-1, 2);
                    int offsetNeighbor_j = Random.Range(-1, 2);
                    float offsetNeighbor_Interpolation = Random.Range(0.0f, 0.2f);

                    if (i == 0 && offsetNeighbor_i < 0)
                    {
                        offsetNeighbor_i = 0;
                    }
                    if (i == totalWidth - 1 && offsetNeighbor_i > 0)
                    {
                        offsetNeighbor_i = 0;
                    }

                    if (j == 0 && offsetNeighbor_j < 0)
                    {
                        offsetNeighbor_j = 0;
                    }
                    if (j == totalHeight - 1 && offsetNeighbor_j > 0)
                    {
                        offsetNeighbor_j = 0;
                    }

                    Vector3 p1 = gridPositions[i, j];
                    Vector3 p2 = gridPositions[i + offsetNeighbor_i, j + offsetNeighbor_j];
                    Quaternion r1 = gridRotations[i, j];
                    Quaternion r2 = gridRotations[i + offsetNeighbor_i, j + offsetNeighbor_j];

                    grassObj.transform.rotation = Quaternion.Lerp(r1, r2, offsetNeighbor_Interpolation);
                    // Moves the tuft up to 20 percent of the way toward the neighbour cell, sinks
                    // it by GROUND_BUFFER along its tilted up axis to cancel the cell lift, then
                    // gives it a random yaw of up to 30 degrees either way.
                    grassObj.transform.position = Vector3.Lerp(p1, p2, offsetNeighbor_Interpolation) - grassObj.transform.rotation * new Vector3(0, GROUND_BUFFER, 0);
                    grassObj.transform.Rotate(Vector3.up, Random.Range(-30.0f, 30.0f));

                    miscGridValues.Add(grassObj.GetComponent<GrassTuft>());
                    combineList.Add(grassObj);
                }
            }
        }

        // combine all grass tufts
        staticGrashMesh = MeshCombineHelper.combineTheseIntoThis(combineList.ToArray(), grassRef);
    }

    /// <summary>
    /// Returns one end post, in corner coordinates, of a fence at midpoint pos. Not rotated (cells
    /// differ in row), e.g. (2, 3.5): left gives (3, 4), right gives (2, 4). Rotated (cells differ
    /// in column), e.g. (2.5, 3): left gives (3, 4), right gives (3, 3).
    /// </summary>
    private Vector2 getPostPos(bool left, Vector2 pos, bool rotated)
    {
        Vector2 post = Vector2.one;
        float candidate = left ? 1 : 0;
        if (rotated)
        {
            post.x = Mathf.CeilToInt(pos.x);
            post.y = Mathf.FloorToInt(pos.y + candidate);
        }
        else
        {
            post.x = Mathf.FloorToInt(pos.x + candidate);
            post.y = Mathf.CeilToInt(pos.y);
        }

        return post;
    }

    /// <summary>
    /// Replaces the Grid-layer value at (c, r) with a new object for type, using index as its
    /// color; the old value is removed from the scene first. Types outside every category leave the
    /// cell empty. The range checks rely on the GridTypes enum order between the named first and
    /// last members.
    /// </summary>
    public void setGridCell(LevelParser.GridTypes type, int c, int r, int index)
    {
        //remove previous gridValue
        IGridValue temp = grid.getValue(c, r, (int)GridLayers.Grid);
        if (temp != null)
        {
            temp.removeFromScene();
            grid.setValue(c, r, (int)GridLayers.Grid, null);
        }

        //check category
        bool isBlock = false;
        bool isPowerupBlock = false;
        bool isObstacle = false;
        bool isRock = false;
        bool isGrownPowerup = false;

        int powerupDepth = -1;
        if (type == LevelParser.GridTypes.Block || type == LevelParser.GridTypes.Crate)
        {
            isBlock = true;
        }
        else if ((int)type >= (int)LevelParser.GridTypes.Veggie1x1 && (int)type <= (int)LevelParser.GridTypes.Veggie3x3)
        {
            isPowerupBlock = true;
            powerupDepth = (int)type - (int)LevelParser.GridTypes.Veggie1x1;
        }
        else if ((int)type >= (int)LevelParser.GridTypes.Fireball && (int)type <= (int)LevelParser.GridTypes.Spring3)
        {
            isObstacle = true;
        }
        else if (type == LevelParser.GridTypes.Rock)
        {
            isRock = true;
        }
        else if ((int)type >= (int)LevelParser.GridTypes.FreeMove && (int)type <= (int)LevelParser.GridTypes.BlackHole)
        {
            isGrownPowerup = true;
        }

        //setup
        IGridValue ret = null;
        if (isBlock)
        {
            GameObject blockObj = objectMaker.createBlock(index, c, r, type == LevelParser.GridTypes.Crate, this, false);
            placeTransformAt(blockObj.transform, c, r);
            ret = blockObj.GetComponent<Block>();
        }
        else if (isPowerupBlock)
        {
            //check to see if one of the powerups was meant as this index
            GrownPowerupTypes.Type useGrownPowerup = GrownPowerupTypes.Type.NONE;
            // Only 1x1 veggies can carry a grown powerup. The roll spans 0 to 1 + total weight and
            // walks the enabled types, subtracting each weight; the extra 1 is the share for no
            // powerup. E.g. with only type 0 enabled at weight 0.5, the roll lies in 0..1.5 and
            // picks type 0 when at most 0.5, about one time in three.
            if (powerupDepth == 0 && grownPowerupTotalWeight > 0)
            {
                //generate one
                float powerupIndex = Random.Range(0.0f, 1 + grownPowerupTotalWeight);
                for (int i=0; i<grownPowerupEnabled.Length; ++i)
                {
                    if (grownPowerupEnabled[i])
                    {
                        if (powerupIndex <= levelReader.getGrownPowerupWeight(i))
                        {
                            //found our grown powerup. don't make a repeat
                            if (!containsType(LevelParser.GridTypes.FreeMove + 0 + i))
                            {
                                useGrownPowerup = (GrownPowerupTypes.Type)i;
                                //we may get more reliable results by having the wild block change
                                if (useGrownPowerup == GrownPowerupTypes.Type.WildBlock)
                                {
                                    // A wild block gets color -1.
                                    index = -1;
                                }
                            }
                            // The walk stops at the rolled type even when it was skipped as a
                            // repeat, so no other type is tried.
                            break;
                        }
                        powerupIndex -= levelReader.getGrownPowerupWeight(i);
                    }
                }
            }

            GameObject seedObj = objectMaker.createSeed(index, c, r, useGrownPowerup, this, false);
            placeTransformAt(seedObj.transform, c, r);
            // Larger veggies start as seeds already advanced by powerupDepth turns, their distance
            // from Veggie1x1 in the enum.
            if (powerupDepth > 0)
            {
                Seed seed = seedObj.GetComponent<Seed>();
                seed.turnTaken(powerupDepth);
            }
            ret = seedObj.GetComponent<Seed>();
        }
        else if (isObstacle)
        {
            GameObject obstacleObj = objectMaker.createObstacle(type, c, r, this);
            placeTransformAt(obstacleObj.transform, c, r);
            Obstacle script = obstacleObj.GetComponent<Obstacle>();
            script.applyTags(levelReader.getObstacleTags(c, r));
            // Switches record the midpoints of fences they drive, which layoutGrid later builds as
            // motor slats.
            if (script is Obs_Switch)
            {
                ((Obs_Switch)script).appendFenceConnections(ref motorFenceAveragePositions);
            }
            ret = script;
        }
        else if (isRock)
        {
            GameObject rockObj = objectMaker.createRock(index, c, r);
            placeTransformAt(rockObj.transform, c, r);
            ret = rockObj.GetComponent<Rock>();
        }
        else if (isGrownPowerup)
        {
            GameObject powerupObj = objectMaker.createGrownPowerup(type, index, c, r, this);
            placeTransformAt(powerupObj.transform, c, r);
            ret = powerupObj.GetComponent<GrownPowerup>();
        }

        grid.setValue(c, r, (int)GridLayers.Grid, ret);
    }

    /// <summary>
    /// Searches every layer of the grid and every registered character's contents for a value of
    /// gridType; each character key is cast to GridCharacter here.
    /// </summary>
    private bool containsType(LevelParser.GridTypes gridType)
    {
        foreach (IGridValue grid in this.grid.iteratreGrid())
        {
            if (grid != null)
            {
                if (grid.getGridType() == gridType)
                {
                    return true;
                }
            }
        }

        foreach (KeyValuePair<IGridValue, CharacterInfo> entry in charactersToInfo)
        {
            if (((GridCharacter)entry.Key).containsType(gridType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Recolors the matchable value at (c, r) by rebuilding it through setGridCell: grown powerups
    /// keep their type, seeds keep theirs only when overrideCell is false, and everything else,
    /// seeds included by default, becomes a block or, if it was a crate, a crate. Empty or
    /// non-matchable cells are left alone.
    /// </summary>
    public void setGridCellMatchIndex(int c, int r, int index, bool overrideCell = true)
    {
        IGridValue var = grid.getValue(c, r, (int)GridLayers.Grid);
        if (var != null && var is Matchable)
        {
            if (var is GrownPowerup)
            {
                // Grown powerup grid types follow FreeMove in the same order as
                // GrownPowerupTypes.Type.
                LevelParser.GridTypes type = LevelParser.GridTypes.FreeMove + 0 + (int)((GrownPowerup)var).getGrownPowerupType();
                setGridCell(type, c, r, index);
            }
            else if (var is Seed && !overrideCell)
            {
                setGridCell(var.getGridType(), c, r, index);
            }
            else
            {
                bool isCrate = false;
                if (var is Block)
                {
                    isCrate = ((Block)var).isCrate();
                }
                setGridCell(isCrate ? LevelParser.GridTypes.Crate : LevelParser.GridTypes.Block, c, r, index);
            }
        }
    }

    public IGridValue getGridCell(int i, int j)
    {
        return grid.getValue(i, j, (int)GridLayers.Grid);
    }

    /// <summary>
    /// Converts a board cell to border-space indices: columns shift by 5 and rows by 10 - rows + 5,
    /// which puts the last board row at index 14 for any board height. E.g. with 8 rows, row 0 maps
    /// to 7 and row 7 to 14.
    /// </summary>
    private void gridToBorder(int i, int j, out int iSafe, out int jSafe)
    {
        iSafe = i + COL_BORDER_DEPTH;
        jSafe = 10 - rows + j + ROW_BORDER_DEPTH;
    }
    private void borderToGrid(int i, int j, out int iSafe, out int jSafe)
    {
        iSafe = i - COL_BORDER_DEPTH;
        jSafe = j - ROW_BORDER_DEPTH;
    }

    /// <summary>
    /// Accepted inputs are columns -5..11 and rows from rows - 15 to rows + 4, the cells that fall
    /// inside the 17 by 20 tables.
    /// </summary>
    public void placeTransformAt(Transform trans, int i, int j)
    {
        gridToBorder(i, j, out i, out j);
        trans.position = gridPositions[i, j];
        trans.rotation = gridRotations[i, j];
    }

    /// <summary>
    /// Places the transform at interp between two cells, blending both position and rotation; 0.5
    /// gives the shared edge or corner used for fences and posts.
    /// </summary>
    public void placeTransformAt(Transform trans, int i1, int j1, int i2, int j2, float interp)
    {
        gridToBorder(i1, j1, out i1, out j1);
        gridToBorder(i2, j2, out i2, out j2);

        Vector3 trg0 = gridPositions[i1, j1];
        Vector3 trg1 = gridPositions[i2, j2];
        trans.position = Vector3.Lerp(trg0, trg1, interp);

        Quaternion rot0 = gridRotations[i1, j1];
        Quaternion rot1 = gridRotations[i2, j2];
        trans.rotation = Quaternion.Lerp(rot0, rot1, interp);
    }

    public Vector3 getPositionAt(int i, int j)
    {
        gridToBorder(i, j, out i, out j);
        return gridPositions[i, j];
    }

    /// <summary>
    /// Only obstacles (types Fireball..Spring3) carry an offset, which shifts where a character
    /// standing on them is shown.
    /// </summary>
    private Vector3 _getGridValueOffset(IGridValue gridValue)
    {
        if (gridValue != null)
        {
            if ((int)gridValue.getGridType() >= (int)LevelParser.GridTypes.Fireball && (int)gridValue.getGridType() <= (int)LevelParser.GridTypes.Spring3)
            {
                return ((Obstacle)gridValue).getOffset();
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an unregistered character, as in the
    /// other lookups by character.
    /// </summary>
    public Vector3 getPositionOf(IGridValue character)
    {
        CharacterInfo info = charactersToInfo[character];
        Vector3 pos = getPositionAt(info.getCol(), info.getRow());
        if (inBounds(info.getCol(), info.getRow()))
        {
            pos += _getGridValueOffset(grid.getValue(info.getCol(), info.getRow(), (int)GridLayers.Grid));
        }
        return pos;
    }
    public Quaternion getRotationAt(int i, int j)
    {
        gridToBorder(i, j, out i, out j);
        return gridRotations[i, j];
    }

    public Quaternion getRotationOf(IGridValue character)
    {
        CharacterInfo info = charactersToInfo[character];
        return getRotationAt(info.getCol(), info.getRow());
    }

    /// <summary>
    /// Returns the stored cell, which may lie in the border.
    /// </summary>
    public Vector2 getCellOf(IGridValue character)
    {
        CharacterInfo info = charactersToInfo[character];
        return new Vector2(info.getCol(), info.getRow());
    }

    /// <summary>
    /// Midpoint of the first and last cells' positions, including their ground heights.
    /// </summary>
    public Vector3 getGridCenter()
    {
        Vector3 a = getPositionAt(0, 0);
        Vector3 b = getPositionAt(cols - 1, rows - 1);
        return Vector3.Lerp(a, b, 0.5f);
    }

    /// <summary>
    /// Moves a registered character by (xMove, zMove). Unless ignoreConnections is set, a target
    /// off the board is clamped to the edge and the step needs the connection flag for its
    /// direction. The target's occupant may refuse through spotOccupiedBy. On success the
    /// Characters layer and stored cell are updated, the entered obstacle or seed is told before
    /// the one left, and the shadow is marked dirty. Returns true for a zero move, false when
    /// blocked or pushed against the edge.
    /// </summary>
    public bool moveCharacter(IGridValue character, int xMove, int zMove, out IGridValue gridObject, out LevelParser.GridTypes fromGridType, out LevelParser.GridTypes toGridType, bool ignoreConnections)
    {
        gridObject = null;

        CharacterInfo info = charactersToInfo[character];
        int c = info.getCol();
        int r = info.getRow();

        // Types come from the level layout, not the current cell values; a start outside the board
        // reports Null.
        fromGridType = LevelParser.GridTypes.Null;
        if (inBounds(c, r))
        {
            fromGridType = levelReader.getGridTypeAt(c, r);
        }
        toGridType = fromGridType;

        //clamp movement if off grid
        bool isAttemptingToGoOffGrid = false;
        // E.g. at column 0 with xMove = -1, clamping gives column 0, the move becomes 0 and the
        // method returns false.
        if (!inBounds(c+xMove, r+zMove) && !ignoreConnections)
        {
            int newX = c+xMove;
            int newY = r+zMove;
            clampToBounds(newX, newY, out newX, out newY);
            xMove = newX - c;
            zMove = newY - r;
            isAttemptingToGoOffGrid = true;
        }
        if (xMove == 0 && zMove == 0)
        {
            if (isAttemptingToGoOffGrid)
            {
                return false;
            }
            return true;
        }

        // Connection flags are read only for on-board starts, so a character in the border can
        // move only with ignoreConnections.
        if (ignoreConnections || (inBounds(c, r) && connections.getValue(c, r, (int)getConnectionLayer(xMove, zMove))))
        {
            int trgc = c + xMove;
            int trgr = r + zMove;

            bool isInBoundsStart = inBounds(c, r);
            bool isInBoundsTarget = inBounds(trgc, trgr);
            if (isInBoundsTarget)
            {
                IGridValue gridVal = grid.getValue(trgc, trgr, (int)GridLayers.Characters);
                if (gridVal != null)
                {
                    // Normalizing keeps only the direction, e.g. (2,0) becomes (1,0); a diagonal's
                    // components become about 0.71 and the int casts give 0.
                    Vector2 dir = new Vector2(xMove, zMove).normalized;
                    if (((GridCharacter)character).spotOccupiedBy(gridVal, (int)dir.x, (int)dir.y) == false)
                        return false;
                }
            }

            //move
            if (isInBoundsTarget)
            {
                // The target is written before the start is cleared; the two cells always differ
                // here since the move is non-zero.
                grid.setValue(trgc, trgr, (int)GridLayers.Characters, character);
                toGridType = levelReader.getGridTypeAt(trgc, trgr);
            }
            if (isInBoundsStart)
            {
                grid.setValue(c, r, (int)GridLayers.Characters, null);
            }

            //update info
            info.setColRow(info.getCol() + xMove, info.getRow() + zMove);
            // Stores the changed copy back, since CharacterInfo is a struct.
            charactersToInfo[character] = info;

            //notify obstacles (grow, switch...)
            if (isInBoundsTarget)
            {
                gridObject = grid.getValue(trgc, trgr, (int)GridLayers.Grid);
                if (gridObject is Obstacle)
                {
                    ((Obstacle)gridObject).onEnter(this);
                }
                else if (gridObject is Seed)
                {
                    ((Seed)gridObject).setTrampled(true);
                }
            }
            if (isInBoundsStart)
            {
                IGridValue trampledValue = grid.getValue(c, r, (int)GridLayers.Grid);
                if (trampledValue is Obstacle)
                {
                    ((Obstacle)trampledValue).onExit(this);
                }
                else if (trampledValue is Seed)
                {
                    ((Seed)trampledValue).setTrampled(false);
                }
            }
            _markGridShadowDirty();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Asks the obstacle under a character that has just arrived how far it pushes the character
    /// on, returning that push in xMove and zMove, whether the follow-up move ignores connections,
    /// and true when there is a push. Characters outside the board get no push and a null
    /// gridObject.
    /// </summary>
    public bool characterLanded(IGridValue character, int xCharDir, int zCharDir, out int xMove, out int zMove, out IGridValue gridObject, out bool ignoreConnections)
    {
        xMove = 0;
        zMove = 0;
        ignoreConnections = false;
        string sound = string.Empty;
        CharacterInfo info = charactersToInfo[character];

        int c = info.getCol();
        int r = info.getRow();
        if (inBounds(c, r))
        {
            gridObject = grid.getValue(c, r, (int)GridLayers.Grid);
            if (gridObject is Obstacle)
            {
                ((Obstacle)gridObject).setMovement(this, c, r, xCharDir, zCharDir, out xMove, out zMove, out ignoreConnections, out sound);
            }

            //check for offgrid...if we are getting pushed along some Obstacle, catch it and revert to normal move
            if (!inBounds(c + xMove, r + zMove) || !levelReader.validSquare(levelReader.getGridTypeAt(c + xMove, r + zMove)))
            {
                // A push that would leave the board or land on an invalid square is replaced: a
                // spring bounces the character back against its arriving direction, e.g. (1,0)
                // gives (-1,0), while other obstacles clamp the target to the board edge.
                if (gridObject is Obs_Spring)
                {
                    xMove = xCharDir * -1;
                    zMove = zCharDir * -1;
                }
                else
                {
                    int newx = c + xMove;
                    int newz = r + zMove;
                    clampToBounds(newx, newz, out newx, out newz);
                    xMove = newx - c;
                    zMove = newz - r;
                }
            }

            // The obstacle may name a sound; it is posted through the event manager only when
            // non-empty.
            if (FabricEventMgr != null && sound != string.Empty)
            {
                FabricEventMgr.PostEvent(sound);
            }

            return xMove != 0 || zMove != 0;
        }

        gridObject = null;
        return false;
    }

    //removes object from grid, but requests a replacement if one is available
    public IGridValue requestGridValueAt(IGridValue character)
    {
        // Characters in the border have no grid value, so null comes back without asking the mod
        // manager.
        CharacterInfo info = charactersToInfo[character];
        int c = info.getCol();
        int r = info.getRow();
        if (inBounds(c, r))
        {
            return requestGridValueAt(c, r, character);
        }
        return null;
    }

    /// <summary>
    /// Returns the Grid-layer value at (c, r) after clearing the cell, leaving its scene removal to
    /// the caller. The mod manager may name a type to insert, colored against blocks and crates
    /// with 25 percent padding. Out-of-blocks handling then runs while it keeps reporting changes,
    /// at most three times, and a warning is logged once the third pass has run.
    /// </summary>
    public IGridValue requestGridValueAt(int c, int r, IGridValue byCharacter)
    {
        //remove old
        IGridValue ret = grid.getValue(c, r, (int)GridLayers.Grid);
        grid.setValue(c, r, (int)GridLayers.Grid, null);

        //request
        LevelParser.GridTypes insertType = gridModManager.onGridValueRemoved(ret, byCharacter);
        if (insertType != LevelParser.GridTypes.Null)
        {
            setGridCell(insertType, c, r, generateIndex((int)GenerateIndexConsider.Blocks | (int)GenerateIndexConsider.Crates, 1.25f));
        }

        bool block = true;
        int iters = 3;
        //loop to check if we are out of blocks at the moment (it is possible to just have gotten enough to clear the overage we desire...running another mod misdistributes things)
        while (block)
        {
            block = checkForEmptyGrid(ret, byCharacter);
            iters--;

            if (iters <= 0)
            {
                notify.Warning("Grid.cs > requestGridValueAt(): Over " + 3 + " changes were made to the Grid by GridModManager!  This means the grid is in an impossible configuration.");
                break;
            }
        }

        this._markGridShadowDirty();

        return ret;
    }

    // outOfBlocks takes a turn and the turn checks again; this bounds that nesting on a board
    // that can never hold 3 blocks.
    private int outOfBlocksDepth = 0;

    //loops through entire grid....i in saying this is not efficient
    private bool checkForEmptyGrid(IGridValue removedGridValue, IGridValue byCharacter)
    {
        // Counts Block values on every layer; only whether the total reaches 3 matters to the
        // tests below.
        int blocksOnBoard = 0;
        for (int i=0; i<grid.getWidth(); ++i)
        {
            for (int j=0; j<grid.getHeight(); ++j)
            {
                for (int k=0; k<grid.getDepth(); ++k)
                {
                    IGridValue gridValue = grid.getValue(i, j, k);
                    if (gridValue != null)
                    {
                        if (gridValue is Block)
                        {
                            blocksOnBoard ++;
                            if (blocksOnBoard >= 3)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // A player removal that leaves no blocks reports the clear-all-veggies achievement.
        if ((byCharacter is Player) && (blocksOnBoard == 0))
        {
            StackRabbitAchievements.Report(StackRabbitAchievements.AchievementID.ClearAllVeggies, 1);
        }

        bool block = false;
        // Removals by a dog trigger refilling only in boss mods. Refilling needs a finished layout
        // and fewer than 3 blocks, and outOfBlocksDepth caps nested calls at 3; the finally block
        // restores the depth even if the mod manager throws. The mod manager's answer is returned
        // so requestGridValueAt can decide whether to check again.
        if (!(byCharacter is Dog) || gridModManager.getGridModType() == GridModTypes.Type.Boss)
        {
            if (gridInitialized && blocksOnBoard < 3 && outOfBlocksDepth < 3)
            {
                outOfBlocksDepth++;
                try
                {
                    block = gridModManager.outOfBlocks(blocksOnBoard, removedGridValue);
                }
                finally
                {
                    outOfBlocksDepth--;
                }
            }
        }
        return block;
    }

    /// <summary>
    /// Maps a move to its connection layer by sign, x before z; zero x with z of 0 or more,
    /// including a zero move, gives North. E.g. (1,-1) gives East.
    /// </summary>
    private ConnectionLayers getConnectionLayer(int xMove, int zMove)
    {
        if (xMove <= -1)
        {
            return ConnectionLayers.West;
        }
        else if (xMove >= 1)
        {
            return ConnectionLayers.East;
        }
        else if (zMove <= -1)
        {
            return ConnectionLayers.South;
        }

        return ConnectionLayers.North;
    }

    /// <summary>
    /// Advances one or more turns for on-board values on both layers, except a Grid-layer value
    /// covered by a character, which is paused. growthSteps is cleared and then flagged at each
    /// uncovered seed's current step, so it must be long enough for every step a seed reports. Ends
    /// with an out-of-blocks check, a shadow refresh and, while levitating, a restart of the
    /// levitation.
    /// </summary>
    public void turnTaken(int turns, ref bool[] growthSteps)
    {
        //reset steps
        for (int i = 0; i < growthSteps.Length; i++)
        {
            growthSteps[i] = false;
        }
        
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                // 2 equals GridLayers.SIZE, so both layers are visited.
                for (int d = 0; d < 2; ++d)
                {
                    IGridValue gridValue = grid.getValue(c, r, d);
                    if (gridValue == null)
                    {
                        continue;
                    }

                    bool turnTaken = true;
                    if (d == (int)GridLayers.Grid && grid.getValue(c, r, (int)GridLayers.Characters) != null)
                    {
                        turnTaken = false;
                    }
                    if (turnTaken)
                    {
                        //check if its a seed
                        if (gridValue is Seed)
                        {
                            int stepIndex = ((Seed)gridValue).getSeedStep();
                            growthSteps[stepIndex] = true;
                        }

                        gridValue.turnTaken(turns);
                    }
                }
            }
        }

        // A null character is not a dog, so this check can ask the mod manager for blocks.
        checkForEmptyGrid(null, null);
        _markGridShadowDirty();

        if (doLevitate)
            gridOperations.beginEndLevitate(this, ref grid, cols, rows, true);
    }

    /// <summary>
    /// Picks a color for a new value so the board leans toward the level's weights. Each color's
    /// target comes from the level's count of matching cells times the padding; its weight then
    /// falls linearly from its base weight to 0 as its current count reaches that target, e.g.
    /// weight 1, target 4 and 1 present give 0.75, and 4 or more give 0. overrideGrid can
    /// substitute a cell's color with any entry other than -1.
    /// </summary>
    public int generateIndex(int consider = (int)GenerateIndexConsider.Crates, float blockCountPaddingFactor = 1.25f, int[,] overrideGrid = null)
    {
        int blockCount = 0;
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                LevelParser.GridTypes type = levelReader.getGridTypeAt(c, r);
                bool isGridBlock = false;
                // Targets count cells of the level layout, not what is on the board now: crates
                // under the Crates flag, blocks and veggies under the Blocks flag.
                if ((consider & (int)GenerateIndexConsider.Crates) != 0 && type == LevelParser.GridTypes.Crate)
                {
                    isGridBlock = true;
                }
                if ((consider & (int)GenerateIndexConsider.Blocks) != 0)
                {
                    if (type == LevelParser.GridTypes.Block || ((int)type >= (int)LevelParser.GridTypes.Veggie1x1 && (int)type <= (int)LevelParser.GridTypes.Veggie3x3))
                    {
                        isGridBlock = true;
                    }
                }
                if (isGridBlock)
                {
                    blockCount++;
                }
            }
        }
        blockCount = (int)(blockCount * blockCountPaddingFactor);

        if (cachedBlockCounts == null || cachedBlockCounts.Length < matchIndexWeights.Length)
        {
            cachedBlockCounts = new int[matchIndexWeights.Length];
        }
        int[] curMatchCounts = cachedBlockCounts;
        for (int i = 0; i < curMatchCounts.Length; ++i)
        {
            curMatchCounts[i] = 0;
        }
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                IGridValue gridValue = getGridCell(c, r);
                bool useTile = false;
                int matchIndex = -1;
                // Only values reporting type Block, or veggie seeds, are counted; a block passes
                // when its kind, crate or plain, matches the flags, and colors outside the weight
                // array are logged as errors.
                if (gridValue != null && gridValue.getGridType() == LevelParser.GridTypes.Block)
                {
                    if ((consider & (int)GenerateIndexConsider.Crates) != 0 && (gridValue as Block).isCrate())
                    {
                        useTile = true;
                    }
                    if ((consider & (int)GenerateIndexConsider.Blocks) != 0 && !(gridValue as Block).isCrate())
                    {
                        useTile = true;
                    }
                    matchIndex = (gridValue as Block).getMatchIndex();
                }
                else if (gridValue is Seed && (int)gridValue.getGridType() >= (int)LevelParser.GridTypes.Veggie1x1 && (int)gridValue.getGridType() <= (int)LevelParser.GridTypes.Veggie3x3)
                {
                    if ((consider & (int)GenerateIndexConsider.Blocks) != 0)
                    {
                        useTile = true;
                    }
                    matchIndex = (gridValue as Seed).getMatchIndex();
                }
                if (useTile)
                {
                    if (overrideGrid != null)
                    {
                        int overrideIndex = overrideGrid[c, r];
                        if (overrideIndex != -1)
                        {
                            matchIndex = overrideIndex;
                        }
                    }
                    if (matchIndex >= 0 && matchIndex < matchIndexWeights.Length)
                    {
                        curMatchCounts[matchIndex]++;
                    }
                    else { notify.Error("match index error: " + matchIndex); }
                }
            }
        }

        int[] blockCountCurDist = null;
        GridOperations.getColorDistributionForBlockCount(blockCount, ref matchIndexWeights, out blockCountCurDist);

        if (cachedModifiedWeights == null || cachedModifiedWeights.Length < matchIndexWeights.Length)
        {
            cachedModifiedWeights = new float[matchIndexWeights.Length];
        }
        float[] modifiedWeights = cachedModifiedWeights;
        float totalModifiedWeight = 0;
        for (int i = 0; i < matchIndexWeights.Length; ++i)
        {
            if (matchIndexWeights[i] == 0)
            {
                modifiedWeights[i] = 0;
            }
            else
            {
                // A color with zero base weight or a zero target gets no weight; Mathf.Lerp clamps
                // its fraction, so overfilled colors stay at 0 rather than going negative.
                modifiedWeights[i] = blockCountCurDist[i] != 0 ? Mathf.Lerp(matchIndexWeights[i], 0, curMatchCounts[i]/(float)blockCountCurDist[i]) : 0;
                totalModifiedWeight += modifiedWeights[i];
            }
        }

        // Weighted pick: e.g. weights 0.75, 0.5 and 0 with a roll of 1.0 pass the first (1.0 >
        // 0.75, leaving 0.25) and return 1. When every weight is 0 the roll is 0 and index 0 is
        // returned, since 0 <= 0.
        float randomValue = Random.Range(0, totalModifiedWeight);
        for (int i=0; i<matchIndexWeights.Length; ++i)
        {
            if (modifiedWeights[i] < 0) //ignore indices with zero possibilities
            {
                continue;
            }
            if (randomValue <= modifiedWeights[i])
            {
                return i;
            }
            randomValue -= modifiedWeights[i];
        }

        notify.Error("Grid.cs > generareIndex(): Failed to find an index! Leftover weight [" + randomValue + "], of max [" + totalModifiedWeight + "]");
        return -1;
    }

    /// <summary>
    /// World positions of board cells whose level type is not in mask, column by column.
    /// </summary>
    public Vector3[] getGridPositions(LevelParser.GridTypes[] mask)
    {
        List<Vector3> pos = new List<Vector3>();
        for (int i=0; i<cols; ++i)
        {
            for (int j=0; j<rows; ++j)
            {
                bool skip = false;
                for (int k=0; k<mask.Length; ++k)
                {
                    if (levelReader.getGridTypeAt(i, j) == mask[k])
                    {
                        skip = true;
                        break;
                    }
                }

                if (!skip)
                {
                    Vector3 v = getPositionAt(i, j);
                    pos.Add(v);
                }
            }
        }
        return pos.ToArray();
    }

    public bool inBounds(IGridValue character, bool includeBorder = false)
    {
        CharacterInfo info = charactersToInfo[character];
        return inBounds(info.getCol(), info.getRow(), includeBorder);
    }

    /// <summary>
    /// With includeBorder the 5-cell ring around the board also counts, from (-5, -5) up to (cols +
    /// 4, rows + 4).
    /// </summary>
    public bool inBounds(int x, int y, bool includeBorder = false)
    {
        //normal inBounds returns false if it is on the border...sometimes you still need to get information about the border itself.
        if (x >= 0 && y >= 0 && x < cols && y < rows)
        {
            return true;
        }
        if (includeBorder && x >= -COL_BORDER_DEPTH && y >= -ROW_BORDER_DEPTH && x < cols+COL_BORDER_DEPTH && y < rows+ROW_BORDER_DEPTH)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clamps each coordinate into the board, e.g. (-2, rows + 3) becomes (0, rows - 1).
    /// </summary>
    public void clampToBounds(int x, int y, out int clampedX, out int clampedY)
    {
        clampedX = Mathf.Clamp(x, 0, cols-1);
        clampedY = Mathf.Clamp(y, 0, rows-1);
    }
    
    //API for Siren ability
    public bool hasFence(Vector2 fenceAverage)
    {
        // True only for a slat fence at that midpoint that reports itself enabled; perimeter
        // fences and posts are not in the map.
        if (averagePositionToFence.ContainsKey(fenceAverage))
        {
            Fence fence = averagePositionToFence[fenceAverage];
            return fence.getIsEnabled();
        }
        return false;
    }
    /// <summary>
    /// Finds the two cells a fence midpoint separates by flooring and ceiling, e.g. (2, 3.5) gives
    /// (2,3) and (2,4) with direction (0,1). When both are on the board and the level allows that
    /// step, the connection is closed on both sides while the fence is enabled and opened while it
    /// is disabled, then the fence object is updated.
    /// </summary>
    public void setFenceEnabled(Vector2 fenceAverage, bool isEnabled)
    {
        Vector2 cellA = new Vector2(Mathf.FloorToInt(fenceAverage.x), Mathf.FloorToInt(fenceAverage.y));
        Vector2 cellB = new Vector2(Mathf.CeilToInt(fenceAverage.x), Mathf.CeilToInt(fenceAverage.y));
        if (inBounds((int)cellA.x, (int)cellA.y) && inBounds((int)cellB.x, (int)cellB.y))
        {
            Vector2 dir = cellB - cellA;
            if (levelReader.validDirection((int)cellA.x, (int)cellA.y, (int)dir.x, (int)dir.y, this, false))
            {
                // update connections
                ConnectionLayers layer = getConnectionLayer((int)dir.x, (int)dir.y);
                connections.setValue((int)cellA.x, (int)cellA.y, (int)layer, !isEnabled);
                ConnectionLayers layerOpp = getConnectionLayer((int)dir.x*-1, (int)dir.y*-1);
                connections.setValue((int)cellB.x, (int)cellB.y, (int)layerOpp, !isEnabled);

                // update visuals
                if (averagePositionToFence.ContainsKey(fenceAverage))
                {
                    Fence fence = averagePositionToFence[fenceAverage];
                    fence.enableFence(isEnabled);
                }
            }
        }
    }
    
    /// <summary>
    /// Only slat fences built in layoutGrid can be reached by midpoint.
    /// </summary>
    public void setFenceIndex(Vector2 fenceAverage, int index, Material mat)
    {
        if (averagePositionToFence.ContainsKey(fenceAverage))
        {
            Fence fence = averagePositionToFence[fenceAverage];
            fence.setFenceIndex(index, mat);
        }
    }

    /// <summary>
    /// Recolors the eight on-board cells around the owner's cell, using the default overrideCell so
    /// seeds there become blocks, and plays a pooled particle on each.
    /// </summary>
    public void applySeedPacket(int matchIndex, IGridValue owner, ParticlePool particlePool, int particleHue, int particleBrightness)
    {
        CharacterInfo info = charactersToInfo[owner];
        int col = info.getCol();
        int row = info.getRow();

        //3x3 about self ... call with Null
        for (int xOff = -1; xOff <= 1; ++xOff)
        {
            for (int yOff = -1; yOff <= 1; ++yOff)
            {
                if ((Mathf.Abs(xOff) + Mathf.Abs(yOff)) != 0 && inBounds(col + xOff, row + yOff)) //exclude the middle
                {
                    setGridCellMatchIndex(col + xOff, row + yOff, matchIndex);

                    ParticleGroupPrime particle = particlePool.getParticleGroupUsingName("SquareEnvelopeGroup");
                    if (particle)
                    {
                        particle.setPosition(getPositionAt(col + xOff, row + yOff));
                        particle.play(particleHue, particleBrightness);
                    }
                }
            }
        }

        this._markGridShadowDirty();
    }

    /// <summary>
    /// Collects positions of non-immediate blocks of matchIndex without removing them, and reports
    /// through orders how many matches of that color the order game state still needs.
    /// </summary>
    public Vector2[] clearAllOfMatchIndex(int matchIndex, IGridValue byCharacter, out int orders)
    {
        int clearCount = 0;
        int crateCount = 0;
        List<Vector2> original = new List<Vector2>();
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                //remove all blocks of a certain color
                IGridValue gridVal = grid.getValue(c, r, (int)GridLayers.Grid);

                if (gridVal != null)
                {
                    if (gridVal is Block && ((Block)gridVal).getMatchIndex() == matchIndex && !((Block)gridVal).isImmediate())
                    {
                        original.Add(new Vector2(c,r));
                    }
                }
            }
        }
        foreach (Vector2 pos in original)
        {
            int c = (int)pos.x;
            int r = (int)pos.y;
            clearCount++;

            //extra for crates
            if (getGridCell(c, r) is Block && ((Block)getGridCell(c, r)).isCrate())
            {
                crateCount ++;
            }
        }

        GS_Order o_state = (GS_Order)gameManager.getGameStateManager().getGameStateType(BaseGameState.GameStateTypes.Order);
        orders = o_state.getRemainingMatches(matchIndex);

        _markGridShadowDirty();

        return original.ToArray();
    }

    /// <summary>
    /// Gives every non-empty cell without a character a new color, drawn against crates or against
    /// blocks with 5 percent padding. Each draw sees the colors already changed earlier in the
    /// pass. Seeds are rebuilt as blocks since overrideCell keeps its default.
    /// </summary>
    public void shuffle()
    {
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                IGridValue gridValue = grid.getValue(c, r, (int)GridLayers.Grid);

                //ignore cells with characters
                if (gridValue != null && grid.getValue(c, r, (int)GridLayers.Characters) == null)
                {
                    bool isCrate = gridValue is Block && (gridValue as Block).isCrate();
                    int index = generateIndex((int)(isCrate ? GenerateIndexConsider.Crates : GenerateIndexConsider.Blocks), (float)1.05);

                    setGridCellMatchIndex(c, r, index);
                }
            }
        }

        _markGridShadowDirty();
    }

    /// <summary>
    /// Returns the largest per-color count on the board: blocks count once, wild blocks once for
    /// every color, and each player's top item with the weight it reports; additionalValue, if a
    /// block, is added the same way. E.g. counts 2, 0, 3 plus one wild block give 3, 1, 4 and a
    /// result of 4.
    /// </summary>
    public int highestBlockCount(IGridValue additionalValue)
    {
        if (cachedBlockCounts == null || cachedBlockCounts.Length < 6)
        {
            cachedBlockCounts = new int[6];
        }
        int[] counts = cachedBlockCounts;
        for (int i = 0; i < counts.Length; ++i)
        {
            counts[i] = 0;
        }

        foreach (IGridValue var in grid.iteratreGrid())
        {
            if (var != null)
            {
                // -2 marks values that add nothing; -1 means every color.
                int index = -2;
                int weigthMultiplier = -1;
                if (var is Block)
                {
                    if (((Block)var).isWild())
                    {
                        index = -1;
                    }
                    else
                    {
                        index = ((Block)var).getMatchIndex();
                    }

                    weigthMultiplier = 1;
                }
                else if (var is Player)
                {
                    ((Player)var).getTopDepth(out index, out weigthMultiplier);
                }

                if (index == -1)
                {
                    for (int i = 0; i < counts.Length; ++i)
                    {
                        counts[i] += weigthMultiplier;
                    }
                }
                else if(index >= 0)
                {
                    counts[index] += weigthMultiplier;
                }
            }
        }

        if (additionalValue != null && additionalValue is Block)
        {
            if (((Block)additionalValue).isWild())
            {
                for (int i = 0; i < counts.Length; ++i)
                {
                    counts[i]++;
                }
            }
            else
            {
                int index = ((Block)additionalValue).getMatchIndex();
                counts[index]++;
            }
        }

        int type = 0;
        for (int i = 0; i < counts.Length; ++i)
        {
            if (counts[i] > counts[type])
            {
                type = i;
            }
        }

        return counts[type];
    }

    /// <summary>
    /// Starts or stops the levitation effect through GridOperations. Stopping starts a 5 second
    /// countdown (0 when immediate) that externalUpdate runs down before hiding the spouts.
    /// Starting keeps a timer that is already running, creates the spouts once, and puts those on
    /// board cells 5 units below the cell and the rest out of view.
    /// </summary>
    public void setLevitate(bool val, bool immediate = false)
    {
        doLevitate = val;
        gridOperations.beginEndLevitate(this, ref grid, cols, rows, doLevitate);
        if (!val)
        {
            //the gridOperations script will wave to stopping position, and then end operation.  we start the final stop timer
            preLevitateTimer = -1f;
            postLevitateTimer = 5.0f;
            if (immediate)
            {
                //snap down immediately (used for sellout levitation)
                postLevitateTimer = 0.0f;
            }
        }
        else
        {
            //start off another levitation
            if (preLevitateTimer == -1f)
            {
                preLevitateTimer = 0.0f;
            }

            //generate waterSpouts
            if (waterSpoutTransforms == null)
            {
                waterSpoutTransforms = new Transform[7, 10];
                waterSpoutScripts = new WaterSpout[7, 10];
            }
            for (int c = 0; c < waterSpoutTransforms.GetLength(0); ++c)
            {
                for (int r = 0; r < waterSpoutTransforms.GetLength(1); ++r)
                {
                    if (waterSpoutTransforms[c, r] == null)
                    {
                        GameObject obj = objectMaker.createWaterSpout(c, r);
                        waterSpoutTransforms[c, r] = obj.transform;
                        waterSpoutScripts[c, r] = obj.GetComponent<WaterSpout>();
                    }

                    if (c < cols && r < rows)
                    {
                        placeTransformAt(waterSpoutTransforms[c, r], c, r);
                        waterSpoutTransforms[c, r].localPosition += Vector3.down * 5;
                    }
                    else//move out of view
                    {
                        // Vector3.down * -10000 places the spout 10000 units up.
                        waterSpoutTransforms[c, r].position = Vector3.down * -10000;
                    }
                }
            }

            //turn on individual spouts
            waterSpoutTransforms[0, 0].parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Also true during the countdown after stopping, until postLevitateTimer goes negative.
    /// </summary>
    public bool isLevitating()
    {
        if (doLevitate) { return true; }

        if (preLevitateTimer >= 0 || postLevitateTimer >= 0) { return true; }
        return false;
    }

    /// <summary>
    /// Null until the first setLevitate(true); indices are board cells within 7 by 10.
    /// </summary>
    public Transform getWaterSpoutAt(int i, int j)
    {
        if (waterSpoutTransforms == null)
            return null;

        return waterSpoutTransforms[i, j];
    }

    public WaterSpout getWaterSpoutScriptAt(int i, int j)
    {
        if (waterSpoutScripts == null)
            return null;

        return waterSpoutScripts[i, j];
    }

    public int getCols() { return cols; }
    public int getRows() { return rows; }

    /// <summary>
    /// Each character key is cast to GridCharacter; the Unity bool check skips destroyed ones.
    /// </summary>
    public void notifyRoundComplete(BaseGameState.WinLoseTypes winLoseType)
    {
        foreach (KeyValuePair<IGridValue, CharacterInfo> entry in charactersToInfo)
        {
            IGridValue character = entry.Key;
            GridCharacter gridCharacter = (GridCharacter)character;
            if (gridCharacter)
            {
                gridCharacter.notifyRoundComplete(winLoseType);
            }
        }
    }

    public void onExtraMoves()
    {
        foreach (KeyValuePair<IGridValue, CharacterInfo> entry in charactersToInfo)
        {
            IGridValue character = entry.Key;
            GridCharacter gridCharacter = (GridCharacter)character;
            if (gridCharacter)
            {
                gridCharacter.onExtraMoves();
            }
        }
    }

    /// <summary>
    /// Reads the Grid-layer value at the character's cell; an empty cell gives Null.
    /// </summary>
    public LevelParser.GridTypes getGridTypeOf(IGridValue character)
    {
        Vector2 pos = getCellOf(character);
        IGridValue gridValue = grid.getValue((int)pos.x, (int)pos.y, (int)GridLayers.Grid);
        if (gridValue != null)
        {
            return gridValue.getGridType();
        }
        return LevelParser.GridTypes.Null;
    }

    /// <summary>
    /// Passes the character's cell to GridOperations to shimmer values of color index, crates when
    /// crate is set.
    /// </summary>
    public void shimmer(int index, bool crate, IGridValue character)
    {
        CharacterInfo info = charactersToInfo[character];
        gridOperations.gridShimmer(index, crate, info.getCol(), info.getRow(), ref grid, cols, rows);
    }

    /// <summary>
    /// Returns a point half a block height above the first plain block found, or this object's
    /// position when the board has none.
    /// </summary>
    public Vector3 getBirdGoalPosition()
    {
        foreach (IGridValue gridValue in grid.iteratreGrid())
        {
            if (gridValue != null && gridValue.getGridType() == LevelParser.GridTypes.Block)
            {
                Block block = (Block)gridValue;
                // Scaling the size by (0, 0.5, 0) keeps only half its height.
                return (block.transform.position + Vector3.Scale(block.getSize(), Vector3.up * 0.5f));
            }
        }
        return transform.position;
    }

    /// <summary>
    /// Teleports a character: clears and sets the Characters layer for whichever cells are on the
    /// board, stores the cell and places the transform. Unlike moveCharacter it checks no
    /// connections or occupants and sends no enter, exit or trample events.
    /// </summary>
    public void setCharacterCell(GridCharacter character, int newCol, int newRow)
    {
        CharacterInfo info = charactersToInfo[character];
        if (inBounds(info.getCol(), info.getRow()))
        {
            grid.setValue(info.getCol(), info.getRow(), (int)Grid.GridLayers.Characters, null);
        }
        if (inBounds(newCol, newRow))
        {
            grid.setValue(newCol, newRow, (int)Grid.GridLayers.Characters, character);
        }
        info.setColRow(newCol, newRow);

        charactersToInfo[character] = info;

        placeTransformAt(character.transform, newCol, newRow);
    }

    /// <summary>
    /// Counts crate blocks on the board, skipping cells listed in cellsToIgnore; the Contains test
    /// is a linear search per cell.
    /// </summary>
    public int getNumCrates(List<Vector2> cellsToIgnore)
    {
        int count = 0;
        for (int i = 0; i < grid.getWidth(); ++i)
        {
            for (int j = 0; j < grid.getHeight(); ++j)
            {
                if (cellsToIgnore.Contains(new Vector2(i, j)))
                {
                    continue;
                }
                IGridValue gridValue = grid.getValue(i, j, (int)GridLayers.Grid);
                if (gridValue != null)
                {
                    if (gridValue is Block)
                    {
                        if (((Block)gridValue).isCrate())
                        {
                            count++;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the field itself, so a caller's changes alter the flags setGridCell reads.
    /// </summary>
    public bool[] getEnabledGrownPowerups()
    {
        return grownPowerupEnabled;
    }

    /// <summary>
    /// Removes every grid and misc value from the scene; meshes, character records and fence maps
    /// are left for init to reset.
    /// </summary>
    public void onExit()
    {
        //delete previous grid members if present
        if (grid != null)
        {
            for (int i = 0; i < grid.getWidth(); ++i)
            {
                for (int j = 0; j < grid.getHeight(); ++j)
                {
                    for (int k = 0; k < grid.getDepth(); ++k)
                    {
                        IGridValue gridValue = grid.getValue(i, j, k);
                        if (gridValue != null)
                        {
                            gridValue.removeFromScene();
                            grid.setValue(i, j, k, null);
                        }
                    }
                }
            }

            //misc grid values
            foreach (IGridValue miscValue in miscGridValues)
            {
                miscValue.removeFromScene();
            }
            miscGridValues.Clear();
        }

    }

    /// <summary>
    /// Counts seeds not covered by a character.
    /// </summary>
    public int getNumSeeds()
    {
        int ret = 0;
        for (int i = 0; i < grid.getWidth(); ++i)
        {
            for (int j = 0; j < grid.getHeight(); ++j)
            {
                IGridValue gridValue = grid.getValue(i, j, (int)GridLayers.Grid);
                if (gridValue != null && gridValue is Seed)
                {
                    IGridValue character = grid.getValue(i, j, (int)GridLayers.Characters);
                    if (character == null)
                        ret++;
                }
            }
        }

        return ret;
    }

    private void _markGridShadowDirty()
    {
        this.gridShadowIsDirty = true;
    }

    /// <summary>
    /// Rewrites the green channel of the shadow mesh's vertex colors: 255 where the vertex's cell
    /// holds a block, 0 otherwise. The cell is decoded from red and looked up again only when red
    /// changes from the previous vertex, since each square's vertices were added together. E.g. red
    /// 17 gives row 2, column 3.
    /// </summary>
    private void _updateGridShadow()
    {
        IGridValue knownGridValue = null;
        byte lastCell = byte.MaxValue;
        for (int i = 0; i < staticGridShadowMeshColors.Length; i++)
        {
            Color32 col = staticGridShadowMeshColors[i];
            if (col.r != lastCell)
            {
                lastCell = col.r;
                int r = col.r / 7;
                int c = col.r - r * 7;
                knownGridValue = getGridCell(c, r);
            }
            if (knownGridValue is Block)
            {
                col.g = (byte)255;
            }
            else
            {
                col.g = (byte)0;
            }
            staticGridShadowMeshColors[i] = col;
        }
        staticGridShadowMesh.colors32 = staticGridShadowMeshColors;
    }

    /// <summary>
    /// The board cell under a screen position, seen through the game camera in use (camera 1
    /// while a powerup has moved there, else camera 0). The ray is met with the level plane of
    /// each cell; a cell counts when the point lies within its half-width (cells are 2 apart).
    /// </summary>
    public bool reportTouch(Vector2 screenPos, out Vector2 cell)
    {
        cell = Vector2.zero;
        Camera cam = gameManager.getGameCamera(0);
        Camera second = gameManager.getGameCamera(1);
        if (!cam.enabled && second.enabled)
        {
            cam = second;
        }
        Ray ray = cam.ScreenPointToRay(screenPos);
        // Starts at 1, half the 2-unit cell spacing, so a hit farther than half a cell from every
        // centre finds nothing; because the test is <=, a hit exactly on a shared edge goes to the
        // cell visited later.
        float bestDistance = 1.0f;
        bool found = false;
        for (int c = 0; c < cols; ++c)
        {
            for (int r = 0; r < rows; ++r)
            {
                Vector3 pos = getPositionAt(c, r);
                // Each cell gets a horizontal plane at its own ground height, so the test follows
                // the terrain cell by cell.
                Plane plane = new Plane(Vector3.up, pos);
                float enter;
                if (plane.Raycast(ray, out enter))
                {
                    Vector3 hit = ray.GetPoint(enter);
                    float distance = Mathf.Max(Mathf.Abs(hit.x - pos.x), Mathf.Abs(hit.z - pos.z));
                    if (distance <= bestDistance)
                    {
                        bestDistance = distance;
                        cell = new Vector2(c, r);
                        found = true;
                    }
                }
            }
        }
        return found;
    }
}
