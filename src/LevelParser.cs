/*
 * Reads one level's description from an XmlDocument into instance fields and hands it out through
 * getter methods. loadLevelXML runs a fixed chain of parse steps: grid, player, fences, obstacles,
 * rules, colors, position overrides, star objectives and tags. It stops at the first step that
 * returns false, so later sections keep whatever values they held before. The steps share the
 * fields: parsePlayerInfo checks the position against the cols and rows from parseGridLayout, and
 * parseColors reads the numColors set by parseRules, so the order matters. Several steps clear or
 * reset their own fields first, so one parser can load levels in turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Globalization;

public class LevelParser {
	#region external declarations
	/// <summary>
	/// A letter in a row string maps to the GridTypes value equal to its distance from this
	/// character: 'A' gives 0 (Null), 'D' gives 3 (Crate) and 'U' gives 20 (SeedStart).
	/// </summary>
	private const char START_CHAR = 'A';

	/// <summary>
	/// Created once for the class in the static constructor.
	/// </summary>
	private static Notify notify;
	#endregion

	/// <summary>
	/// Used as the key for obstacles and position overrides. Struct equality compares the fields,
	/// so the new vec2(c, r) built in getObstacleTags finds an entry that was stored with the same
	/// two numbers.
	/// </summary>
	public struct vec2 {
		public float x;
		public float y;
		
		public vec2(float a, float b) {
			x = a;
			y = b;
		}
	}

	/// <summary>
	/// Several names share one value (SeedStart and Veggie1x1 are both 20), so a number cast back
	/// to this enum cannot tell them apart. getGridTypeForInt produces 20..22, so SeedEnd itself is
	/// a value that cells use.
	/// </summary>
	public enum GridTypes {
		Null = 0,

		Empty = 1,
		Block = 2,
		Crate = 3,
		Rock = 4,
		// Names with no cell in these levels (an older layout), kept apart from the ranges below.
		EscalatorTypeCCW = 5,
		EscalatorTypeCW = 6,
		FakeoutE = 7,
		UnknownW = 8,
		Wood = 9,
		Grass = 10,
		ROUND_LOST = 11,
		Armory_Spawner = 12,

		SeedStart = 20,
		Veggie1x1 = SeedStart,
		SeedEnd = 22,
		Veggie3x3 = SeedEnd,
		ObstacleStart = 25,
		WallNorth = ObstacleStart,
		Fireball = ObstacleStart,
		/// <summary>
		/// These add ObstacleTypes.Type values to ObstacleStart, so they move if that enum's
		/// numbers change.
		/// </summary>
		Spring = ObstacleStart + (int)ObstacleTypes.Type.Spring,
		RabbitHole = ObstacleStart + (int)ObstacleTypes.Type.Hole,
		Mud = ObstacleStart + (int)ObstacleTypes.Type.Mud,
		ObstacleEnd = 31,
		Pit = ObstacleEnd,
		Spring3 = ObstacleEnd,
		GrownPowerupStart = 40,
		GrownPowerup = GrownPowerupStart,
		FreeMove = GrownPowerupStart,
		GrownPowerupEnd = 43,
		BlackHole = GrownPowerupEnd,


		/// <summary>
		/// Values from 100 up are beyond anything a single ASCII row character can produce ('~'
		/// minus 'A' is 61).
		/// </summary>
		Character = 100,
		Fence = 101,
		GridSquare = 102,
		GrassTuft = 103,
		Prop = 104,

		/// <summary>
		/// One past the largest named value.
		/// </summary>
		SIZE = 105
	}

	public bool verbose = false;
	private string currentLevelName = "";

    // Variables calc'ed within the class
    private GridTypes[,] gridTypes = null;	// type of each square


    // Variables gotten from the xml file
    private int cols = -1;			// number of grid cols in level
    private int rows = -1;			// number of grid rows in level
	/// <summary>
	/// Index i is a color slot. parseColors sizes colorValues and colorEnabled from this length
	/// (7), and getColorWeights adds the level's value to these bases.
	/// </summary>
	private float[] colorWeights = new float[] { 1, 1, 1, 0.75f, 0.5f, 0.25f, 0.10f };	// multipliers for color based on level
	private float[] colorValues = null;
	private bool[] colorEnabled = null;
	/// <summary>
	/// Read only through getGrownPowerupWeight; the valid indexes are 0..2.
	/// </summary>
	private float[] grownPowerupWeights = new float[] { 0.0333f, 0.0333f, 1.1f };	// multipliers for grown powerups


	private int numTurns = -1; 		// number of turns the player can take
	private int minScore = -1;			// Min score that the player needs to beat the level
    private int numColors = -1;		// number of colors on the level
	private int numCrates = -1;		// number of crates on the level
	/// <summary>
	/// -1 means no override. Any other value is what getNumCrates returns in place of the counted
	/// crates. parseGridLayout resets it.
	/// </summary>
	private int gridNumCratesOverride = -1;	// num crates to override the value we get from grid parsing
    private string matchOrderString = "";	// the raw string of the match order rules
    /// <summary>
    /// Stays null until parsePositionOverrides has run once; after that the same dictionary is
    /// cleared and refilled.
    /// </summary>
    private Dictionary<vec2, int> positionToOverrideIndex = null;
    
    
    
    // These vars are used by rule requirements to create a recipe and match count
    private List<KeyValuePair<int,int>> matchOrderList = null;	// a list containing the string decodings of the match order
    private GridModTypes.Type gridModType = GridModTypes.Type.Default;
    private string recipeString = "";
    private List<List<int>> recipeList = null;	// a list containing the string decodings of the recipe requirments

    // These are fence constraints
    private List<KeyValuePair<vec2, vec2>> fenceValues = new List<KeyValuePair<vec2, vec2>>();	// box 1 -> box 2 row constraint using the fence
    
    
    // These are obstacle constraints
    private Dictionary<vec2, Dictionary<string, string>> obstacleInfos = new Dictionary<vec2, Dictionary<string, string>>();

    
    /// <summary>
    /// Stays -1 until a Player element with a pos attribute is read. parsePlayerInfo does not reset
    /// it.
    /// </summary>
    private int playerCol = -1;
    private int playerRow = -1;

    // Stars Rules
    private int parScore = 1000;
    /// <summary>
    /// -1 means the level gave no second or third score. parseStarObjectives restores these
    /// defaults on each load.
    /// </summary>
    private int parScore2 = -1;
    private int parScore3 = -1;
    private int parMatchesLeft = 1;

    // Tags
    private List<KeyValuePair<string, Dictionary<string, string>>> metaTags = new List<KeyValuePair<string, Dictionary<string, string>>>();
    /// <summary>
    /// Rebuilt by parseTags as a readable list of every tag's name, type and turns.
    /// </summary>
    public string tagDebug = "";

    //tutorial
    private Dictionary<InGameTutorialTypes.Type, int> tutorialTypeToTurns = new Dictionary<InGameTutorialTypes.Type, int>();


	static char MATCH_DELIMETER = ',';	// used to parse the string with the top level
	static char VALUE_DELIMETER = '-';	// used to parse the string within the level
	static char RECIPE_DELIMETER = ',';	// used to parse the string within the level
	
	
	/// <summary>
	/// Sets the delimiters used by decodeMatchOrderString and decodeRecipeString, and creates the
	/// shared notify once for the class.
	/// </summary>
	static LevelParser(){
		MATCH_DELIMETER = ',';	// used to delineate multiple match order values
		VALUE_DELIMETER = '-';	// used to delineate the matchInput - matchOutput
		RECIPE_DELIMETER = ',';	// used to delineate values in a recipe string

		notify = new Notify( typeof(LevelParser).Name );
	}


	public LevelParser() {
	}

	/// <summary>
	/// No result is returned. A failing step ends the load without notice, and only the getters
	/// show how far it got.
	/// </summary>
	public void loadLevelXML(XmlDocument xml, string levelName){
        currentLevelName = levelName;

        // The grid must come first because parsePlayerInfo checks the player against cols and
        // rows.
        if (!parseGridLayout(xml, levelName))
            return;

        if (!parsePlayerInfo(xml, levelName))
            return;

        if (!parseFenceLayouts(xml, levelName))
            return;
        if (!parseObstacles(xml, levelName))
        	return;

        if (!parseRules(xml, levelName))
            return;

        // parseRules has to run before this step, because the default colors depend on numColors.
        if (!parseColors(xml, levelName))
            return;


		if (!parsePositionOverrides(xml, levelName))
            return;

        if (!parseStarObjectives(xml, levelName))
            return;


        if (!parseTags(xml, levelName))
            return;
    }


    /// <summary>
    /// If there are several GridSize elements, the last readable value wins; a missing size fails.
    /// Each Col element fills one row index, and its row string gives one character per column.
    /// Example: with cols=3 and rows=2, &lt;Col index="1" row="1D2"/&gt; sets [0,1] to Block, [1,1]
    /// to Crate and [2,1] to Empty, and counts one crate.
    /// </summary>
    bool parseGridLayout(XmlDocument doc, string filename){
        XmlNodeList elemList = doc.GetElementsByTagName("GridSize");
        foreach (XmlElement sizeElem in elemList){
            if (sizeElem.HasAttribute("cols")){
                int val = -1;
                if (int.TryParse(sizeElem.GetAttribute("cols"), out val))
                    cols = val;
            }
            if (sizeElem.HasAttribute("rows")){
                int val = -1;
                if (int.TryParse(sizeElem.GetAttribute("rows"), out val))
                    rows = val;
            }
        }
        if (cols == -1 || rows == -1)
            return false;

		// A new array is made on every call. Cells that no Col element covers stay 0, which is
		// Null.
		gridTypes = new GridTypes[cols, rows];
		
		numCrates = 0; // reset just in case we called this twice
		gridNumCratesOverride = -1;
		
		string colStr = "";
        elemList = doc.GetElementsByTagName("Col");
        foreach (XmlElement colElem in elemList) {
            if (colElem.HasAttribute("index") && colElem. HasAttribute("row")) {
				int index = -1;
				// TryParse writes 0 when it fails, so an unreadable index fills row 0 instead of
				// failing the range check.
				int.TryParse(colElem.GetAttribute("index"), out index);
				string val = colElem.GetAttribute("row");
				
				// test to make sure the length is good
				if (val.Length != cols)
					return false;
				
				// The index selects the array's second dimension, so it must lie in 0..rows-1.
				if (index < 0 || index >= rows)
					return false;
				
				for (int row = 0; row < val.Length; ++row) {
					// Need to account for dual usage of numbers
					char c = val[row];
					
					// Digits use their own table, so '1' is Block while 'B' is Empty; the two
					// schemes are not the same.
					if (c >= '0' && c <= '9') {
						gridTypes[row, index] = getGridTypeForInt(c - '0');
					} else {
						// Any other character is cast as it stands, so 'a' gives 32, a value the
						// enum does not name.
						gridTypes[row, index] = (GridTypes)(c - START_CHAR);
					}
					
					colStr += c;

					// Both 'D' and the digit '3' produce a Crate, so either one adds to numCrates.
					if (gridTypes[row, index] == GridTypes.Crate)
						numCrates += 1;
				}
				
				colStr += "\n";
            } 
        }
		// colStr stays empty only when no Col element had both attributes, so a level with a size
		// but no rows fails.
		if (colStr == "")
			return false;

		return true;
    }

	/// <summary>
	/// Each PosOverride needs pos="x,y" and an index, or the whole step fails. An unreadable number
	/// becomes 0. A second override on the same cell makes Dictionary.Add throw ArgumentException.
	/// The dictionary is cleared in place, so a reference taken earlier from getOverrideValues sees
	/// the new level's entries.
	/// </summary>
	bool parsePositionOverrides(XmlDocument doc, string filename) {
		if (positionToOverrideIndex == null)
			positionToOverrideIndex = new Dictionary<vec2, int>();
		else
			positionToOverrideIndex.Clear();
		
        XmlNodeList overrideNodes = doc.GetElementsByTagName("PosOverride");
		foreach (XmlElement overrideElem in overrideNodes) {
			if (overrideElem.HasAttribute("pos")) {
				string[] splitStr = overrideElem.GetAttribute("pos").Split(',');
				if (splitStr.Length != 2)
					return false;
				
				int x = -1, y = -1;
				int.TryParse(splitStr[0], out x);
				int.TryParse(splitStr[1], out y);

				vec2 pos = new vec2(x, y);
				if (overrideElem.HasAttribute("index")) {
					string indexVal = overrideElem.GetAttribute("index");

					int index = -1;
					int.TryParse(indexVal, out index);
					
					positionToOverrideIndex.Add(pos, index);
				} else {
					return false;
				}
			} else {
				return false;
			}
		}
		
		return true;
	}
    
	/// <summary>
	/// Elements that lack name or value, names this step does not know, and values that do not
	/// parse are all skipped, and the defaults set above stay. Both "score" and "score1" set
	/// parScore. This step always succeeds.
	/// </summary>
	bool parseStarObjectives(XmlDocument doc, string filename) {
		parScore = 1000;
		parScore2 = -1;
		parScore3 = -1;
		parMatchesLeft = 1;
		
        XmlNodeList objectiveNodes = doc.GetElementsByTagName("StarObjective");
		foreach (XmlElement objectiveElem in objectiveNodes) {
			if (objectiveElem.HasAttribute("name") && objectiveElem.HasAttribute("value")) {
				string name = objectiveElem.GetAttribute("name");
				string valStr = objectiveElem.GetAttribute("value");

				if (name == "score" || name == "score1") {
					int val = -1;
					if (int.TryParse(valStr, out val))
						parScore = val;
				} else if (name == "score2") {
					int val = -1;
					if (int.TryParse(valStr, out val))
						parScore2 = val;
				} else if (name == "score3") {
					int val = -1;
					if (int.TryParse(valStr, out val))
						parScore3 = val;
				} else if (name == "matchesleft") {
					int val = -1;
					if (int.TryParse(valStr, out val))
						parMatchesLeft = val;
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Maps the digit cells: 0 → Null, 1 → Block, 2 → Empty and 3 → Crate. 7..9 map onto the seed
	/// range, so 8 gives SeedStart + 1 = 21. Digits 4..6 give Null.
	/// </summary>
	GridTypes getGridTypeForInt(int i) {
		switch (i) {
		case 0:
			return GridTypes.Null;
		case 1:
			return GridTypes.Block;
		case 2:
			return GridTypes.Empty;
		case 3:
			return GridTypes.Crate;
		case 7:
		case 8:
		case 9:
			return GridTypes.SeedStart + (i - 7);
		default:
			return GridTypes.Null;
		}
	}
	
    /// <summary>
    /// The last Player element with a pos attribute wins. TryParse writes straight into the fields
    /// and puts 0 there when a number is unreadable. A fresh parser fails on a level that has no
    /// Player element, and any position outside the grid fails.
    /// </summary>
    bool parsePlayerInfo(XmlDocument doc, string filename){
        XmlNodeList characterNodes = doc.GetElementsByTagName("Player");
        foreach (XmlElement characterElem in characterNodes) {
            if (characterElem.HasAttribute("pos")) {
                string[] splitStr = characterElem.GetAttribute("pos").Split(',');
                if (splitStr.Length != 2)
                    return false;

                int.TryParse(splitStr[0], out playerCol);
                int.TryParse(splitStr[1], out playerRow);
            }
        }
        if (playerCol == -1 || playerRow == -1)
            return false;
        if (playerCol < 0 || playerCol >= cols || playerRow < 0 || playerRow >= rows)
            return false;

        return true;
    }


    /// <summary>
    /// Every Fence must carry both pos0 and pos1 as "x,y", or the step fails. Unreadable numbers
    /// become 0. The list is cleared first, so the previous level's fences do not carry over.
    /// </summary>
    bool parseFenceLayouts(XmlDocument doc, string filename){
    	fenceValues.Clear();
    	string debugStr = "";
    	
        XmlNodeList fenceNodes = doc.GetElementsByTagName("Fence");
        foreach (XmlElement fenceElem in fenceNodes) {
        	if (fenceElem.HasAttribute("pos0") && fenceElem.HasAttribute("pos1")) {
                string[] splitStr = fenceElem.GetAttribute("pos0").Split(',');
                if (splitStr.Length != 2)
                	return false;
                
            	string[] splitStr2 = fenceElem.GetAttribute("pos1").Split(',');
                if (splitStr2.Length != 2)
                	return false;
                
                int x = -1, y = -1, x2 = -1, y2 = -1;
                int.TryParse(splitStr[0], out x);
                int.TryParse(splitStr[1], out y);
                int.TryParse(splitStr2[0], out x2);
                int.TryParse(splitStr2[1], out y2);

                vec2 pos = new vec2(x, y);
                vec2 offset = new vec2(x2, y2);
                
                KeyValuePair<vec2, vec2> val = new KeyValuePair<vec2, vec2>(pos, offset);
                
                fenceValues.Add(val);
                debugStr += "\nAdding fence position: " + pos + " -> " + offset;
            } else {
                return false;
            }
        }
        
        return true;
    }
    
    /// <summary>
    /// Every Obstacle must have pos="x,y". Its other attributes are copied as name/value strings
    /// for getObstacleTags. Two obstacles on the same cell make Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    bool parseObstacles(XmlDocument doc, string filename) {
    	obstacleInfos.Clear();
    	string debugStr = "";
    	
        XmlNodeList obstacleNodes = doc.GetElementsByTagName("Obstacle");
        foreach (XmlElement obstacleElem in obstacleNodes) {
        	if (obstacleElem.HasAttribute("pos")) {
                string[] splitStr = obstacleElem.GetAttribute("pos").Split(',');
                if (splitStr.Length != 2)
                	return false;

                int x = -1, y = -1;
                int.TryParse(splitStr[0], out x);
                int.TryParse(splitStr[1], out y);
                
                vec2 pos = new vec2(x, y);

            	debugStr += "\nPos " + pos + ": ";
				obstacleInfos.Add(pos, new Dictionary<string, string>());
				
				XmlAttributeCollection list = obstacleElem.Attributes;
				foreach (XmlAttribute obstacleChild in list) {
					string obstacleChildName = obstacleChild.Name;
					string obstacleChildVal = obstacleChild.Value;
	                
	                if (obstacleChildName != "pos") {
						obstacleInfos[pos].Add(obstacleChildName, obstacleChildVal);
						debugStr += "n[" + obstacleChildName + "]->v[" + obstacleChildVal + "], ";
	                }
	            }
	        } else {
	        	return false;
	        }
	    }
	    
        return true;
    }



    /// <summary>
    /// Each Color element names a slot index and a value that is added to that slot's base weight.
    /// Example: &lt;Color name="4" value="0.5"/&gt; enables slot 4, and getColorWeights returns 0.5
    /// + 0.5 = 1.0 for it. Once any Color element parses, only the listed slots are enabled. An
    /// element missing name or value fails the step.
    /// </summary>
    public bool parseColors(XmlDocument doc, string filename) {
        // These arrays have one slot for each entry in colorWeights.
        colorValues = new float[colorWeights.Length];
        colorEnabled = new bool[colorWeights.Length];
        for (int i = 0; i < colorValues.Length; ++i) {
        	colorValues[i] = 0;
        	colorEnabled[i] = false;
        }
        
		string debugStr = "";
		// Set as soon as one Color element parses, so the defaults below apply only when none did.
		bool isAltered = false;
        XmlNodeList ruleNodes = doc.GetElementsByTagName("Color");
        foreach (XmlElement ruleElem in ruleNodes) {
            if (ruleElem.HasAttribute("name") && ruleElem.HasAttribute("value")) {
            	int index = 0;
            	if (int.TryParse(ruleElem.GetAttribute("name"), out index)) {
		            float val = 0;
	                if (float.TryParse(ruleElem.GetAttribute("value"), NumberStyles.Float, CultureInfo.InvariantCulture, out val)
	                    || float.TryParse(ruleElem.GetAttribute("value"), out val)) {
	                	// A name outside 0..6 throws IndexOutOfRangeException. Values are read
	                	// with the invariant culture's decimal separator, else (files the editor
	                	// saved in the device's culture) with the current culture's.
	                	colorValues[index] = val;
	                	colorEnabled[index] = true;
	                	
	                	debugStr += "\nAdding color: " + index + " -> " + val;
	                	isAltered = true;
	                }
	            }
            } else {
                return false;
            }
        }
        
        // Defaults enable the first numColors slots, or 3 when no colors rule parsed, which relies
        // on parseRules having run first. A numColors above 7 throws IndexOutOfRangeException.
        if (!isAltered) {
        	// no colors, set defaults
        	int maxLength = numColors;
			if (maxLength == -1)
				maxLength = 3;

        	for (int i = 0; i < maxLength; ++i)
				colorEnabled[i] = true;
        }

        return true;
    }



    /// <summary>
    /// Every Rule needs both name and value, or the step fails. Names this step does not know are
    /// accepted and ignored. "turns", "swipeTurns" and "matchTurns" all set numTurns, and the last
    /// one read wins. All fields are reset first, so rules a level leaves out return to -1, empty
    /// or null.
    /// </summary>
    public bool parseRules(XmlDocument doc, string filename) {
        string debugStr = "";

		minScore = -1;
		numTurns = -1;
		numColors = -1;
		matchOrderString = "";
		recipeString = "";
		matchOrderList = null;
		recipeList = null;
		gridModType = GridModTypes.Type.Default;
		
        XmlNodeList ruleNodes = doc.GetElementsByTagName("Rule");
        foreach (XmlElement ruleElem in ruleNodes) {
            if (ruleElem.HasAttribute("name")){
                string name = ruleElem.GetAttribute("name");
                
				if (ruleElem.HasAttribute("value") ){
					string value = ruleElem.GetAttribute("value");
						
					switch (name) {
					case "turns":
					case "swipeTurns":
					case "matchTurns":
						int numTurnsVal = -1;
						if (int.TryParse(value, out numTurnsVal))
							numTurns = numTurnsVal;
					break;
                		
					case "minScore":
						int minScoreVal = -1;
						if (int.TryParse(value, out minScoreVal))
							minScore = minScoreVal;
					break;
                		
					case "colors":
						int numColorsVal = -1;
						if (int.TryParse(value, out numColorsVal))
							numColors = numColorsVal;
					break;
                			
					case "matchOrder":
						matchOrderString = value;
						
						matchOrderList = decodeMatchOrderString(value);
					break;
					
					case "recipes":
						recipeString = value;
						
						recipeList = decodeRecipeString(value);
					break;

					case "gridMod":
						int gridModVal = -1;
						if (int.TryParse(value, out gridModVal)) {
							// Any integer is cast, including one that GridModTypes.Type does not
							// name.
							GridModTypes.Type gridModTypeVal = (GridModTypes.Type)gridModVal;
							gridModType = gridModTypeVal;
						}
						break;
					}
                    debugStr += "\nn:" + name + ", v:" + value;
                    
                }else{
                    return false;
                }
            }else{
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Works in two passes. The first records each Tag's name with its optional type and turns. The
    /// second turns each "tutorial" tag into an entry: &lt;Tag name="tutorial" type="2"
    /// turns="5"/&gt; maps (Type)2 to 5. A type that is not a number goes through stringToType. A
    /// missing turns gives -1. Two tutorial tags with the same type make Dictionary.Add throw. A
    /// Tag without a name fails the step.
    /// </summary>
    public bool parseTags(XmlDocument doc, string filename){
		tagDebug = "";

        metaTags.Clear();
        tutorialTypeToTurns.Clear();

        XmlNodeList tagNodes = doc.GetElementsByTagName("Tag");
        foreach (XmlElement ruleElem in tagNodes) {
            if (ruleElem.HasAttribute("name")){
                string name = ruleElem.GetAttribute("name");
                tagDebug += "\nn:" + name;

                Dictionary<string, string> tagValuePairs = new Dictionary<string, string>();

                if (ruleElem.HasAttribute("type")) {
                    tagValuePairs.Add("type", ruleElem.GetAttribute("type"));
                    tagDebug += ", t:" + ruleElem.GetAttribute("type");
                }

                if (ruleElem.HasAttribute("turns")) {
                    tagValuePairs.Add("turns", ruleElem.GetAttribute("turns"));
                    tagDebug += ", t:" + ruleElem.GetAttribute("turns");
                }

                metaTags.Add(new KeyValuePair<string, Dictionary<string, string>>(name, tagValuePairs));

            } else {
                return false;
            }
        }

        foreach (KeyValuePair<string, Dictionary<string, string>> meta in metaTags) {
            switch (meta.Key) {
                case "tutorial": {
                    InGameTutorialTypes.Type type = InGameTutorialTypes.Type.None;
                    int turns = -1;

                    foreach (KeyValuePair<string, string> subMeta in meta.Value) {
                        switch (subMeta.Key) {
                            case "type": {
                                int output = -1;
                                bool hasNumber = int.TryParse(subMeta.Value, out output);

                                if (hasNumber) {
                                    type = (InGameTutorialTypes.Type)output;
                                } else {
                                    type = InGameTutorialTypes.stringToType(subMeta.Value);
                                }
                                break;
                            }
                            case "turns": {
                                int output = 0;
                                if (int.TryParse(subMeta.Value, out output)) {
                                    turns = output;
                                }
                                break;
                            }
                        }
                    }

                    tutorialTypeToTurns.Add(type, turns);
                    break;
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Example: "3-1,5-2" gives [(3,1),(5,2)]. A piece is skipped unless it splits on '-' into
    /// exactly two non-empty integers, so "-1-2" (three parts) is dropped. The result is null when
    /// no piece gives a pair.
    /// </summary>
    public List<KeyValuePair<int,int>> decodeMatchOrderString(string str){
        List<KeyValuePair<int,int>> retVal = new List<KeyValuePair<int,int>>();
		string debugLog = "";
        
        // first get the list of match possibilities
        string[] splitMatchOrder = str.Split(MATCH_DELIMETER);
        for (int i = 0; i < splitMatchOrder.Length; i++){
            // Split the match up into it's components
            string[] splitValues = splitMatchOrder[i].Split(VALUE_DELIMETER);
            if (splitValues.Length == 2 && splitValues[0].ToString().Length > 0 && splitValues[1].ToString().Length > 0){
                int matchInput = 0;
                if (int.TryParse(splitValues[0], out matchInput)) {
			        int matchOutput = 0;
			        if (int.TryParse(splitValues[1], out matchOutput)) {
				        retVal.Add(new KeyValuePair<int,int>(matchInput, matchOutput));
						debugLog += "\nMatch found - mi:" + matchInput + ", ma:" + matchOutput;
                    }
                }
            }
        }

        if (retVal.Count == 0) {
        	retVal = null;
        }

        return retVal;
    }
    
    /// <summary>
    /// Each character becomes its own number by subtracting '0', so "12,3" gives [[1,2],[3]].
    /// Multi-digit numbers cannot be written, and a character that is not a digit gives another
    /// offset, such as 'a' giving 49.
    /// </summary>
    public List<List<int>> decodeRecipeString(string str) {
        List<List<int>> retVal = new List<List<int>>();
		string debugLog = "";
        
        // first get the list of match possibilities
        string[] splitRecipe = str.Split(RECIPE_DELIMETER);
        for (int i = 0; i < splitRecipe.Length; i++){
			retVal.Add(new List<int>());

			debugLog += "\nRecipe #" + (i+1) + " found: [";
			for (int j = 0; j < splitRecipe[i].Length; ++j) {
				char c = splitRecipe[i][j];
				int val = c - '0';

                retVal[i].Add(val);
				debugLog += val;
				
				if (j != splitRecipe[i].Length-1)
					debugLog += ", ";
			}
			debugLog += "]";
            
        }
        
        if (debugLog == ""){
        	retVal = null;
        }

        return retVal;
    }

	/* Query Methods */
	
	public bool validSquare(GridTypes type) {
		// Every value other than Null counts as a square, including Empty and values the enum does
		// not name.
		bool retVal = false;
		if (type != GridTypes.Null)
			retVal = true;
		
		return retVal;
	}

	public int getCols(){
		return cols;
	}
	public int getRows(){
		return rows;
	}
	public int getPlayerCol(){
		return playerCol;
	}
	public int getPlayerRow(){
		return playerRow;
	}
    public string getRecipeString(){
        return recipeString;
    }
    public List<List<int>> getRecipeList(){
        return recipeList;
    }
    public string getMatchOrderString(){
        return matchOrderString;
    }
    public List<KeyValuePair<int,int>> getMatchOrderList(){
        return matchOrderList;
    }
    /// <summary>
    /// parseColors must have run first, since colorEnabled is null before that. A slot that is not
    /// enabled gets 0 rather than its base weight.
    /// </summary>
    public float[] getColorWeights() {
		float[] retVal = new float[colorWeights.Length];
		for (int i = 0; i < colorWeights.Length; ++i) {
			if (colorEnabled.Length > i && colorEnabled[i])
				retVal[i] = colorWeights[i] + colorValues[i];
			else
				retVal[i] = 0;
		}
        return retVal;
    }
    /// <summary>
    /// Returns the field's own array, so changes the caller makes show up in later getColorWeights
    /// results.
    /// </summary>
    public float[] getBaseColorWeights() {
        return colorWeights;
    }
    /// <summary>
    /// An index outside 0..2 throws IndexOutOfRangeException.
    /// </summary>
    public float getGrownPowerupWeight(int index) {
        return grownPowerupWeights[index];
    }
    public int getNumTurns(){
        return numTurns;
    }
    public int getMinScore(){
        return minScore;
    }
    public int getParScore(){
        return parScore;
    }
    public int getParScore2(){
        return parScore2;
    }
    public int getParScore3(){
        return parScore3;
    }
    public int getParMatchesLeft(){
        return parMatchesLeft;
    }

    public GridModTypes.Type getGridModType(){
        return gridModType;
    }

    public bool getIsBossFight(){
        return gridModType == GridModTypes.Type.Boss;
    }
    public bool getIsTreasureRoom(){
    	return gridModType == GridModTypes.Type.Treasure;
    }

    /// <summary>
    /// i is the column (0..cols-1) and j is the row index taken from the Col element.
    /// </summary>
    public GridTypes getGridTypeAt(int i, int j){
        return gridTypes[i,j];
    }

    /// <summary>
    /// Returns the live list, which the next parseFenceLayouts clears and refills.
    /// </summary>
    public List<KeyValuePair<vec2, vec2>> getFenceValues(){
    	return fenceValues;
    }
    
    /// <summary>
    /// Returns the live attribute dictionary for that cell, or null when the cell has no obstacle.
    /// </summary>
    public Dictionary<string, string> getObstacleTags(int c, int r) {
    	vec2 pos = new vec2(c, r);

		if (obstacleInfos.ContainsKey(pos)) {
			return obstacleInfos[pos];
		}

		return null;
	}

    /// <summary>
    /// A value set through setGridNumCratesOverride wins over the crates counted from the grid
    /// until the next parseGridLayout resets it.
    /// </summary>
    public int getNumCrates() {
    	if (gridNumCratesOverride != -1)
			return gridNumCratesOverride;
    	return numCrates;
    }
    public void setGridNumCratesOverride(int val) {
    	gridNumCratesOverride = val;
    }
    
    public Dictionary<vec2, int> getOverrideValues() {
    	return positionToOverrideIndex;
    }

    /// <summary>
    /// Among the tutorials whose limit is at least currentTurn, picks the one with the lowest
    /// limit. Example: with limits 5 and 8, turn 3 gives the 5 entry, turn 6 gives the 8 entry, and
    /// turn 9 gives None unless an entry has no limit (-1), since such an entry matches every turn.
    /// </summary>
    public InGameTutorialTypes.Type getTutorialType(int currentTurn) {
        int currentLowestTurn = -1;
        InGameTutorialTypes.Type type = InGameTutorialTypes.Type.None;
        foreach (KeyValuePair<InGameTutorialTypes.Type, int> typeToTurn in tutorialTypeToTurns) {
            if (currentTurn <= typeToTurn.Value || typeToTurn.Value == -1) {
                if (currentLowestTurn == -1 || ( typeToTurn.Value < currentLowestTurn && typeToTurn.Value != -1)) { // the tutorial and turn if we dont have one yet, or if we update it
                    currentLowestTurn = typeToTurn.Value;
                    type = typeToTurn.Key;
                }
            }
        }
        return type;
    }

    /// <summary>
    /// Matches any tag name exactly, not only "tutorial".
    /// </summary>
    public bool tagsContains(string key) {
        foreach (KeyValuePair<string, Dictionary<string, string>> meta in metaTags) {
            if (meta.Key == key)
                return true;
        }
        return false;
    }

    public string getCurrentLevelName() {
        return currentLevelName;
    }

    public List<KeyValuePair<string, Dictionary<string, string>>> getMetaTags() {
        return metaTags;
    }
}
