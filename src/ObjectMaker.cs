/*
 * Builds the scene objects for a grid level: grid squares, blocks, seeds, fences, obstacles,
 * rocks, grown powerups, water spouts and grass tufts. Awake caches the BlockData of each block
 * prefab, and init must run before any create method, because it fetches the PoolManager, the
 * reference scripts used for pool names, the parent transforms and the shader batches. Grid
 * squares, blocks, seeds, fences and grass tufts are first requested from the pool and
 * instantiated only on a miss. Obstacles, rocks, powerups and water spouts are always
 * instantiated. Each created object is parented under its handle and renamed, mostly with its
 * coordinates.
 */
using System;
using UnityEngine;

public class ObjectMaker : MonoBehaviour {
	/// <summary>
	/// Static and shared by every ObjectMaker; only the first Awake creates it.
	/// </summary>
	private static Notify notify = null;
	
	private PoolManager poolManager;
	public GameObject[] obstaclePrefabs = new GameObject[6];                      // Prefab references for obstacles
	public GameObject[] grownPowerupPrefabs = new GameObject[3];
	
	// Parent game objects
	public Transform gridSqaureHandle;
	public Transform blockHandle;
	public Transform seedHandle;
	public Transform gridGrassHandle;
	public Transform innerFenceHandle;
	public Transform outerFenceHandle;
	public Transform obstacleHandle;
	public Transform grownPowerupHandle;
	public Transform waterSpoutHandle;
	
	// Prefabs
	public GameObject blockGridPrefab;
	public GameObject blockGridPrefabAlt;
	public GameObject grassTuftPrefab;
	public GameObject emptyGridPrefab;
	public GameObject emptyGridPrefabAlt;
	private GridSquare refGridSquareScript;
	private GrassTuft refGrassTuftScript;
    
    public GameObject baseBlockPrefab;
    public GameObject[] blockPrefabs;
    private BlockData[] blockDatas;
    public GameObject blockWildPrefab;
    private BlockData blockDataWild;

	private Block refBlockScript;
	
	private ShaderBatch blockBatch;
	private ShaderBatch crateBatch;
	
	private ShaderBatch seedBatch;
	public GameObject seedPrefab;
	private Seed refSeedScript;
	
	public GameObject baseRockPrefab;
	public GameObject waterSpoutPrefab;
	
	public GameObject[] fencePrefabs;
	private Fence refFenceScript;
	
	public void Awake(){
		if (notify == null){
			notify = new Notify( GetType().Name );
		}
        
        // Parallel to blockPrefabs, so a block index means the same slot in both arrays.
        // createBlock, createRock and getBlockData index into it. A prefab without a BlockData
        // component leaves a null entry.
        blockDatas = new BlockData[blockPrefabs.Length];
        for(int i = 0; i < blockPrefabs.Length; i++)
        {
            blockDatas[i] = blockPrefabs[i].GetComponent<BlockData>();
        }
        blockDataWild = blockWildPrefab.GetComponent<BlockData>();
	}
	
	// Use this for initialization
	public void init() {
		// FindObjectOfType returns null when no PoolManager is in the scene, and the next call
		// would then throw.
		poolManager = FindObjectOfType( typeof( PoolManager )) as PoolManager;
		poolManager.init();
		
		// These components are read from prefabs only to compute pool names. fencePrefabs needs at
		// least one entry.
		refGridSquareScript = blockGridPrefab.GetComponent< GridSquare >();
		refFenceScript      = fencePrefabs[0].GetComponent< Fence >();
		refBlockScript      = baseBlockPrefab.GetComponent< Block >();
		refSeedScript       = seedPrefab.GetComponent< Seed >();
		refGrassTuftScript = grassTuftPrefab.GetComponent< GrassTuft >();
		
		// Falls back to the clone name when the Grid was instantiated from a prefab. If neither
		// object is found, the handles keep their inspector values and the batches stay null.
		GameObject gridObj = GameObject.Find( "Grid" );
		
		if( gridObj == null ) {
			gridObj = GameObject.Find( "Grid(Clone)" );
		}
		
		if( gridObj != null ) {
			Transform gridObjectTransform = gridObj.transform;
			gridSqaureHandle              = gridObjectTransform.FindChild( "Squares" );
			blockHandle                   = gridObjectTransform.FindChild( "Blocks" );
			seedHandle                    = gridObjectTransform.FindChild( "Seeds" );
			gridGrassHandle               = gridObjectTransform.FindChild( "GrassTufts" );
			innerFenceHandle              = gridObjectTransform.FindChild( "Fences_Inner" );
			outerFenceHandle              = gridObjectTransform.FindChild( "Fences_Outer" );
			obstacleHandle                = gridObjectTransform.FindChild( "Obstacles" );
			grownPowerupHandle            = gridObjectTransform.FindChild( "GrownPowerups" );
			waterSpoutHandle			  = gridObjectTransform.FindChild( "WaterSpoutHandle" );

			blockBatch = _setupBatching("Block_Batcher", gridObjectTransform);
			crateBatch = _setupBatching("Crate_Batcher", gridObjectTransform);
			seedBatch  = _setupBatching("Seed_Batcher" , gridObjectTransform);
		}
	}
	
	public void resetBatches() {
		// The bool cast uses Unity's object existence check, so a missing or destroyed batcher is
		// skipped.
		if ( ( bool )blockBatch ) {
			blockBatch.Clear();
		}
		
		if ( ( bool ) crateBatch ) {
			crateBatch.Clear();
		}
		
		if ( ( bool )seedBatch ) {
			seedBatch.Clear();
		}
	}
	
	/******************
	 * Batching
	 *****************/
	private ShaderBatch _setupBatching( string gameObjectName, Transform mainHandle ) {
		ShaderBatch batchReference = null;
		Transform batchTransform   = mainHandle.FindChild( gameObjectName );
		
		// When grid batching is disallowed, the batcher child is destroyed and null is returned,
		// so Block and Seed init receive null batches.
		if( batchTransform != null ) {
			if( SystemManager.AllowBatching( ShaderBatch.BatchedObjectTypes.Grid ) ) {
				batchReference = batchTransform.GetComponent<ShaderBatch>();
			} else {
				Destroy( batchTransform.gameObject );
			}
		}
		
		return batchReference;
	}
	
	public GameObject createGridSquare( LevelParser.GridTypes type, bool alt, int i, int j ) {
		GameObject thisPrefab = null;
		
		// Block, Crate, the escalator range, the FakeoutE to UnknownW range and the wall-to-pit
		// range get the block-style square, and Empty gets the empty square. Any other type, such
		// as Null, creates nothing and returns null. The range checks depend on the enum's value
		// order.
		if( type == LevelParser.GridTypes.Block			||
		   type == LevelParser.GridTypes.Crate				||
		  ( type >= LevelParser.GridTypes.EscalatorTypeCCW && type <= LevelParser.GridTypes.EscalatorTypeCW ) ||
		  ( type >= LevelParser.GridTypes.FakeoutE && type <= LevelParser.GridTypes.UnknownW ) ||
		 ( type >= LevelParser.GridTypes.WallNorth && type <= LevelParser.GridTypes.Pit ) ) 
		{
			thisPrefab = alt ? blockGridPrefabAlt : blockGridPrefab;
		}
		else if( type == LevelParser.GridTypes.Empty ) 
		{
			thisPrefab = alt ? emptyGridPrefabAlt : emptyGridPrefab;
		
		}
		
		GameObject retVal = null;
		if( thisPrefab != null ) {
			// The pool key comes from the prefab name, so alt and regular squares are pooled
			// separately. Only new instances are initialised here; pooled ones are reused as they
			// are.
			retVal = poolManager.getObjectUsingName( refGridSquareScript.getPoolName( thisPrefab.name ) );
			
			if( retVal == null ) {
				retVal = ( GameObject )Instantiate( thisPrefab );
				
				GridSquare newScript = retVal.GetComponent< GridSquare >();
				newScript.init( thisPrefab.name, poolManager );
			}
			
			retVal.transform.parent = gridSqaureHandle;
			retVal.name = "GridSquare(" + i + "," + j + ")";
		}
		
		return retVal;
	}
	
	public GameObject createBlock( int index, int i, int j, bool crateBool, Grid grid, 
		bool forceNew = false ) 
	{
		GameObject retVal = null;
		
		// forceNew skips the pool and always instantiates. The pool is keyed by the block index.
		if( !forceNew )	{
			retVal = poolManager.getObjectUsingName( refBlockScript.getPoolName( index ) );
		}
		
		if( retVal == null ) {
			retVal = ( GameObject )Instantiate( baseBlockPrefab );
		}
		
		retVal.transform.parent = blockHandle;
		retVal.name = "Block(" + i + "," + j + ")";
		
		Block thisScript = retVal.GetComponent< Block >();
		
		//custom load the block shader gradient by passing in a new block data
		thisScript.init( index, i, j, crateBool, blockDatas[index], grid, poolManager, blockBatch, crateBatch );
		
		return retVal;
	}

	public GameObject createSeed( int index, int c, int r, GrownPowerupTypes.Type grownPowerupType, Grid grid, 
		bool forceNew = false ) 
		{
		
		
		GameObject retVal = null;
		
		if( !forceNew )
		{
			// Same pool-or-instantiate pattern as blocks, keyed by index. Every seed gets the same
			// name rather than a coordinate name.
			retVal = poolManager.getObjectUsingName( refSeedScript.getPoolName( index ) );
		}
		
		if( retVal == null )
		{
			retVal = ( GameObject )Instantiate( seedPrefab );
		}
		
		retVal.transform.parent = seedHandle;
		retVal.name = "Seed";
		
		Seed thisScript = retVal.GetComponent< Seed >();
		thisScript.init( index, c, r, grid, this, poolManager, seedBatch, grownPowerupType );
		
		return retVal;
	}
	
	public GameObject createFence( int c1, int r1, int c2, int r2, Fence.FenceTypes fenceType ) {
		// The enum value indexes fencePrefabs, so the enum order must match the array order.
		GameObject fencePrefab = fencePrefabs[(int)fenceType];
		
		string fenceTypeName = fenceType + "";
		// Names the fence by the midpoint of its two cells: cells (2,3) and (3,3) give "(2.5,3)".
		string name = "(" + (c1 + c2)/2f + "," + (r1 + r2)/2f + ")";
        
        // The pool is keyed by the fence type's enum name, and init runs only on new instances.
        GameObject newFence = poolManager.getObjectUsingName( refFenceScript.getPoolName( fenceTypeName ) );
        if( newFence == null )
        {
            newFence = ( GameObject )Instantiate( fencePrefab );
            Fence thisFenceScript = newFence.GetComponent<Fence>();
            thisFenceScript.init( fenceTypeName, poolManager );
        }
		newFence.name = fenceTypeName + name;
		
		// Only Perimeter fences go under the outer handle; every other type goes under the inner
		// one.
		if( fenceType == Fence.FenceTypes.Perimeter )
        {
			newFence.transform.parent = outerFenceHandle;
		}
		else
        {
			newFence.transform.parent = innerFenceHandle;
		}
		
		return newFence;
	}

	public GameObject createObstacle( LevelParser.GridTypes type, int c, int r, Grid grid ) {
		GameObject obstacle = null;

		if( obstacle == null ) {
			// The prefab slot is the grid type value minus 25, so a type of value 25 maps to slot
			// 0. The result must fall within obstaclePrefabs, which has six slots by default.
			int index = ( int )type - 25;
			obstacle = ( GameObject )Instantiate( obstaclePrefabs[index] );
		}

		// Set transform 
		obstacle.transform.parent = obstacleHandle;
		obstacle.name             = "Obstacle(" + c + "," + r + ")";

		Obstacle thisScript       = obstacle.GetComponent< Obstacle >();
		thisScript.init();

		return obstacle;
	}
	
	public GameObject createRock( int index, int i, int j ) {
		GameObject rock = null;
		
		if( rock == null ) {
			rock = ( GameObject )Instantiate( baseRockPrefab );
		}
		
		// Set transform 
		rock.transform.parent = obstacleHandle;
		rock.name = "Rock(" + i + "," + j + ")";
		
		Rock thisScript = rock.GetComponent< Rock >();
		// Rocks share the blocks' BlockData table and are indexed by the same block index.
		thisScript.init( index, blockDatas[index], poolManager ); 
		
		return rock;
	}
	
	public GameObject createGrownPowerup( LevelParser.GridTypes type, int index, int i, int j, Grid grid ) {
		GameObject powerup = null;
		// The prefab slot is the grid type value minus 40, and it must fall within
		// grownPowerupPrefabs, which has three slots by default.
		int powerupPrefabIndex = ( ( int )type ) - 40;
		
		if( powerup == null ) {
			powerup = ( GameObject )Instantiate( grownPowerupPrefabs[ powerupPrefabIndex ] );
		}
		
		// Set transform 
		powerup.transform.parent = grownPowerupHandle;
		powerup.name = "GrownPowerup(" + i + "," + j + ")";
		
		GrownPowerup thisScript = powerup.GetComponent< GrownPowerup >();
		// Uses getBlockData, so index -1 selects the wild block data. Both shader batches are
		// passed as null.
		thisScript.init( index, i, j, false, getBlockData( index ), grid, poolManager, null, null );//null first shader, or else all hell breaks loose
		
		return powerup;
	}
	
	public GameObject createWaterSpout( int i, int j ) {
		GameObject waterSpout = null;
		
		if( waterSpout == null ) {
			// Water spouts are neither pooled nor given an init call.
			waterSpout = ( GameObject )Instantiate( waterSpoutPrefab );
		}
		
		waterSpout.transform.parent = waterSpoutHandle;
		waterSpout.name = "WaterSpout(" + i + "," + j + ")";
		
		return waterSpout;
	}
	
	public GameObject createGrassTuft( int i, int j )
	{
		GameObject thisPrefab = grassTuftPrefab;
		
		GameObject retVal = null;
		if( thisPrefab != null ) {
			// Pooled like grid squares, and init runs only on a new instance.
			retVal = poolManager.getObjectUsingName( refGrassTuftScript.getPoolName(thisPrefab.name) );
            
			if( retVal == null ) {
				retVal = ( GameObject )Instantiate( thisPrefab );
				
				GrassTuft newScript = retVal.GetComponent< GrassTuft >();
				newScript.init( thisPrefab.name, poolManager, null );
			}
			
			retVal.transform.parent = gridGrassHandle;
			retVal.name = "GrassTuft(" + i + "," + j + ")";
		}
        
		return retVal;
		
	}
	
	public BlockData getBlockData( int index ) {
        // -1 selects the wild block's data, and every other value indexes blockDatas directly.
        if ( index == -1 )
            return blockDataWild;
        
		return blockDatas[index];
	}
}
