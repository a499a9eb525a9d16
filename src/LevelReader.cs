using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class LevelReader {
	private static Notify notify = new Notify( typeof( LevelReader ).Name );
	
	
	//*******************************************************************************
	// Directions
	//*******************************************************************************
	public enum PerimeterCorner {
		UpLeft    = 1 << 0,
		UpRight   = 1 << 1,
		DownLeft  = 1 << 2,
		DownRight = 1 << 3
	}
	
	// The level editor's cell kinds, each the GridTypes value written for it.
	public enum BOARD_POS_TYPE {
		VOID   = (int)LevelParser.GridTypes.Null,
		GROUND = (int)LevelParser.GridTypes.Empty,
		BLOCK  = (int)LevelParser.GridTypes.Block,
		CRATE  = (int)LevelParser.GridTypes.Crate,
		ROCK   = (int)LevelParser.GridTypes.Rock,
		SEED_1 = (int)LevelParser.GridTypes.SeedStart,
		SEED_2 = (int)LevelParser.GridTypes.SeedStart + 1,
		SEED_3 = (int)LevelParser.GridTypes.SeedStart + 2,
		RAMP   = (int)LevelParser.GridTypes.ObstacleStart + (int)ObstacleTypes.Type.Ramp,
		SPRING = (int)LevelParser.GridTypes.ObstacleStart + (int)ObstacleTypes.Type.Spring,
		HOLE   = (int)LevelParser.GridTypes.ObstacleStart + (int)ObstacleTypes.Type.Hole,
		SWITCH = (int)LevelParser.GridTypes.ObstacleStart + (int)ObstacleTypes.Type.Switch,
		MUD    = (int)LevelParser.GridTypes.ObstacleStart + (int)ObstacleTypes.Type.Mud
	}
	
	LevelParser parser               = new LevelParser();
	LevelInfoForGame levelInfo;
	
	
	/**********************************************/
	// LevelReader singleton instance
	/**********************************************/
	public static LevelReader instance;
	
	/// <summary>
	/// Created on first access. The public field can also be assigned directly.
	/// </summary>
	public static LevelReader Instance {
		get {
			// if the instance doesn't already exist,
			// make an instance
			if ( instance == null )
				instance = new LevelReader();
			
			return instance;
		}
	}
	
	/// <summary>
	/// Online level data wins when it is present. Otherwise the XML is read from disk in the editor
	/// or from persistent storage, and from a Resources text asset in a player build.
	/// </summary>
	public void loadLevelFromFile( string filename, bool isInPersistentStorage = false ) {
		//PROTOTYPE TEST get level data from the GCS
		levelInfo = GCSDataHelper.getLevelInfo( filename );
		
		string gcsContent = levelInfo.levelData;
		
		if ( gcsContent == null ) {
			notify.Error( "gcsContent is null " );
		} else if ( gcsContent == string.Empty ) {
			notify.Error( "gcsContent is empty " );
		} else {
			_loadLevelString( gcsContent, filename );
			return;
		}

		//this is a gimick to stop various functions from failing
		levelInfo = new LevelInfoForGame( string.Empty, -1, -1, -1, -1 );			

		string path = string.Empty;
		
		if ( filename.Contains( "/" ) ) {
			path = filename.Substring( 0, filename.LastIndexOf( '/' ) + 1 );
		}
		
		string filePath = formatFilepath( filename, isInPersistentStorage );
		
		XmlDocument LevelXML = new XmlDocument();
		
		if ( Application.isEditor || isInPersistentStorage ) {
			if ( File.Exists( filePath ) ) {
				LevelXML.Load( filePath );
			} else {
				// When the requested file is absent on disk, a small test level is loaded instead,
				// so a level is always parsed.
				LevelXML.Load( formatFilepath( "z_test_levels/test_small", isInPersistentStorage ) );
			}
		} else {
			//Loads level from a text asset
			TextAsset asset = ( TextAsset ) Resources.Load( filename, typeof( TextAsset ) ); // Smallest level - tutorial level - trying to always load a level
			LevelXML.LoadXml( asset.text );
		}
		
		//Parses level XML
		parser.loadLevelXML( LevelXML, filename );
	}
	
	//this is the developer functionality for accessing the catalog
	// entries, which bypasses GCS and accesses the xml levels directly.
	public void loadLevelFileDirect( string fullPath ) {
		// Clears any online values from an earlier load, so the getters read only this XML.
		levelInfo = new LevelInfoForGame(string.Empty, -1, -1, -1, -1);
        
 		XmlDocument LevelXML = new XmlDocument();
		LevelXML.Load( fullPath );

		//Parses level XML
		parser.loadLevelXML( LevelXML, Path.GetFileNameWithoutExtension( fullPath ) );
    }
	
	
	public void loadLevelString( string content, string levelName ) {
		//reset this
		levelInfo = new LevelInfoForGame(string.Empty, -1, -1, -1, -1);
		
		//The gcsContent will contain garbage at the beginning of the string if saved by tool
		//We need to trim that off to correctly load the level posted to the GCS.
		_loadLevelString( content, levelName );
	}
	
	
	private void _loadLevelString( string content, string levelName ) {
		// Drops every character before the first '<' so LoadXml starts at the markup. Content
		// saved by the level tool carries leading text.
		while ( content[0] != '<' ) {
			content = content.Substring( 1 );
		}
		
		XmlDocument LevelXML = new XmlDocument();
		LevelXML.LoadXml( content );
		
		//Parses level XML
		parser.loadLevelXML( LevelXML, levelName );
	}
	
	
	/// <summary>
	/// Builds the .txt path under Assets/Resources, keeping any subfolder. Persistent storage
	/// ignores the subfolder: "a/b/lvl.xml" becomes Resources/a/b/lvl.txt or
	/// persistentDataPath/lvl.txt.
	/// </summary>
	private string formatFilepath( string filename, bool isInPersistentStorage ) {
		string path = string.Empty;

		if ( filename.Contains( "/" ) ) {
			path = filename.Substring( 0, filename.LastIndexOf( '/' ) + 1 );
		}
		
		filename = Path.GetFileNameWithoutExtension( filename );
		
		string filePath = Path.Combine( Application.dataPath, "Resources/" + path + filename + ".txt" );
		
		if ( isInPersistentStorage ) {
			filePath = Path.Combine( Application.persistentDataPath, filename + ".txt" );
		}
		
		return filePath;
	}
	
	//Sets requirements and win conditions states
	public void setRequirements( ref BaseGameState[] gameStates, GameManager gameManager, Grid grid, Player player ) {
		for ( int i = 0; i < gameStates.Length; i++ ) {
			switch  ( gameStates[i].getGameStateType() ) {
			case BaseGameState.GameStateTypes.Turns:
				// Enabled follows the parser's turn count, while the value passed in may come from
				// the online data.
				gameStates[i].enabled = parser.getNumTurns() > 0;
				( ( GS_Turns )gameStates[i] ).setStateInfo( getNumTurns() );
				break;
				
			case BaseGameState.GameStateTypes.Score:
				( ( GS_Score )gameStates[i] ).setStateInfo( getMinScore() );
				break;
				
			case BaseGameState.GameStateTypes.Crates:
				//looks like we do crated badly, actually check how many there are since we kinda allow it
				if (grid != null)
				{
					// The parsed crate count is replaced by the live count on the grid before the
					// state is enabled. With no grid, the parsed count stands.
					int curNumCrates = grid.getNumCrates( gameManager.getGrownPositionsList() );
					parser.setGridNumCratesOverride( curNumCrates );
				}
				
				gameStates[i].enabled = parser.getNumCrates() > 0;
				( ( GS_Crates )gameStates[i] ).setStateInfo( parser.getNumCrates() );
				break;
				
			case BaseGameState.GameStateTypes.Order:
				gameStates[i].enabled = !( parser.getMatchOrderList() == null );
				( ( GS_Order )gameStates[i] ).setStateInfo( parser.getMatchOrderList() );
				break;
				
			case BaseGameState.GameStateTypes.Recipe:
				gameStates[i].enabled = !( parser.getRecipeList() == null );
				( ( GS_Recipe )gameStates[i] ).setStateInfo( parser.getRecipeList(), player );
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Precedence is boss battle, then score, crate, order. Recipe is returned when none of those
	/// apply.
	/// </summary>
	public LevelType getCurrentLevelType( bool ignoreBossBattle = false ) {
		if ( parser.getIsBossFight() && !ignoreBossBattle ) {
			return LevelType.BOSSBATTLE;
		}
		
		bool levelHasScore = parser.getMinScore() > 0;
		bool levelHasCrate = parser.getNumCrates() > 0;
		bool levelHasOrder = !( parser.getMatchOrderList() == null );
		
		if ( levelHasScore ) {
			return LevelType.SCORE;
		}
		
		if ( levelHasCrate ) {
			return LevelType.CRATE;
		}
		
		if ( levelHasOrder ) {
			return LevelType.ORDER;
		}
		
		return LevelType.RECIPE;
	}
	
	/// <summary>
	/// Index of the first mod whose type matches the level's, or -1 when none does.
	/// </summary>
	public int getActiveMod( GridMod[] gridMods ) {
		for ( int i = 0; i < gridMods.Length; i++ ) {
			if ( gridMods[i].getModType() == parser.getGridModType() ) {
				return i;
			}
		}

		return -1;
	}
	
	// Returns true if after executing code it will be a valid square
	public bool validSquare( LevelParser.GridTypes type ) {
		bool success = false;
		
		if ( type != LevelParser.GridTypes.Null ) {
			success = true;
		}
		
		return success;
	}
	
	//Returns true if block can move in specified direction
	public bool validDirection( int c, int r, int dc, int dr, Grid grid, bool includeFence = true ) {
		Vector2 curPos   = new Vector2( c, r );
		Vector2 nextPos  = curPos + new Vector2( dc, dr );
		
		if ( !validSquare( getGridTypeAt( c + dc, r + dr ) ) ) {
			return false;
		}
		
		List<KeyValuePair<LevelParser.vec2, LevelParser.vec2 > > fencePartners = parser.getFenceValues();
		if ( includeFence ) {
			for ( int i = 0; i < fencePartners.Count; i++ ) {
				Vector2 fencePosCur  = new Vector2( fencePartners[i].Key.x, fencePartners[i].Key.y );
				Vector2 fencePosNext = new Vector2( fencePartners[i].Value.x, fencePartners[i].Value.y );
				
				// A fence blocks movement across it from either side, so both orderings of the
				// pair are checked.
				if ( ( curPos == fencePosCur && nextPos == fencePosNext ) || ( nextPos == fencePosCur && curPos == fencePosNext )  ) {
					return false;
				}
			}
		}
		
		bool goAhead = true;
		// Affect the boolean first
		if ( getGridTypeAt( c, r ) >= LevelParser.GridTypes.WallNorth && getGridTypeAt( c, r ) <= LevelParser.GridTypes.Pit ) {
			IGridValue gridVal = grid.getGridCell( c, r );
			if ( gridVal != null ) {
				goAhead = ( ( Obstacle )gridVal ).validDirectionOut( dc, dr );
			}
		}
		
		if ( getGridTypeAt( c + dc, r + dr ) >= LevelParser.GridTypes.WallNorth && getGridTypeAt( c + dc, r + dr ) <= LevelParser.GridTypes.Pit ) {
			IGridValue gridVal = grid.getGridCell( c + dc, r + dr );
			if ( gridVal != null ) {
				goAhead = goAhead && ( ( Obstacle )gridVal ).validDirectionIn( dc, dr, grid.getGridCell( c, r ) );
			}
		}
		
		// Then evaluate it
		if( !goAhead )
		{
			return goAhead;
		}	
		
		return true;
	}
	
	// Returns true if block attempting to move in specified direction is on border of a non empty square
	public bool isPerimeter( int c, int r, int dc, int dr, Grid grid ) {
		// True when the neighbour in that direction is off the grid or an Empty square.
		if ( !grid.inBounds( c + dc, r + dr, false ) || !validSquare( getGridTypeAt( c + dc, r + dr ) ) ) {
			return true;
		}
		
		return false;
	}
	
	// Returns 0 if no corners, otherwise returns combination of corners
	public int getPerimeterCorners( int c, int r, Grid grid ) {
		int corners = 0x00;
		
		if ( !grid.inBounds( c, r ) ) {
			return corners;
		}
		
		// Up left
		if ( !grid.inBounds( c - 1, r ) || !validSquare( getGridTypeAt( c - 1, r ) ) ) {
			if ( !grid.inBounds( c - 1, r - 1 ) || !validSquare( getGridTypeAt( c - 1, r - 1 ) ) ) {
				if ( !grid.inBounds( c, r - 1 ) || !validSquare( getGridTypeAt( c, r - 1 ) ) ) {
					corners |= ( int )PerimeterCorner.UpLeft;
				}
			}
		}
		
		// Up right
		if ( !grid.inBounds( c + 1, r ) || !validSquare( getGridTypeAt( c + 1, r ) ) ) {
			if ( !grid.inBounds( c + 1, r - 1 ) || !validSquare( getGridTypeAt( c + 1, r - 1 ) ) ) {
				if ( !grid.inBounds( c, r - 1 ) || !validSquare( getGridTypeAt( c, r - 1 ) ) ) {
					corners |= ( int )PerimeterCorner.UpRight;
				}
			}
		}
		
		// Down left
		if ( !grid.inBounds( c - 1, r ) || !validSquare( getGridTypeAt( c - 1, r ) ) ) {
			if ( !grid.inBounds( c - 1, r + 1 ) || !validSquare( getGridTypeAt( c - 1, r + 1 ) ) ) {
				if ( !grid.inBounds( c, r + 1 ) || !validSquare( getGridTypeAt( c, r + 1 ) ) ) {
					corners |= ( int )PerimeterCorner.DownLeft;
				}
			}
		}
		
		// Down right
		if ( !grid.inBounds( c + 1, r ) || !validSquare( getGridTypeAt( c + 1, r ) )  ) {
			if ( !grid.inBounds( c + 1, r + 1 ) || !validSquare( getGridTypeAt( c + 1, r + 1 ) ) ) {
				if ( !grid.inBounds( c, r + 1 ) || !validSquare( getGridTypeAt( c, r + 1 ) ) ) {
					corners |= ( int )PerimeterCorner.DownRight;
				}
			}
		}
		
		return corners;
	}
	
	// Getter for column
	public int getCols() {
		return parser.getCols();
	}
	// Getter for row
	public int getRows() {
		return parser.getRows();
	}
	// Getter for player start column
	public int getPlayerCol() {
		return parser.getPlayerCol();
	}
	// Getter for player start row
	public int getPlayerRow() {
		return parser.getPlayerRow();
	}
	
	//gets the recipe string in the parsed format
	public string getRecipeString() {
		return parser.getRecipeString();
	}
	
	//gets the matchorderstring in the parsed format
	public string getMatchOrderString() {
		return parser.getMatchOrderString();
	}
	
	public List<KeyValuePair<int, int>> decodeMatchOrderString( string str ) {
		return parser.decodeMatchOrderString( str );
	}
	
	public List<List<int> > decodeRecipeString( string str ) {
		return parser.decodeRecipeString( str );
	}
	
	// Getters for color weights
	public float[] getColorWeights() {
		return parser.getColorWeights();
	}
	
	public float[] getBaseColorWeights() {
		return parser.getBaseColorWeights();
	}
	
	// Getter for powerup weights
	public float getGrownPowerupWeight( int index ) {
		return parser.getGrownPowerupWeight( index );
	}
	
	// Getter for number of turns
	public int getNumTurns( bool allowGCS = true ) {
		// An online turn count of 1 or more overrides the parsed one.
		if ( allowGCS && levelInfo.amountOfTurns >= 1) {
			return levelInfo.amountOfTurns;
		}
		
		return parser.getNumTurns();
	}
	
	// Getter for min score
	public int getMinScore() {
		return parser.getMinScore();
	}
	// Getter for par score
	public int getParScore( bool allowGCS = true ) {
		if ( allowGCS && levelInfo.parScore >= 1 ) {
			return levelInfo.parScore;
		}
		
		return parser.getParScore();
	}
	// Getter for par score
	public int getParScore2( bool allowGCS = true ) {
		if ( allowGCS && levelInfo.parScore2 >= 1 ) {
			return levelInfo.parScore2;
		}
		
		int par2 = parser.getParScore2();
		// A parsed -1 means unset, so the value doubles the par score: par 100 gives 200.
		if ( par2 == -1 ) {
			return (getParScore() * 2);
		}
		
		return par2;
	}
	// Getter for par score
	public int getParScore3( bool allowGCS = true ) {
		if ( allowGCS && levelInfo.parScore3 >= 1 ) {
			return levelInfo.parScore3;
		}
		
		int par3 = parser.getParScore3();
		// Unset (-1) triples the par score: par 100 gives 300.
		if ( par3 == -1 ) {
			return (getParScore() * 3);
		}
		
		return par3;
	}
	// Getter for par matches left
	public int getParMatchesLeft() {
		return parser.getParMatchesLeft();
	}
	// Getter for is boss fight
	public bool getIsBossFight() {
		return parser.getIsBossFight();
	}
	// Getter for is treasure room
	public bool getIsTreasureRoom() {
		return parser.getIsTreasureRoom();
	}
	
	// Getter for GridTypeAt
	public LevelParser.GridTypes getGridTypeAt( int i, int j ) {
		return parser.getGridTypeAt( i, j );
	}
	
	// Getter for Fences
	public List<KeyValuePair<Vector2, Vector2> > getFenceValues() {
		// Builds a new Vector2 list on each call from the parser's fence pairs.
		List<KeyValuePair<Vector2, Vector2> > retVal = new List<KeyValuePair<Vector2, Vector2> >();
		
		List<KeyValuePair<LevelParser.vec2, LevelParser.vec2> > levelVals = parser.getFenceValues();
		
		foreach ( KeyValuePair<LevelParser.vec2, LevelParser.vec2> val in levelVals ) {
			retVal.Add( new KeyValuePair<Vector2, Vector2>( new Vector2( val.Key.x, val.Key.y ), new Vector2( val.Value.x, val.Value.y ) ) );
		}
		
		return retVal;
	}
	
	public Dictionary<string, string> getObstacleTags( int c, int r ) {
		return parser.getObstacleTags( c, r );
	}
	
	// Getter for num crates
	public int getNumCrates() {
		return parser.getNumCrates();
	}
	
	public Dictionary<Vector2, int> getOverrideValues() {
		Dictionary<Vector2, int> retVal = new Dictionary<Vector2, int>();

		Dictionary<LevelParser.vec2, int> parserDict = parser.getOverrideValues();
		foreach ( KeyValuePair<LevelParser.vec2, int> val in parserDict ) {
			retVal.Add( new Vector2( val.Key.x, val.Key.y ), val.Value );
		}

		return retVal;
	}
	
	public InGameTutorialTypes.Type getTutorialType( int currentTurn ) {
		return parser.getTutorialType( currentTurn );
	}
	
	public bool tagsContains( string key ) {
		return parser.tagsContains( key );
	}
	
	public string getCurrentLevelName() {
		return parser.getCurrentLevelName();
	}
	
	public List<KeyValuePair <string, Dictionary<string, string> > > getMetaTags() {
		return parser.getMetaTags();
	}
	
	public bool hasObstacle( ObstacleTypes.Type t ) {
		for ( int c = 0; c < getCols(); c++ ) {
			for ( int r= 0; r < getRows(); r++ ) {
				// Obstacle types map onto consecutive grid types starting at WallNorth: a type
				// valued 2 matches WallNorth + 2.
				if ( getGridTypeAt( c, r ) == ( LevelParser.GridTypes.WallNorth + ( int )t ) ) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	public bool hasFences() {
		return parser.getFenceValues().Count > 0;
	}
}
