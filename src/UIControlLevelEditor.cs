/*
 * Runs an in-game level editor. It manages a Rows by Columns grid of tile buttons, a fence layer
 * between cells, block-color weight controls and rule inputs, all loaded from and saved to the XML
 * level format through LevelReader. LoadUI wires up the scene objects and plays the slide-in
 * transition, and that transition's finish callback loads the current level onto the grid.
 * loadLevelData fills the sprites from the reader, and SerializeLevel turns the sprites back into
 * XML. Cell and fence state exists only as sprite names and rotations, so every read of the board
 * goes back through getGridSprite and getFenceSprite. Levels are listed, loaded and saved in a
 * local folder, or in the current Box folder when BoxManager reports a login.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class UIControlLevelEditor : UIControlBase
{
	/// <summary>
	/// Set in Awake to the instance that woke most recently.
	/// </summary>
	public static UIControlLevelEditor Instance;
	
	public GameObject SettingsPanelRef;
	/// <summary>
	/// True while the settings panel is hidden; ShowHideSettings flips it before playing the tween.
	/// </summary>
	bool SettingsPanelDismissed = true;
	
	GameObject LevelListPanelRef;
	/// <summary>
	/// Guards FileListDismiss so the list panel's tween plays backwards only once after OnLoad has
	/// shown it.
	/// </summary>
	bool LevelListShowing = false;
	
	GameObject LevelFileButtonRef;
	
	/// <summary>
	/// The palette button picked last; its "Tile" child sprite becomes CurrentTileSprite, whose
	/// sprite name OnGridTouch copies onto cells.
	/// </summary>
	GameObject CurrentTileToggle;
	UISprite CurrentTileSprite;
	
	/// <summary>
	/// Set by ToggleTile when the toggle named "Toggle_Player" is chosen; while set, grid touches
	/// move PlayerSprite instead of painting.
	/// </summary>
	bool PlacingPlayer = false;
	GameObject PlayerSprite;
	
	/// <summary>
	/// Indexed by block type in the order previews, the recipe previews and the weight checkbox
	/// backgrounds.
	/// </summary>
	public Color[] blockColors = new Color[] { new Color(1,0,0), 
											   new Color(0,0,1), 
											   new Color(0.8f,0,1), 
											   new Color(1,0.9f,0),
											   new Color(0.85f,0.85f,0.85f),
											   new Color(0,0.8f,0),
											   new Color(1,0.43f,0) };
	
	Transform OrderPreviewRoot;
	Transform RecipePreviewRoot;
	
	LevelReader LvlReader;
	
	/// <summary>
	/// Per-color weights that feed the distribution shown by UpdateBlockCountLabels; the plus and
	/// minus buttons keep each within 0.01 to 2.00, and loading a level resets them from the
	/// reader.
	/// </summary>
	float[] BlockWeights = new float[]{ 1.0f, 1.0f, 1.0f, 0.75f, 0.50f, 0.25f, 0.10f };
	
	/// <summary>
	/// Size of the editor grid and fence layer; the loops over the scene's "Row_" and "Col_"
	/// children use these counts, so they must match the scene objects.
	/// </summary>
	public int Rows = 10;
	public int Columns = 7;
	GameObject GridRootRef;
	GameObject FenceRootRef;
	GameObject BlockWeightRef;

	/// <summary>
	/// Chosen by loadLevelData: FromFile treats OverrideLevelData as a path, DirectData treats it
	/// as the XML text itself, and Skip, the default, leaves the reader's current level alone and
	/// only takes the name from DataHolder.
	/// </summary>
	public enum LevelLoadMethod
	{
		Skip = 0,
		FromFile,
		DirectData,
	}
	
	public LevelLoadMethod OverrideLevelLoadMethod;
	public string OverrideLevelData = "";
	public string OverrideLevelName = "";
	
	/// <summary>
	/// Set by ToggleTile when a fence toggle other than "Toggle_Fence" is picked; OnFenceTouch then
	/// empties fences instead of cycling them.
	/// </summary>
	bool ClearingFences = false;

	// maps the editor tile sprite names to the grid values used by the level data.
	public Dictionary<string, int> spriteNameToGridValue = new Dictionary<string, int>() { {"editor_tile_void", 		(int)LevelReader.BOARD_POS_TYPE.VOID 	     },
																						   {"editor_tile_ground", 		(int)LevelReader.BOARD_POS_TYPE.GROUND 	     },
																						   {"editor_tile_block", 		(int)LevelReader.BOARD_POS_TYPE.BLOCK 	     },
																						   {"editor_tile_crate", 		(int)LevelReader.BOARD_POS_TYPE.CRATE 	     },
																						   {"editor_tile_rock", 		(int)LevelReader.BOARD_POS_TYPE.ROCK 	     },
																						   {"editor_tile_seed_1", 		(int)LevelReader.BOARD_POS_TYPE.SEED_1        },
																						   {"editor_tile_seed_2", 		(int)LevelReader.BOARD_POS_TYPE.SEED_2        },
																						   {"editor_tile_seed_3", 		(int)LevelReader.BOARD_POS_TYPE.SEED_3        },
																						   {"editor_tile_ramp", 		(int)LevelReader.BOARD_POS_TYPE.RAMP 	     },
																						   {"editor_tile_spring", 		(int)LevelReader.BOARD_POS_TYPE.SPRING 	     },
																						   {"editor_tile_hole", 		(int)LevelReader.BOARD_POS_TYPE.HOLE 	     },
																						   {"editor_tile_hole_0", 		(int)LevelReader.BOARD_POS_TYPE.HOLE 	     },
																						   {"editor_tile_hole_1", 		(int)LevelReader.BOARD_POS_TYPE.HOLE 	     },
																						   {"editor_tile_hole_2", 		(int)LevelReader.BOARD_POS_TYPE.HOLE	     },
																						   {"editor_tile_hole_3", 		(int)LevelReader.BOARD_POS_TYPE.HOLE 	     },
																						   {"editor_tile_switch", 		(int)LevelReader.BOARD_POS_TYPE.SWITCH       },
																						   {"editor_tile_switch_0", 	(int)LevelReader.BOARD_POS_TYPE.SWITCH 	     },
																						   {"editor_tile_switch_1", 	(int)LevelReader.BOARD_POS_TYPE.SWITCH       },
																						   {"editor_tile_switch_2", 	(int)LevelReader.BOARD_POS_TYPE.SWITCH 	     },
																						   {"editor_tile_switch_3", 	(int)LevelReader.BOARD_POS_TYPE.SWITCH       },
																						   {"editor_tile_mud", 			(int)LevelReader.BOARD_POS_TYPE.MUD		     }
	};

	// load some settings and other important things. this initializes the first set of elements from the screen's XML
	// file.
	public override void LoadUI(Dictionary<string, string> propertyList)
	{
		base.LoadUI(propertyList);

		SettingsPanelRef = transform.FindChild( "PanelLevelEditorSettings" ).gameObject;
		LevelListPanelRef = transform.FindChild( "PanelLevelEditorFileSelect" ).gameObject;
		LevelFileButtonRef = GameObject.Find( "FileButtonRef" );

		// Each preview root keeps a template as its first child, which ValidateOrder and
		// ValidateRecipe reuse and clone.
		OrderPreviewRoot = GameObject.Find( "Order_PreviewRoot" ).transform;
		RecipePreviewRoot = GameObject.Find( "Recipe_PreviewRoot" ).transform;

		PlayerSprite = GameObject.Find( "PlayerPos" );

		GridRootRef = GameObject.Find( "Grid_Root" );
		FenceRootRef = GameObject.Find( "Fence_Root" );
		BlockWeightRef = GameObject.Find( "BlockWeights" );

		// Cached once here; every later level read in the editor goes through this reader.
		LvlReader = LevelReader.Instance;

		ObjectMaker maker = FindObjectOfType( typeof( ObjectMaker ) ) as ObjectMaker;
		for( int blockTypeIter = 0; blockTypeIter < blockColors.Length; blockTypeIter++ )
		{
			// Only indices 0 to 5 are taken from ObjectMaker's block data; index 6 keeps the color
			// given in the field.
			if( blockTypeIter < 6 )
			{
				blockColors[blockTypeIter] = maker.getBlockData( blockTypeIter ).blockColor;
			}
		}

		for( int i = 0; i < BlockWeightRef.transform.childCount; i++ )
		{
			// Each weight row's checkbox recomputes the count labels when toggled.
			BlockWeightRef.transform.GetChild( i ).FindChild( "Checkbox" ).GetComponent<UICheckbox>().onStateChange = BlockWeightCheckChanged;
		}
		
		// Points every UIEditorGridPiece in the scene, fence controls included, at this screen's
		// object; UnloadUI unregisters the same set.
		UIEditorGridPiece[] gridPieces = FindObjectsOfType( typeof( UIEditorGridPiece ) ) as UIEditorGridPiece[];
		foreach( UIEditorGridPiece gridPiece in gridPieces )
		{
			gridPiece.MessageTarget = base.gameObject;
		}
		
		// Starts in tile mode before any level is loaded: every fence cleared to empty, fence
		// buttons hidden and inert, grid buttons live.
		ResetFences();
		DisableFenceButtons();
		EnableGridButtons();

		UpdateBlockCountLabels();
		UpdateBlockWeightLabels();
		
		UIManagerMS.Instance.HideDarkMask();
		((InputManager)FindObjectOfType(typeof(InputManager))).IgnoreCameraLayers = true;
		GameObject.Find( "FolderName" ).GetComponent<UILabel>().text = "(root directory)";

		// Must run before any file listing, since it sets the LevelFolderPath that OnLoad,
		// LoadLevel and OnSave build their paths from.
		loadConfig();
		(FindElement( "TransitionSlideLevelEditor", true ) as UITransitionSimpleSlide).Play(true, "SlideInFinished");

		// Without a Box login, BoxManager is asked to refresh its auth code; the login button
		// sprite is refreshed either way.
		if( !BoxManager.Instance.isLoggedIn )
		{
			BoxManager.Instance.refreshAuthCode( BOX_API_KEY, BOX_CLIENT_SECRET );
		}
		_updateBoxButtonStatus();
	}

	/// <summary>
	/// Callback named in LoadUI's slide transition, so the level is drawn onto the grid only after
	/// the slide-in has finished.
	/// </summary>
	public void SlideInFinished()
	{
		loadLevelData();

	}

	public override void UnloadUI()
	{
		base.UnloadUI();
		// Unregisters every editor piece found, the same set LoadUI pointed at this screen.
		UIEditorGridPiece[] gridPieces = FindObjectsOfType( typeof( UIEditorGridPiece ) ) as UIEditorGridPiece[];
		foreach( UIEditorGridPiece gridPiece in gridPieces )
		{
			gridPiece.unregister();
		}
	}

	private static Notify notify = null;
	
	protected override void Awake ()
	{
		// notify is static, so the first instance creates it and later instances share it.
		if (notify == null)
		    notify = new Notify (GetType ().Name);
		base.Awake ();
		Instance = this;
	}

	/// <summary>
	/// Returns from test play: slides back in, makes the input manager ignore camera layers and
	/// re-enables every grid piece.
	/// </summary>
	public void slideIn()
	{
		(FindElement( "TransitionSlideLevelEditor", true ) as UITransitionSimpleSlide).Play(true, "");
		UIManagerMS.Instance.HideDarkMask();
		((InputManager)FindObjectOfType(typeof(InputManager))).IgnoreCameraLayers = true;
		UIEditorGridPiece[] gridPieces = FindObjectsOfType( typeof( UIEditorGridPiece ) ) as UIEditorGridPiece[];
		foreach( UIEditorGridPiece gridPiece in gridPieces )
		{
			gridPiece.setEnabled( true );
		}
	}

	/// <summary>
	/// Mirror of slideIn used while testing: slides out, stops ignoring camera layers and disables
	/// every grid piece.
	/// </summary>
	public void slideOut()
	{
		(FindElement( "TransitionSlideLevelEditor", true ) as UITransitionSimpleSlide).Play(false, "");
		UIManagerMS.Instance.HideDarkMask();
		((InputManager)FindObjectOfType(typeof(InputManager))).IgnoreCameraLayers = false;
		UIEditorGridPiece[] gridPieces = FindObjectsOfType( typeof( UIEditorGridPiece ) ) as UIEditorGridPiece[];
		foreach( UIEditorGridPiece gridPiece in gridPieces )
		{
			gridPiece.setEnabled( false );
		}
	}
	
	public override bool OnBtnClose()
	{
		// try and chain the call.
		if( !base.OnBtnClose() )
		{
			// The base class refused the close, so nothing here is changed.
			return false;
		}
		
		// Marks the screen as in transition before popping it, and clears the game's testing flag
		// so play no longer counts as an editor test.
		isInTransition = true;
		UIControlInGame gameController = UIControlInGame.Instance;
		if( gameController != null )
		{
			gameController.TestingLevel = false;
		}
		UIManagerMS.Instance.PopScreen();
		return true;
	}


	// hand the level to the game for testing and slide the editor out.
	public void OnPlay( object sender )
	{
		// Serializes the board under the name "test level" and gives the XML to DataHolder as the
		// level to play, then puts the game screen into testing mode before the editor slides out.
		DataHolder.getSingleton().setLevel(SerializeLevel("test level"), "TEST LEVEL");
		UIControlInGame gameController = UIControlInGame.Instance;
		if( gameController != null )
		{
			gameController.TestingLevel = true;
			gameController.EnableUI( new Dictionary<string, string>() );
		}
		slideOut();
	}

	/// <summary>
	/// LevelFolderPath is the root set by loadConfig; the relative path is appended to it directly
	/// and holds '/'-prefixed segments such as "/a/b", or is empty at the root.
	/// </summary>
	string LevelFolderPath = string.Empty;
	string CurrentLevelFolderRelativePath = string.Empty;

	//Box stuff
	Dictionary<string, long> CurrentBoxFolderContents = new Dictionary<string, long>();
	/// <summary>
	/// Box navigation state filled by _updateFileListFromBox: the contents map names to ids, the
	/// parent id and name come from the same listing, and a folder id of 0 is treated as the root,
	/// which gets no "../" entry.
	/// </summary>
	long CurrentBoxFolderParentID = 0;
	string CurrentBoxFolderParentName = "(root)";
	long CurrentBoxFolderID = 0;

	/// <summary>
	/// Saves under the name typed in "LevelName" plus ".txt"; SerializeLevel receives that same
	/// file name, so it also appears in the XML comment.
	/// </summary>
	public void OnSave( object sender )
	{
		string levelName = (GameObject.Find( "LevelName" ).GetComponent<UIInput>()).text;

		string fullName = levelName + ".txt";
		if( BoxManager.Instance.isLoggedIn )
		{
			// Box uploads go from a file, so the XML is first written to "_upload.txt" under the
			// persistent data path as UTF-8 without a byte order mark.
			string tempFileName = Path.Combine( Application.persistentDataPath, "_upload.txt" );
			using( FileStream fileStream = new FileStream( tempFileName, FileMode.Create ) )
			{
				using( StreamWriter writer = new StreamWriter( fileStream, new UTF8Encoding( false ) ) )
				{
					writer.Write( SerializeLevel( fullName ) );
				}
			}

			// A name already in the last listing of the current Box folder is overwritten by id.
			// Otherwise a new file is uploaded, the folder's cache is cleared and the list is
			// rebuilt so the new entry shows.
			if( CurrentBoxFolderContents.ContainsKey( fullName ) )
			{
				BoxManager.Instance.updateFile( tempFileName, fullName, CurrentBoxFolderContents[fullName] );
			}
			else
			{
				BoxManager.Instance.uploadFile( tempFileName, fullName, CurrentBoxFolderID );
				BoxManager.Instance.clearFolderCacheForFolder( CurrentBoxFolderID );

				_clearFileList();
				_updateFileListFromBox();

				Transform fileListRoot = LevelFileButtonRef.transform.parent;
				fileListRoot.GetComponent<UIGrid>().Reposition();
			}
		}
		else
		{
			// Local saves go into the folder being browsed; FileMode.Create overwrites any file
			// with the same name.
			string fullPath = Path.Combine( LevelFolderPath + CurrentLevelFolderRelativePath, fullName );
			using( FileStream fileStream = new FileStream( fullPath, FileMode.Create ) )
			{
				using( StreamWriter writer = new StreamWriter( fileStream, new UTF8Encoding( false ) ) )
				{
					writer.Write( SerializeLevel( fullName ) );
				}
			}
		}
	}

	/// <summary>
	/// Slides the file list in and rebuilds it from Box when logged in, or from the local folder
	/// otherwise; LevelFilePressed calls it again after each folder change to refresh the listing.
	/// </summary>
	public void OnLoad( object sender )
	{
		LevelListShowing = true;
		TweenPosition position = LevelListPanelRef.GetComponent<TweenPosition>();
		position.enabled = true;
		position.Play( true );

		_clearFileList();
		_updateBoxButtonStatus();
		if( BoxManager.Instance.isLoggedIn )
		{
			_updateFileListFromBox();
		}
		else
		{
			_updateFileListFromFileSystem();
		}

		// The grid lays the buttons out only after all of them are parented under the template's
		// parent.
		Transform fileListRoot = LevelFileButtonRef.transform.parent;
		fileListRoot.GetComponent<UIGrid>().Reposition();
	}
	
	/// <summary>
	/// Buttons are told apart by their label: "../" goes up a folder, a leading '/' marks a folder,
	/// and anything else is a level name without its extension.
	/// </summary>
	public void LevelFilePressed( object sender )
	{
		GameObject btnRef = sender as GameObject;
		string lvlName = btnRef.transform.FindChild( "Label" ).GetComponent<UILabel>().text;
		if( lvlName.Equals( "../" ) ) // go up a directory
		{
			if( BoxManager.Instance.isLoggedIn )
			{
				CurrentBoxFolderID = CurrentBoxFolderParentID;
				GameObject.Find( "FolderName" ).GetComponent<UILabel>().text = CurrentBoxFolderParentName;
			}
			else
			{
				// Drops the last '/'-prefixed segment, so "/a/b" becomes "/a"; a path without any
				// '/' falls back to the root.
				if( CurrentLevelFolderRelativePath.Contains( "/" ) )
				{
					CurrentLevelFolderRelativePath = CurrentLevelFolderRelativePath.Substring( 0, CurrentLevelFolderRelativePath.LastIndexOf( "/" ) );
					GameObject.Find( "FolderName" ).GetComponent<UILabel>().text = CurrentLevelFolderRelativePath;
				}
				else
				{
					CurrentLevelFolderRelativePath = string.Empty;
					GameObject.Find( "FolderName" ).GetComponent<UILabel>().text = "(root directory)";
				}
			}
			OnLoad( null );
		}
		else if( lvlName[0] == '/' ) // descend into directory
		{
			if( BoxManager.Instance.isLoggedIn )
			{
				// Box folder names keep their leading '/', so the label is used as the listing key
				// unchanged.
				if( CurrentBoxFolderContents.ContainsKey( lvlName ) )
				{
					CurrentBoxFolderID = CurrentBoxFolderContents[lvlName];
					GameObject.Find( "FolderName" ).GetComponent<UILabel>().text = lvlName;
				}
			}
			else
			{
				// Local folder labels look like "/name", so appending builds paths such as "/a"
				// and then "/a/b".
				CurrentLevelFolderRelativePath = CurrentLevelFolderRelativePath + lvlName;
				GameObject.Find( "FolderName" ).GetComponent<UILabel>().text = CurrentLevelFolderRelativePath;
			}
			OnLoad( null );
		}
		else
		{
			// load
			if( BoxManager.Instance.isLoggedIn )
			{
				// Box files are keyed by their full name, so the ".txt" stripped for display is
				// added back to find the file id.
				string levelContents = BoxManager.Instance.getFileContents( CurrentBoxFolderContents[lvlName + ".txt"] );
				LoadLevel( lvlName, levelContents );
			}
			else
			{
				LoadLevel( lvlName );
			}
			// The list closes after a level is picked but stays open while browsing folders.
			FileListDismiss( sender );
		}
	}
	
	public void FileListDismiss( object sender )
	{
		if( LevelListShowing )
		{
			LevelListShowing = false;
			TweenPosition position = LevelListPanelRef.GetComponent<TweenPosition>();
			position.enabled = true;
			position.Play( false );
		}
	}
	
	/// <summary>
	/// Loads a level by path from the folder being browsed; the second overload loads XML text
	/// already in memory. Both set the override fields and then run loadLevelData.
	/// </summary>
	public void LoadLevel( string levelName )
	{
		(GameObject.Find( "LevelName" ).GetComponent<UIInput>()).text = levelName;
		OverrideLevelLoadMethod = LevelLoadMethod.FromFile;
		OverrideLevelData = Path.Combine( LevelFolderPath + CurrentLevelFolderRelativePath, levelName ) + ".txt";
		loadLevelData();
	}

	public void LoadLevel( string levelName, string levelContent )
	{
		(GameObject.Find( "LevelName" ).GetComponent<UIInput>()).text = levelName;
		OverrideLevelLoadMethod = LevelLoadMethod.DirectData;
		OverrideLevelData = levelContent;
		OverrideLevelName = levelName;
		loadLevelData();
	}
	
	/// <summary>
	/// Paints the touched cell with the selected palette tile, or moves the player marker when the
	/// player toggle is active; nothing happens before a tile is chosen.
	/// </summary>
	public void OnGridTouch( object sender )
	{
		GameObject gridButton = sender as GameObject;
		if( PlacingPlayer )
		{
			PlayerSprite.transform.position = gridButton.transform.position;
		}
		else if( CurrentTileSprite != null )
		{
			UISlicedSprite backgroundSprite = gridButton.transform.FindChild( "Background" ).GetComponent<UISlicedSprite>();
			string spriteName = backgroundSprite.spriteName;
			// Hole and switch tiles carry a group index 0 to 3 in their name, and touching again
			// advances it. A cell showing "editor_tile_hole_3" becomes "editor_tile_hole_0", and a
			// cell whose name has no trailing digit starts at 0. The index is read from the last
			// character of whatever the cell showed before.
			if( CurrentTileSprite.spriteName == "editor_tile_hole" )
			{
				int holeIndex = 0;
				if( getHoleIndex( backgroundSprite.spriteName, out holeIndex ) )
				{
					holeIndex++;
					if( holeIndex >= 4 )
					{
						holeIndex = 0;
					}
				}
				
				string holeName = CurrentTileSprite.spriteName + "_" + holeIndex;
				backgroundSprite.spriteName = holeName;
			}
			else if( CurrentTileSprite.spriteName == "editor_tile_switch" )
			{
				int holeIndex = 0;
				if( getSwitchIndex( backgroundSprite.spriteName, out holeIndex ) )
				{
					holeIndex++;
					if( holeIndex >= 4 )
					{
						holeIndex = 0;
					}
				}
				
				string holeName = CurrentTileSprite.spriteName + "_" + holeIndex;
				backgroundSprite.spriteName = holeName;
			}
			else
			{
				backgroundSprite.spriteName = CurrentTileSprite.spriteName;
			}
			// Painting a ramp onto a ramp rotates it a quarter turn, after snapping the angle to
			// the nearest multiple of 90: 268 becomes 270 and then 360. Every other paint resets
			// the rotation to 0, the ramp's default up direction.
			if( CurrentTileSprite.spriteName == "editor_tile_ramp" &&
			    spriteName == "editor_tile_ramp" )
			{
				float desiredZ = backgroundSprite.transform.localEulerAngles.z;
				desiredZ = Mathf.Round( desiredZ / 90.0f ) * 90;
				desiredZ += 90.0f;
				backgroundSprite.transform.localEulerAngles = new Vector3( 0, 0, desiredZ );
			}
			else
			{
				backgroundSprite.transform.localEulerAngles = new Vector3( 0, 0, 0 );
			}
			backgroundSprite.MakePixelPerfect();
			backgroundSprite.MarkAsChanged();
			
			// The counts depend on how many block and crate cells exist, so they are refreshed
			// after every paint.
			UpdateBlockCountLabels();
		}
	}

	/// <summary>
	/// Cycles a fence through plain filled and switch groups 0 to 3, then back to plain filled. An
	/// empty fence is not in the list, so its index -1 becomes 0 and it turns plain filled. In
	/// clearing mode the result is always empty instead.
	/// </summary>
	public void OnFenceTouch( object sender )
	{
		GameObject fenceButton = sender as GameObject;
		UISprite fenceBackgroundSprite = fenceButton.transform.FindChild( "Background" ).GetComponent<UISprite>();
		string[] sprites = new string[] {
			"editor_fence_filled",
			"editor_fence_filled_0",
			"editor_fence_filled_1",
			"editor_fence_filled_2",
			"editor_fence_filled_3"
		};

		int currentIndex = -1;
		for( int i = 0; i < sprites.Length; i++ )
		{
			if( fenceBackgroundSprite.spriteName.Equals( sprites[i] ) )
			{
				currentIndex = i;
				break;
			}
		}

		currentIndex++;
		if( currentIndex >= sprites.Length )
		{
			currentIndex = 0;
		}
		string spriteName = sprites[currentIndex];
		if( ClearingFences )
		{
			spriteName = "editor_fence_empty";
		}
		fenceBackgroundSprite.spriteName = spriteName;
		fenceBackgroundSprite.MakePixelPerfect();
		fenceBackgroundSprite.MarkAsChanged();
	}

	/// <summary>
	/// Leaves fences visible only when filled and makes every fence ignore touches, which is the
	/// look used while painting tiles.
	/// </summary>
	public void DisableFenceButtons()
	{
		if( !FenceRootRef )
		{
			return;
		}

		for( int r = 0; r < FenceRootRef.transform.childCount; r++ )
		{
			GameObject fencePiece = FenceRootRef.transform.GetChild( r ).gameObject;
			for( int c = 0; c < fencePiece.transform.childCount; c++ )
			{
				GameObject fenceControl = fencePiece.transform.GetChild( c ).gameObject;
				UISprite fenceBackgroundSprite = fenceControl.transform.FindChild( "Background" ).GetComponent<UISprite>();
				bool fenceFilled = fenceBackgroundSprite.spriteName.Contains( "editor_fence_filled" );
				fenceControl.collider.enabled = false;
				fenceControl.GetComponent<UIEditorGridPiece>().enabled = false;
				if( !fenceFilled )
				{
					fenceBackgroundSprite.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Only children whose names contain "Row" hold grid cells; other children of the grid root are
	/// skipped.
	/// </summary>
	public void DisableGridButtons()
	{
		if( !GridRootRef )
		{
			return;
		}

		for( int r = 0; r < GridRootRef.transform.childCount; r++ )
		{
			GameObject gridPiece = GridRootRef.transform.GetChild( r ).gameObject;
			if( gridPiece.name.Contains( "Row" ) )
			{
				for( int c = 0; c < gridPiece.transform.childCount; c++ )
				{
					GameObject gridControl = gridPiece.transform.GetChild( c ).gameObject;
					gridControl.collider.enabled = false;
					gridControl.GetComponent<UIEditorGridPiece>().enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Shows every fence, empty ones included, and makes them all touchable for fence editing.
	/// </summary>
	public void EnableFenceButtons()
	{
		if( !FenceRootRef )
		{
			return;
		}

		for( int r = 0; r < FenceRootRef.transform.childCount; r++ )
		{
			GameObject fencePiece = FenceRootRef.transform.GetChild( r ).gameObject;
			for( int c = 0; c < fencePiece.transform.childCount; c++ )
			{
				GameObject fenceControl = fencePiece.transform.GetChild( c ).gameObject;
				UISprite fenceBackgroundSprite = fenceControl.transform.FindChild( "Background" ).GetComponent<UISprite>();
				fenceControl.collider.enabled = true;
				fenceControl.GetComponent<UIEditorGridPiece>().enabled = true;
				fenceBackgroundSprite.enabled = true;
			}
		}
	}
	
	public void EnableGridButtons()
	{
		if( !GridRootRef )
		{
			return;
		}

		for( int r = 0; r < GridRootRef.transform.childCount; r++ )
		{
			GameObject gridPiece = GridRootRef.transform.GetChild( r ).gameObject;
			if( gridPiece.name.Contains( "Row" ) )
			{
				for( int c = 0; c < gridPiece.transform.childCount; c++ )
				{
					GameObject gridControl = gridPiece.transform.GetChild( c ).gameObject;
					gridControl.collider.enabled = true;
					gridControl.GetComponent<UIEditorGridPiece>().enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Empties every fence sprite but leaves visibility and colliders as they were.
	/// </summary>
	public void ResetFences()
	{
		if( !FenceRootRef )
		{
			return;
		}

		for( int r = 0; r < FenceRootRef.transform.childCount; r++ )
		{
			GameObject fencePiece = FenceRootRef.transform.GetChild( r ).gameObject;
			for( int c = 0; c < fencePiece.transform.childCount; c++ )
			{
				GameObject fenceControl = fencePiece.transform.GetChild( c ).gameObject;
				UISprite fenceBackgroundSprite = fenceControl.transform.FindChild( "Background" ).GetComponent<UISprite>();
				fenceBackgroundSprite.spriteName = "editor_fence_empty";
				fenceBackgroundSprite.MarkAsChanged();
			}
		}
	}
	
	/// <summary>
	/// Selecting the toggle that is already active does nothing. A new toggle is highlighted
	/// yellow, the old one returns to white, and the new toggle's "Tile" child becomes the paint
	/// source.
	/// </summary>
	public void ToggleTile( object sender )
	{
		GameObject TileButton = sender as GameObject;
		if( TileButton != CurrentTileToggle )
		{
			if( CurrentTileToggle != null )
			{
				CurrentTileToggle.transform.FindChild( "Background" ).GetComponent<UISlicedSprite>().color = Color.white;
			}
			CurrentTileToggle = TileButton;
			CurrentTileToggle.transform.FindChild( "Background" ).GetComponent<UISlicedSprite>().color = Color.yellow;

			CurrentTileSprite = CurrentTileToggle.transform.FindChild( "Tile" ).GetComponent<UISprite>();

			// Any name containing "Toggle_Fence" switches to fence mode; only the exact name
			// places fences, and other fence toggles clear them.
			if( TileButton.name.Contains( "Toggle_Fence" ) )
			{
				EnableFenceButtons();
				DisableGridButtons();
				if( TileButton.name == "Toggle_Fence" )
				{
					ClearingFences = false;
				}
				else
				{
					ClearingFences = true;
				}
			}
			else
			{
				DisableFenceButtons();
				EnableGridButtons();
			}
			
			if( TileButton.name == "Toggle_Player" )
			{
				PlacingPlayer = true;
			}
			else
			{
				PlacingPlayer = false;
			}
		}
	}
	
	/// <summary>
	/// Flips the hidden flag, then plays the panel's tween forward to show it or backward to hide
	/// it.
	/// </summary>
	public void ShowHideSettings( object sender )
	{
		SettingsPanelDismissed = !SettingsPanelDismissed;
		TweenPosition position = SettingsPanelRef.GetComponent<TweenPosition>();
		position.enabled = true;
		position.Play( !SettingsPanelDismissed );
	}

	/// <summary>
	/// Rebuilds the order preview from the "Order_Input" text. The first child of the preview root
	/// is kept as a template; all other children are destroyed, and the template stays hidden until
	/// the decoded order has an entry.
	/// </summary>
	public void ValidateOrder( object sender )
	{
		UIInput orderInput = GameObject.Find( "Order_Input" ).GetComponent<UIInput>();
		if( orderInput )
		{
			List<Transform> previews = new List<Transform>();
			for( int i = 1; i < OrderPreviewRoot.childCount; i++ )
			{
				previews.Add( OrderPreviewRoot.GetChild( i ) );
			}
			for( int i = 0; i < previews.Count; i++ )
			{
				Destroy( previews[i].gameObject );
			}
			OrderPreviewRoot.GetChild( 0 ).gameObject.SetActive( false );

			List<KeyValuePair<int, int>> matchOrder = LvlReader.decodeMatchOrderString( orderInput.text );

			if( matchOrder == null )
			{
				// nothing to do.
				return;
			}

			// Each decoded pair is a block color index and a count. The first pair reuses the
			// template and later ones are clones, each 32 units further right. A pair with key 2
			// and value 5 shows the third color labelled "5".
			int previewIndex = 0;
			foreach( KeyValuePair<int, int> pair in matchOrder )
			{
				Transform block = null;
				if( previewIndex == 0 )
				{
					block = OrderPreviewRoot.GetChild( 0 );
					block.gameObject.SetActive( true );
				}
				else
				{
					block = Instantiate( OrderPreviewRoot.GetChild( 0 ) ) as Transform;
					block.parent = OrderPreviewRoot;
					block.localScale = Vector3.one;
					block.localRotation = Quaternion.identity;
					block.gameObject.layer = OrderPreviewRoot.gameObject.layer;
				}

				block.FindChild( "Block" ).GetComponent<UISprite>().color = blockColors[pair.Key];
				block.FindChild( "Number" ).GetComponent<UILabel>().text = pair.Value.ToString();
				block.localPosition = new Vector3( previewIndex * 32, 0, 0 );
				previewIndex++;
			}
		}
	}

	/// <summary>
	/// Rebuilds the recipe preview the same way as the order preview, with one entry per decoded
	/// recipe list.
	/// </summary>
	public void ValidateRecipe( object sender )
	{
		UIInput recipeInput = GameObject.Find( "Recipe_Input" ).GetComponent<UIInput>();
		if( recipeInput )
		{
			List<Transform> previews = new List<Transform>();
			for( int i = 1; i < RecipePreviewRoot.childCount; i++ )
			{
				previews.Add( RecipePreviewRoot.GetChild( i ) );
			}
			for( int i = 0; i < previews.Count; i++ )
			{
				Destroy( previews[i].gameObject );
			}
			RecipePreviewRoot.GetChild( 0 ).gameObject.SetActive( false );
			
			List<List<int>> recipes = LvlReader.decodeRecipeString( recipeInput.text );
			
			if( recipes == null )
			{
				// nothing to do.
				return;
			}
			
			int previewIndex = 0;
			foreach( List<int> pair in recipes )
			{
				Transform recipe = null;
				if( previewIndex == 0 )
				{
					recipe = RecipePreviewRoot.GetChild( 0 );
					recipe.gameObject.SetActive( true );
				}
				else
				{
					recipe = Instantiate( RecipePreviewRoot.GetChild( 0 ) ) as Transform;
					recipe.parent = RecipePreviewRoot;
					recipe.localScale = Vector3.one;
					recipe.localRotation = Quaternion.identity;
					recipe.gameObject.layer = RecipePreviewRoot.gameObject.layer;
				}

				recipe.localPosition = new Vector3( previewIndex * 32, 0, 0 );

				// Within an entry all sprites are hidden, then the "Player" child is shown. For
				// each block in the recipe, the child named by its position ("0", "1", ...) is
				// shown in that block's color, so a recipe [1, 4] lights children "0" and "1" in
				// colors 1 and 4.
				for( int i = 0; i < recipe.transform.childCount; i++ )
				{
					recipe.transform.GetChild( i ).GetComponent<UISprite>().enabled = false;
				}
				
				recipe.transform.FindChild( "Player" ).GetComponent<UISprite>().enabled = true;
				for( int i = 0; i < pair.Count; i++ )
				{
					recipe.transform.GetChild( i ).GetComponent<UISprite>().enabled = false;
					Transform blockColor = recipe.transform.FindChild( i.ToString() );
					if( i < pair.Count )
					{
						blockColor.GetComponent<UISprite>().enabled = true;
						blockColor.GetComponent<UISprite>().color = blockColors[pair[i]];
					}
					else
					{
						blockColor.GetComponent<UISprite>().enabled = false;
					}
				}
				
				previewIndex++;
			}
		}
	}

	// handle toggling the checkbox of a block color listing.
	public void BlockWeightCheckChanged( bool v )
	{
		UpdateBlockCountLabels();
	}
	
	// handle the 'plus/minus' buttons.
	public void BlockWeightPlus( object sender )
	{
		// The sender's parent name is the color index. Each press moves the weight by 0.01 within
		// 0.01 to 2.00, so 0.01 minus 0.01 stays at 0.01.
		int blockIndex = findBlock( sender );
		BlockWeights[blockIndex] = Mathf.Clamp( BlockWeights[blockIndex] + 0.01f, 0.01f, 2.00f );
		UpdateBlockCountLabels();
		UpdateBlockWeightLabels();
	}

	public void BlockWeightMinus( object sender )
	{
		int blockIndex = findBlock( sender );
		BlockWeights[blockIndex] = Mathf.Clamp( BlockWeights[blockIndex] - 0.01f, 0.01f, 2.00f );
		UpdateBlockCountLabels();
		UpdateBlockWeightLabels();
	}


	/// <summary>
	/// Puts every weight back to the reader's base weights; the base array must be at least as long
	/// as BlockWeights.
	/// </summary>
	public void BlockWeightReset( object sender )
	{
		float[] baseWeights = LvlReader.getBaseColorWeights();
		for( int i = 0; i < BlockWeights.Length; i++ )
		{
			BlockWeights[i] = baseWeights[i];
		}
		UpdateBlockCountLabels();
		UpdateBlockWeightLabels();
	}

	/// <summary>
	/// Weight rows are named by index, so a button under the row named "3" edits BlockWeights[3]; a
	/// name that is not a number throws.
	/// </summary>
	private int findBlock( object sender )
	{
		return int.Parse( (sender as GameObject).transform.parent.name );
	}

	/// <summary>
	/// Refreshes each weight row: the checkbox background takes the block's color, and the weight
	/// shows two decimals, grey while it equals the base weight and black once changed.
	/// </summary>
	private void UpdateBlockWeightLabels()
	{
		float[] baseWeights = LvlReader.getBaseColorWeights();
		for( int i = 0; i < BlockWeightRef.transform.childCount; i++ )
		{
			BlockWeightRef.transform.GetChild( i ).FindChild( "Checkbox" ).FindChild( "Background" ).GetComponent<UISprite>().color = blockColors[i];
			UILabel weightText = BlockWeightRef.transform.GetChild( i ).FindChild( "Weight" ).GetComponent<UILabel>();
			weightText.text = BlockWeights[i].ToString( "0.00" );
			weightText.color = BlockWeights[i] == baseWeights[i] ? Color.grey : Color.black;


		}
	}

	/// <summary>
	/// Counts cells whose grid value is from 2 to 22, keeping value 3 apart as crates.
	/// GridOperations then splits both counts across the checked colors by weight, with unchecked
	/// colors at weight 0. Each row's label reads "blocks/crates", for example "4/1".
	/// </summary>
	private void UpdateBlockCountLabels()
	{
		int[,] gridData = getGridData();

		int blockCount = 0;
		int crateCount = 0;

		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				int type = gridData[r, c];
				if( type > 1 && type <= 22 )
				{
					if( type == 3 ) // crates aren't included in distributions
					{
						crateCount++;
					}
					else
					{
						blockCount++;
					}
				}
			}
		}

		float[] weights = new float[BlockWeights.Length];
		for( int i = 0; i < BlockWeightRef.transform.childCount; i++ )
		{
			bool includeColor = BlockWeightRef.transform.GetChild( i ).FindChild( "Checkbox" ).GetComponent<UICheckbox>().isChecked;
			weights[i] = includeColor ? BlockWeights[i] : 0.0f;
		}

		int[] distributionBlock = null;
		GridOperations.getColorDistributionForBlockCount( blockCount, ref weights, out distributionBlock );
		// The block distribution is copied before the crate call, so it stays separate from
		// whatever array that call hands back.
		distributionBlock = (int[])distributionBlock.Clone();
		
		int[] distributionCrate = null;
		GridOperations.getColorDistributionForBlockCount( crateCount, ref weights, out distributionCrate );

		for( int i = 0; i < BlockWeightRef.transform.childCount; i++ )
		{
			UILabel countText = BlockWeightRef.transform.GetChild( i ).FindChild( "Count" ).GetComponent<UILabel>();
			countText.text = distributionBlock[i] + "/" + distributionCrate[i];
		}
	}
	
	/// <summary>
	/// Cells are found by name: row r under "Row_r", column c as "Grid_0" followed by c, so row 2
	/// column 5 is Row_2/Grid_05/Background.
	/// </summary>
	private UISlicedSprite getGridSprite( int r, int c )
	{
		Transform rowTform = GridRootRef.transform.FindChild( "Row_" + r );
		Transform gridControlTform = rowTform.FindChild( "Grid_0" + c );
		UISlicedSprite gridBackground = gridControlTform.FindChild( "Background" ).GetComponent<UISlicedSprite>();
		return gridBackground;
	}

	/// <summary>
	/// A fence between cells in the same row (the columns differ) lives under "Row_r", and one
	/// between cells in the same column lives under "Col_c". Either way the child is "0" plus the
	/// smaller index, so the fence between (2,3) and (2,4) is Row_2/03.
	/// </summary>
	private UISprite getFenceSprite( int rA, int cA, int rB, int cB )
	{
		int cDif = cB - cA;
		bool rows = cDif != 0;
		UISprite fenceBG = null;
		if( rows )
		{
			Transform colTform = FenceRootRef.transform.FindChild( "Row_" + rA );
			int readColB = Mathf.Min( cA, cB );
			Transform fenceControlTform = colTform.FindChild( "0" + readColB );
			fenceBG = fenceControlTform.FindChild( "Background" ).GetComponent<UISprite>();
		}
		else
		{
			Transform colTform = FenceRootRef.transform.FindChild( "Col_" + cA );
			int readRowB = Mathf.Min( rA, rB );
			Transform fenceControlTform = colTform.FindChild( "0" + readRowB );
			fenceBG = fenceControlTform.FindChild( "Background" ).GetComponent<UISprite>();
		}
		return fenceBG;
	}

	/// <summary>
	/// Reads the board back from sprite names, indexed [row, column] in editor order before any
	/// flip; a name missing from spriteNameToGridValue reads as 0.
	/// </summary>
	private int[,] getGridData()
	{
		int[,] data = new int[Rows, Columns];
		
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				UISlicedSprite sprite = getGridSprite( r, c );
				if( spriteNameToGridValue.ContainsKey( sprite.spriteName ) )
				{
					data[r, c] = spriteNameToGridValue[sprite.spriteName];
				}
				else
				{
					data[r, c] = 0;
				}
			}
		}
		
		return data;
	}
	
	/// <summary>
	/// Finds the cell whose world position lies within 0.05 of the player marker. If none does, the
	/// loops run out and r and c end as Rows and Columns.
	/// </summary>
	private void getPlayerPosition( out int r, out int c )
	{
		r = 0;
		c = 0;
		
		for( r = 0; r < Rows; r++ )
		{
			for( c = 0; c < Columns; c++ )
			{
				UISlicedSprite sprite = getGridSprite( r, c );
				if( Vector3.Distance( sprite.transform.position, PlayerSprite.transform.position ) < 0.05f )
				{
					return;
				}
			}
		}
	}

	// using the available data, write the sprites for the grid to the screen.
	private void loadLevelData()
	{
		string LevelName = string.Empty;
		// LevelName is used only at the end, for the name field, with its folder and extension
		// stripped.
		switch( OverrideLevelLoadMethod )
		{
		case LevelLoadMethod.FromFile:
			LevelName = OverrideLevelData;
			LvlReader.loadLevelFileDirect( OverrideLevelData );
			break;
		case LevelLoadMethod.DirectData:
			LevelName = OverrideLevelName;
			LvlReader.loadLevelString( OverrideLevelData, OverrideLevelName );
			break;
		// Skip loads nothing, so the grid shows whatever level the reader already holds.
		default:
			LevelName = DataHolder.getSingleton().getLevelName();
			break;
		}

		// Fences are emptied first, since only the fences in the level data are filled below.
		ResetFences();

		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				UISlicedSprite sprite = getGridSprite( r, c );
				// Rotation is cleared before the ramp check below may set it.
				sprite.transform.localEulerAngles = Vector3.zero;
				int readRow = LvlReader.getRows() - 1 - r; // remember, swift is upside down from normal coordinates
				int gridType = 0;
				// Cells beyond the reader's rows or columns get type 0.
				if( r < LvlReader.getRows() && c < LvlReader.getCols() )
				{
					gridType = (int)LvlReader.getGridTypeAt( c, readRow );
				}
				// Every sprite name with this grid value is applied. Several names share the hole
				// and switch values, so those cells are renamed into indexed groups further down.
				foreach( KeyValuePair<string, int> pair in spriteNameToGridValue )
				{
					if( pair.Value == gridType )
					{
						sprite.spriteName = pair.Key;
						sprite.MakePixelPerfect();
					}
					// The direction tag is checked once per cell, when the loop reaches the ramp
					// key, whatever the cell's type. An x below 0 gives 90 degrees, otherwise a y
					// below 0 gives 180, otherwise an x above 0 gives 270, and anything else gives
					// 0. This matches what SerializeLevel writes.
					if( pair.Key == "editor_tile_ramp" )
					{
						Dictionary<string, string> tags = LvlReader.getObstacleTags( c, readRow );
						if( tags != null )
						{
							if( tags.ContainsKey( "direction" ) )
							{
								string compVectorString = tags["direction"];
								int x, y;
								string[] tokens = compVectorString.Split( new char[] { ',' } );
								if( tokens.Length == 2 )
								{
									x = int.Parse( tokens[0] );
									y = int.Parse( tokens[1] );
									if( x < 0 )
									{
										sprite.transform.localEulerAngles = new Vector3( 0, 0, 90 );
									}
									else if( y < 0 )
									{
										sprite.transform.localEulerAngles = new Vector3( 0, 0, 180 );
									}
									else if( x > 0 )
									{
										sprite.transform.localEulerAngles = new Vector3( 0, 0, 270 );
									}
									else
									{
										sprite.transform.localEulerAngles = Vector3.zero;
									}
								}
							}
						}
					}
				}
				
				// The player marker moves to the cell whose flipped row and column match the
				// reader's player position.
				if( readRow == LvlReader.getPlayerRow() &&
				    c == LvlReader.getPlayerCol() )
				{
					PlayerSprite.transform.position = sprite.transform.position;
				}
			}
		}

		// Each fence pair holds two level coordinates; both rows are flipped into editor rows
		// before the fence sprite between them is looked up.
		List<KeyValuePair<Vector2, Vector2>> fenceValues = LvlReader.getFenceValues();
		foreach( KeyValuePair<Vector2, Vector2> fencePair in fenceValues )
		{
			int cA = (int)fencePair.Key.x;
			int rA = LvlReader.getRows() - 1 - (int)fencePair.Key.y; // remember, swift is upside down from normal coordinates
			int cB = (int)fencePair.Value.x;
			int rB = LvlReader.getRows() - 1 - (int)fencePair.Value.y; // remember, swift is upside down from normal coordinates
			UISprite fenceSprite = getFenceSprite( rA, cA, rB, cB );
			fenceSprite.spriteName = "editor_fence_filled";
			fenceSprite.MakePixelPerfect();
		}
		
		// 'connect' the holes - holes should all be set after loading obstacles.
		int holeIndex = 0;
		// Holes are grouped by their connections tag. The first unvisited hole takes the next
		// index, and every cell it lists, as "col,row" pairs split by ';', gets the same name and
		// is marked visited. The index wraps after 3, so a fifth group reuses index 0.
		bool[,] connected = new bool[Columns, Rows];
		
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				connected[c, r] = false;
			}
		}
		
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				UISlicedSprite sprite = getGridSprite( r, c );
				if( sprite.spriteName.Contains( "editor_tile_hole" ) &&
				    !connected[c, r] )
				{
					string spriteName = "editor_tile_hole_" + holeIndex;
					sprite.spriteName = spriteName;
					sprite.MakePixelPerfect();
					sprite.MarkAsChanged();
					connected[c, r] = true;
					
					// search for names of given connections.
					int readRow = LvlReader.getRows() - 1 - r; // remember, swift is upside down from normal coordinates
					Dictionary<string, string> tags = LvlReader.getObstacleTags( c, readRow );
					if( tags.ContainsKey( "connections" ) )
					{
						string[] tokens = tags["connections"].Split( new char[] { ';' } );
						for( int i = 0; i < tokens.Length; i++ )
						{
							string[] rc = tokens[i].Split( new char[] { ',' } );
							if( rc.Length == 2 )
							{
								int readCol = int.Parse( rc[0] );
								int editorReadRow = int.Parse( rc[1] );
								editorReadRow = LvlReader.getRows() - 1 - editorReadRow; // remember, swift is upside down from normal coordinates
								// connected is indexed [column, row], unlike the grid data.
								connected[readCol, editorReadRow] = true;
								UISlicedSprite sprite2 = getGridSprite( editorReadRow, readCol );
								sprite2.spriteName = spriteName;
								sprite2.MakePixelPerfect();
								sprite2.MarkAsChanged();
							}
						}
					}
					
					holeIndex++;
					if( holeIndex >= 4 )
					{
						holeIndex = 0;
					}
				}
			}
		}

		// 'connect' the switches - switches should all be set after loading obstacles.
		int switchIndex = 0;
		// Switches get indices the same way, but their connections are fence midpoints rather than
		// cells. A value such as "2.5,4" floors and ceils to columns 2 and 3 on row 4, so the
		// fence between those cells, after the row flip, gets "editor_fence_filled_" plus the
		// switch's index.
		bool[,] connected2 = new bool[Columns, Rows];
		
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				connected2[c, r] = false;
			}
		}
		
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				UISlicedSprite sprite = getGridSprite( r, c );
				if( sprite.spriteName.Contains( "editor_tile_switch" ) &&
				   !connected2[c, r] )
				{
					string spriteName = "editor_tile_switch_" + switchIndex;
					sprite.spriteName = spriteName;
					sprite.MakePixelPerfect();
					sprite.MarkAsChanged();
					connected2[c, r] = true;
					
					// search for names of given connections.
					int readRow = LvlReader.getRows() - 1 - r; // remember, swift is upside down from normal coordinates
					Dictionary<string, string> tags = LvlReader.getObstacleTags( c, readRow );
					if( tags.ContainsKey( "connections" ) )
					{
						string[] tokens = tags["connections"].Split( new char[] { ';' } );
						for( int i = 0; i < tokens.Length; i++ )
						{
							string[] c1c2r = tokens[i].Split( new char[] { ',' } );
							if( c1c2r.Length == 2 || c1c2r.Length == 3 )
							{
								// load in a fence instead.
								float cA = float.Parse( c1c2r[0], System.Globalization.CultureInfo.InvariantCulture );
								float rA = float.Parse( c1c2r[1], System.Globalization.CultureInfo.InvariantCulture );
								
								// A .5 in the column picks the fence between side-by-side cells,
								// and a .5 in the row picks the fence between stacked cells.
								int cB = Mathf.FloorToInt( cA );
								int cA2 = Mathf.CeilToInt( cA );
								
								int rB = Mathf.FloorToInt( rA );
								int rA2 = Mathf.CeilToInt( rA );

								rB = LvlReader.getRows() - 1 - rB;
								rA2 = LvlReader.getRows() - 1 - rA2;
								UISprite sprite2 = getFenceSprite( rB, cB, rA2, cA2 );
								string spriteName2 = "editor_fence_filled_" + switchIndex;
								sprite2.spriteName = spriteName2;
								sprite2.MakePixelPerfect();
								sprite2.MarkAsChanged();
							}
						}
					}
					
					switchIndex++;
					if( switchIndex >= 4 )
					{
						switchIndex = 0;
					}
				}
			}
		}

		
		// Fills the rule inputs from the reader. Scores of 0 or less leave their field empty,
		// which matches SerializeLevel writing only scores above 0.
		GameObject.Find( "LevelName" ).GetComponent<UIInput>().text = Path.GetFileNameWithoutExtension( LevelName );
		GameObject.Find( "Matches_Input" ).GetComponent<UIInput>().text = LvlReader.getNumTurns( true ).ToString();

		int parScore = LvlReader.getParScore3( true );
		if( parScore > 0 )
		{
			GameObject.Find( "ParScore_Input" ).GetComponent<UIInput>().text = parScore.ToString();
		}
		else
		{
			GameObject.Find( "ParScore_Input" ).GetComponent<UIInput>().text = string.Empty;
		}

		int star2Score = LvlReader.getParScore2( true );
		if( star2Score > 0 )
		{
			GameObject.Find( "Star2Score_Input" ).GetComponent<UIInput>().text = star2Score.ToString();
		}
		else
		{
			GameObject.Find( "Star2Score_Input" ).GetComponent<UIInput>().text = string.Empty;
		}

		int star1Score = LvlReader.getParScore( true );
		if( star1Score > 0 )
		{
			GameObject.Find( "Star1Score_Input" ).GetComponent<UIInput>().text = star1Score.ToString();
		}
		else
		{
			GameObject.Find( "Star1Score_Input" ).GetComponent<UIInput>().text = string.Empty;
		}
		
		// Each preview is rebuilt right after its text is set.
		GameObject.Find( "Order_Input" ).GetComponent<UIInput>().text = LvlReader.getMatchOrderString();
		ValidateOrder( null );
		
		GameObject.Find( "Recipe_Input" ).GetComponent<UIInput>().text = LvlReader.getRecipeString();
		ValidateRecipe( null );

		GameObject.Find( "BossFight_Checkbox" ).GetComponent<UICheckbox>().isChecked = LvlReader.getIsBossFight();
		
		// A weight of 0 in the level marks the color as unused: its checkbox is cleared and its
		// weight reset to the base, so re-checking starts from there. Any other weight is taken as
		// it is.
		float[] weights = LvlReader.getColorWeights();
		float[] baseWeights = LvlReader.getBaseColorWeights();
		for( int i = 0; i < weights.Length; i++ )
		{
			UICheckbox checkbox = BlockWeightRef.transform.GetChild( i ).FindChild( "Checkbox" ).GetComponent<UICheckbox>();
			if( weights[i] == 0 )
			{
				checkbox.isChecked = false;
				BlockWeights[i] = baseWeights[i];
			}
			else
			{
				checkbox.isChecked = true;
				BlockWeights[i] = weights[i];
			}
		}

		UpdateBlockWeightLabels();

		UpdateBlockCountLabels();

		// Enabling and then disabling leaves filled fences shown, empty ones hidden and every
		// fence inert, so the board starts in tile mode.
		EnableFenceButtons();
		DisableFenceButtons();
	}

	// save all the elements to XML that we have an interest in.
	private string SerializeLevel( string levelName )
	{
		// Writes the board as XML trimmed to the bounding box of cells with a value above 0.
		// Coordinates are relative to that box, with y = r1 - r counting up from its last editor
		// row; with filled rows 2 to 7, row 3 becomes y 4.
		int[,] gridValues = getGridData();
		
		// compute the bounding box.
		int r0 = 9;
		// r0 and c0 start at 9 and 6, the last row and column of the default 10 by 7 grid, and
		// fall to the smallest filled index; r1 and c1 start at 0 and rise to the largest.
		int c0 = 6;
		int r1 = 0;
		int c1 = 0;
		int crateCount = 0;
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				if( gridValues[r, c] > 0 )
				{
					r0 = Mathf.Min( r0, r );
					c0 = Mathf.Min( c0, c );
					r1 = Mathf.Max( r1, r );
					c1 = Mathf.Max( c1, c );
					if( gridValues[r, c] == (int)LevelReader.BOARD_POS_TYPE.CRATE )
					{
						crateCount++;
					}
				}
			}
		}
		
		XmlDocument doc = new XmlDocument();
		XmlElement rootElement = doc.CreateElement( "LevelData" );
		doc.AppendChild( rootElement );

		string commentString = string.Empty;
		
		// grid size
		XmlElement gridSize = doc.CreateElement( "GridSize" );
		// With filled columns 1 to 5 and rows 2 to 7, the size is 5 cols by 6 rows.
		gridSize.SetAttribute( "cols", ( c1 - c0 + 1 ).ToString() );
		gridSize.SetAttribute( "rows", ( r1 - r0 + 1 ).ToString() );
		
		rootElement.AppendChild( gridSize );
		
		// grid rows
		XmlElement gridRows = doc.CreateElement( "Cols" );
		rootElement.AppendChild( gridRows );
		
		// Each editor row becomes a "Col" element indexed r1 - r, with its cells written as 'A'
		// plus the grid value, so value 2 becomes 'C'.
		for( int r = r0; r <= r1; r++ )
		{
			XmlElement rowElement = doc.CreateElement( "Col" );
			rowElement.SetAttribute( "index", ( r1 - r ).ToString() );
			string rowString = string.Empty;
			for( int c = c0; c <= c1; c++ )
			{
				char blockChar = 'A';
				blockChar += (char)gridValues[r, c];
				rowString += blockChar;
			}
			rowElement.SetAttribute( "row", rowString );
			gridRows.AppendChild( rowElement );
		}
		
		// fences
		XmlElement fences = doc.CreateElement( "Fences" );
		rootElement.AppendChild( fences );
		
		// column fences
		for( int c = 0; c < Columns; c++ )
		{
			// Fences under "Col_c" sit between rows r and r+1 of column c and are written as two
			// points one apart in y; only filled fences, plain or indexed, are written.
			Transform fenceControl = FenceRootRef.transform.FindChild( "Col_" + c );
			
			for( int r = 0; r < Rows - 1; r++ )
			{
				Transform blockControl = fenceControl.FindChild( "0" + r );
				bool fenceFilled = blockControl.transform.FindChild( "Background" ).GetComponent<UISprite>().spriteName.Contains( "editor_fence_filled" );
				if( !fenceFilled )
				{
					continue;
				}
				
				int x = c - c0;
				int y0 = r1 - r0 - ( r - r0 );
				int y1 = r1 - r0 - ( r - r0 + 1 );
				
				XmlElement fence = doc.CreateElement( "Fence" );
				fence.SetAttribute( "pos0", x + "," + y0 );
				fence.SetAttribute( "pos1", x + "," + y1 );
				
				fences.AppendChild( fence );
				
			}
		}
		
		// row fences
		for( int r = 0; r < Rows; r++ )
		{
			// Fences under "Row_r" sit between columns c and c+1 and are written as two points one
			// apart in x.
			Transform colControl = FenceRootRef.transform.FindChild( "Row_" + r );
			
			for( int c = 0; c < Columns - 1; c++ )
			{
				Transform blockControl = colControl.FindChild( "0" + c );
				bool fenceFilled = blockControl.transform.FindChild( "Background" ).GetComponent<UISprite>().spriteName.Contains( "editor_fence_filled" );
				if( !fenceFilled )
				{
					continue;
				}
				
				int y = r1 - r0 - ( r - r0 );
				int x0 = c - c0;
				int x1 = c + 1 - c0;
				
				XmlElement fence = doc.CreateElement( "Fence" );
				fence.SetAttribute( "pos0", x0 + "," + y );
				fence.SetAttribute( "pos1", x1 + "," + y );
				
				fences.AppendChild( fence );
				
			}
		}
		
		// player
		XmlElement player = doc.CreateElement( "Player" );
		int row, col;
		getPlayerPosition( out row, out col );
		
		col -= c0;
		row = r1 - r0 - ( row - r0 );
		
		player.SetAttribute( "pos", col + "," + row );
		
		rootElement.AppendChild( player );
		
		// obstacles
		XmlElement obstacles = doc.CreateElement( "Obstacles" );
		rootElement.AppendChild( obstacles );
		
		for( int r = 0; r < Rows; r++ )
		{
			for( int c = 0; c < Columns; c++ )
			{
				UISlicedSprite sprite = getGridSprite( r, c );
				int x = c - c0;
				int y = r1 - r0 - ( r - r0 );
				
				// Ramps facing the default direction 0,1 are left out. Angles within 5 degrees of
				// 90, 180 or 270 give -1,0, 0,-1 or 1,0.
				if( sprite.spriteName == "editor_tile_ramp" )
				{
					int dirX = 0, dirY = 1;
					if( Mathf.Abs( sprite.transform.localEulerAngles.z - 90 ) < 5.0f )
					{
						dirX = -1;
						dirY = 0;
					}
					else if( Mathf.Abs( sprite.transform.localEulerAngles.z - 180 ) < 5.0f )
					{
						dirY = -1;
					}
					else if( Mathf.Abs( sprite.transform.localEulerAngles.z - 270 ) < 5.0f )
					{
						dirX = 1;
						dirY = 0;
					}
					
					if( dirX != 0 || dirY != 1 )
					{
						XmlElement obstacle = doc.CreateElement( "Obstacle" );
						obstacle.SetAttribute( "pos", x.ToString() + "," + y.ToString() );
						obstacle.SetAttribute( "direction", dirX + "," + dirY );
						obstacles.AppendChild( obstacle );
					}
				}
				else if( sprite.spriteName == "editor_tile_spring" )
				{
					// Springs carry only their position.
					XmlElement obstacle = doc.CreateElement( "Obstacle" );
					obstacle.SetAttribute( "pos", x.ToString() + "," + y.ToString() );
					obstacles.AppendChild( obstacle );
				}
				else if( sprite.spriteName.Contains( "editor_tile_hole" ) )
				{
					// Each hole lists every other hole with the same trailing index, as "x,y"
					// pairs joined by ';'. A plain hole name has no digit, so its index stays 0
					// and it pairs with group 0.
					int holeIndex = 0;
					getHoleIndex( sprite.spriteName, out holeIndex );
					
					string connectionString = string.Empty;
					int connectionCount = 0;
					for( int r2 = 0; r2 < Rows; r2++ )
					{
						for( int c2 = 0; c2 < Columns; c2++ )
						{
							if( r2 == r && c2 == c )
							{
								continue;
							}
							UISlicedSprite sprite2 = getGridSprite( r2, c2 );
							if( sprite2.spriteName.Contains( "editor_tile_hole" ) )
							{
								int holeIndex2 = 0;
								getHoleIndex( sprite2.spriteName, out holeIndex2 );
								if( holeIndex == holeIndex2 )
								{
									int x2 = c2 - c0;
									int y2 = r1 - r0 - ( r2 - r0 );
									if( connectionCount > 0 )
									{
										connectionString += ";";
									}
									
									connectionString += x2 + "," + y2;
									connectionCount++;
								}
							}
						}
					}
					
					XmlElement obstacle = doc.CreateElement( "Obstacle" );
					obstacle.SetAttribute( "pos", x.ToString() + "," + y.ToString() );
					obstacle.SetAttribute( "connections", connectionString );
					obstacles.AppendChild( obstacle );
				}
				else if( sprite.spriteName.Contains( "editor_tile_switch" ) )
				{
					// Each switch lists every filled fence whose name ends in its index. A fence
					// between side-by-side cells is written with x plus 0.5, and one between
					// stacked cells with y minus 0.5. Plain filled fences have no index and are
					// skipped. loadLevelData reverses this with floor and ceil.
					int switchIndex = 0;
					getSwitchIndex( sprite.spriteName, out switchIndex );
					string connectionString = string.Empty;
					int connectionIndex = 0;
					for( int r2 = 0; r2 < Rows; r2++ )
					{
						for( int c2 = 0; c2 < Columns; c2++ )
						{
							UISprite fenceSprite = c2 < Columns - 1 ? getFenceSprite( r2, c2, r2, c2 + 1 ) : null;
							if( fenceSprite != null && fenceSprite.spriteName.Contains( "editor_fence_filled" ) )
							{
								int switchIndex2 = 0;
								if( getSwitchIndex( fenceSprite.spriteName, out switchIndex2 ) )
								{
									if( switchIndex == switchIndex2 )
									{
										float x2 = c2 - c0 + 0.5f;
										float y2 = r1 - r0 - ( r2 - r0 );
										if( connectionIndex > 0 )
										{
											connectionString += ";";
										}
										
										connectionString += x2 + "," + y2;
										connectionIndex++;
									}
								}
							}
							fenceSprite = r2 < Rows - 1 ? getFenceSprite( r2, c2, r2 + 1, c2 ) : null;
							if( fenceSprite != null && fenceSprite.spriteName.Contains( "editor_fence_filled" ) )
							{
								int switchIndex2 = 0;
								if( getSwitchIndex( fenceSprite.spriteName, out switchIndex2 ) )
								{
									if( switchIndex == switchIndex2 )
									{
										int x2 = c2 - c0;
										float y2 = r1 - r0 - ( r2 - r0 ) - 0.5f;
										if( connectionIndex > 0 )
										{
											connectionString += ";";
										}
										
										connectionString += x2 + "," + y2;
										connectionIndex++;
									}
								}
							}
						}
					}
					
					XmlElement obstacle = doc.CreateElement( "Obstacle" );
					obstacle.SetAttribute( "pos", x.ToString() + "," + y.ToString() );
					obstacle.SetAttribute( "connections", connectionString );
					obstacles.AppendChild( obstacle );

				}
			}
		}
		
		// rules
		XmlElement rules = doc.CreateElement( "Rules" );
		rootElement.AppendChild( rules );
		// Only digits are kept, and the turns rule is written only when some remain; the same
		// filter cleans the star score fields below.
		Regex removeNonDigits = new Regex( @"[^\d]" );
		string matchesValue = removeNonDigits.Replace( GameObject.Find( "Matches_Input" ).GetComponent<UIInput>().text, string.Empty );
		if( matchesValue.Length > 0 )
		{
			int matchInt = int.Parse( matchesValue );
			if( matchesValue.Substring( 0, 1 ) == "-" )
			{
				matchInt *= -1;
			}
			if( matchInt >= 0 )
			{
				XmlElement rule = doc.CreateElement( "Rule" );
				rule.SetAttribute( "name", "turns" );
				rule.SetAttribute( "value", matchInt.ToString() );
				rules.AppendChild( rule );

				commentString += "Matches:" + matchInt + " ";
			}
		}

		// Order and recipe text is stored as typed, without checking that it decodes.
		string orderString = GameObject.Find( "Order_Input" ).GetComponent<UIInput>().text;
		if( orderString != string.Empty )
		{
			XmlElement rule = doc.CreateElement( "Rule" );
			rule.SetAttribute( "name", "matchOrder" );
			rule.SetAttribute( "value", orderString );
			rules.AppendChild( rule );

			commentString += "Order ";
		}

		string recipeString = GameObject.Find( "Recipe_Input" ).GetComponent<UIInput>().text;
		if( recipeString != string.Empty )
		{
			XmlElement rule = doc.CreateElement( "Rule" );
			rule.SetAttribute( "name", "recipes" );
			rule.SetAttribute( "value", recipeString );
			rules.AppendChild( rule );
			
			commentString += "Recipe ";
		}

		// Boss fight is stored as a gridMod rule with value 1; an unchecked box writes nothing.
		bool isBossFight = GameObject.Find( "BossFight_Checkbox" ).GetComponent<UICheckbox>().isChecked;
		if( isBossFight )
		{
			XmlElement rule = doc.CreateElement( "Rule" );
			rule.SetAttribute( "name", "gridMod" );
			rule.SetAttribute( "value", "1" );
			rules.AppendChild( rule );
			
			commentString += "BossFight ";
		}

		XmlElement starObjectives = doc.CreateElement( "StarObjectives" );
		rootElement.AppendChild( starObjectives );
		// The Star1, Star2 and Par fields become score1, score2 and score3, each written only when
		// above 0.
		string[] objectiveNames = new string[] { "Star1Score_Input", "Star2Score_Input", "ParScore_Input" };
		for( int i = 0; i < 3; i++ )
		{
			string parScoreValue = removeNonDigits.Replace( GameObject.Find( objectiveNames[i] ).GetComponent<UIInput>().text, string.Empty );
			if( parScoreValue.Length > 0 )
			{
				int parScoreInt = int.Parse( parScoreValue );
				if( parScoreValue.Substring( 0, 1 ) == "-" )
				{
					parScoreInt *= -1;
				}
				if( parScoreInt > 0 )
				{
					XmlElement rule = doc.CreateElement( "StarObjective" );
					rule.SetAttribute( "name", "score" + (i+1) );
					rule.SetAttribute( "value", parScoreInt + "" );
					starObjectives.AppendChild( rule );
					
					commentString += "ParScore" + (i+1) + ":" + parScoreInt + " ";
				}
			}
		}

		// Checked colors are written as their offset from the base weight, so an untouched color
		// saves 0; unchecked colors are left out.
		float[] baseWeights = LvlReader.getBaseColorWeights();
		XmlElement blockColors = doc.CreateElement( "Colors" );
		rootElement.AppendChild( blockColors );
		for( int i = 0; i < BlockWeights.Length; i++ )
		{
			bool useColor = BlockWeightRef.transform.FindChild(i+"").FindChild( "Checkbox" ).GetComponent<UICheckbox>().isChecked;
			if( useColor )
			{
				XmlElement rule = doc.CreateElement( "Color" );
				rule.SetAttribute( "name", i.ToString() );
				rule.SetAttribute( "value", (BlockWeights[i] - baseWeights[i]).ToString() );
				blockColors.AppendChild( rule );
			}
		}

		XmlElement posOverrides = doc.CreateElement( "PosOverrides" );
		rootElement.AppendChild( posOverrides );
		
		// Position overrides and tags are not edited here; they are copied from the level the
		// reader last loaded, so a save keeps them.
		Dictionary<Vector2, int> overrideValues = LvlReader.getOverrideValues();
		foreach( KeyValuePair<Vector2, int> value in overrideValues )
		{
			XmlElement rule = doc.CreateElement( "PosOverride" );
			rule.SetAttribute( "pos", (int)value.Key.x + "," + (int)value.Key.y );
			rule.SetAttribute( "index", value.Value + "" );
			posOverrides.AppendChild( rule );
		}

		// save any deferred attributes under the section of the XML, which we use for per-level config.
		XmlElement tags = doc.CreateElement( "Tags" );
		rootElement.AppendChild( tags );
		
		List<KeyValuePair<string, Dictionary<string, string>>> tagValues = LvlReader.getMetaTags();
		foreach( KeyValuePair<string, Dictionary<string, string>> tag in tagValues )
		{
			XmlElement rule = doc.CreateElement( "Tag" );
			rule.SetAttribute( "name", tag.Key );
			foreach( KeyValuePair<string, string> attrib in tag.Value )
			{
				rule.SetAttribute( attrib.Key, attrib.Value );
			}
			tags.AppendChild( rule );
		}

		// When the board has crates, the comment text becomes just the crate count.
		if( crateCount > 0 )
		{
			commentString = "Crates:" + crateCount;
		}

		// The comment goes in as the first child of LevelData, and the declaration goes before the
		// root.
		XmlComment comment = doc.CreateComment( "LEVEL Name:'" + levelName + "' " + commentString );
		doc.DocumentElement.InsertBefore( comment, rootElement.FirstChild );

		XmlDeclaration xmldecl = doc.CreateXmlDeclaration( "1.0", "utf-8", null );
		doc.InsertBefore( xmldecl, doc.DocumentElement );

		// Output is indented with three spaces and uses '\n' line ends; the string is returned
		// straight from the writer's buffer.
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Encoding = new UTF8Encoding( false );
		settings.Indent = true;
		settings.IndentChars = "   ";
		settings.NewLineChars = "\n";
		settings.NewLineHandling = NewLineHandling.Replace;
		
		using( StringWriter stringWriter = new StringWriter() )
		using( XmlWriter xmlTextWriter = XmlWriter.Create( stringWriter, settings ) )
		{
			doc.WriteTo( xmlTextWriter );
			xmlTextWriter.Flush();
			return stringWriter.GetStringBuilder().ToString();
		}
	}

	/// <summary>
	/// Shows the dark mask when this screen is back on top after another is popped.
	/// </summary>
	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		UIManagerMS.Instance.ShowDarkMask(this);
	}
	
	/// <summary>
	/// Takes the last character of the name as the index, so "editor_tile_hole_2" gives 2 and true,
	/// and a name ending in a letter gives 0 and false.
	/// </summary>
	private bool getHoleIndex( string name, out int index )
	{
		index = 0;
		string idx = name.Substring( name.Length - 1 );
		return int.TryParse( idx, out index );
	}

	/// <summary>
	/// Same last-character parse as getHoleIndex; it is also used on fence names, where
	/// "editor_fence_filled_3" gives 3.
	/// </summary>
	private bool getSwitchIndex( string name, out int index )
	{
		index = 0;
		string idx = name.Substring( name.Length - 1 );
		return int.TryParse( idx, out index );
	}

	/// <summary>
	/// Sets LevelFolderPath to the persistent data path. In the editor or a Mac player it may then
	/// replace it from an editor.cfg found relative to the personal folder. A line containing '['
	/// is a header, named by dropping its first and last characters; every line under [level_path]
	/// overwrites the path, so the last one wins.
	/// </summary>
	private void loadConfig()
	{
		LevelFolderPath = Application.persistentDataPath;
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			return;
		}

		string filePath = string.Empty;
		if( Application.isEditor )
		{
			filePath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "Library/MatchStacker/editor.cfg" );
		}
		else if( Application.platform == RuntimePlatform.OSXPlayer )
		{
			filePath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "../Library/MatchStacker/editor.cfg" );
		}

		if( string.IsNullOrEmpty( filePath ) )
		{
			return;
		}
		
		FileStream stream = null;
		try
		{
			stream = new FileStream( filePath, FileMode.Open );
		}
		catch( IOException ioe )
		{
			// A missing or unreadable config is logged and the default path is kept.
			Debug.Log( ioe );
			return;
		}
		using( StreamReader reader = new StreamReader( stream ) )
		{
			string currentSection = string.Empty;
			int lineIndex = 0;
			string line;
			while( ( line = reader.ReadLine() ) != null )
			{
				if( line.Contains( "[" ) )
				{ // header
					currentSection = line.Substring( 1, line.Length - 2 );
					lineIndex = 0;
					continue;
				}
				else
				{
					if( currentSection == "level_path" )
					{
						LevelFolderPath = line;
					}	
				}
				lineIndex++;
			}
		}
	}

	// clear out all the buttons that show the levels we've seen.
	private void _clearFileList()
	{
		// Removes buttons from the end until one child is left; the template is expected to be
		// that child.
		Transform fileListRoot = LevelFileButtonRef.transform.parent;
		while( fileListRoot.childCount > 1 )
		{
			GameObject button = fileListRoot.GetChild( fileListRoot.childCount - 1 ).gameObject;
			if( button != LevelFileButtonRef )
			{
				button.transform.parent = null;
				Destroy( button );
			}
		}
	}

	/// <summary>
	/// Turns each name into a button: the first reuses the template and later ones are clones under
	/// the same parent. Empty names are skipped.
	/// </summary>
	private void _addFilesToList( List<string> finalList )
	{
		Transform fileListRoot = LevelFileButtonRef.transform.parent;
		string currentLevelFile = GameObject.Find( "LevelName" ).GetComponent<UIInput>().text;
		int index = 0;
		for( int i = 0; i < finalList.Count; i++ )
		{
			string newFile = finalList[i];
			if( newFile.Length == 0 )
			{
				continue;
			}
			bool parentDirectory = finalList[i].Equals( "../" );
			bool childDirectory = finalList[i][0] == '/';
			if( parentDirectory )
			{
				newFile = "../";
			}
			else if( childDirectory )
			{
				// Folder entries keep their text from the last '/', so a full path ending in
				// "/world1" shows as "/world1", the form LevelFilePressed treats as a folder.
				newFile = finalList[i].Substring( finalList[i].LastIndexOf( "/" ) );
			}
			
			GameObject newLevelFileButton = null;
			if( i == 0 )
			{
				newLevelFileButton = LevelFileButtonRef;
			}
			else
			{
				newLevelFileButton = Instantiate( LevelFileButtonRef ) as GameObject;
			}
			
			newLevelFileButton.transform.parent = fileListRoot;
			newLevelFileButton.transform.localScale = Vector3.one;
			newLevelFileButton.transform.localPosition = LevelFileButtonRef.transform.localPosition;
			
			// The entry's color marks its kind: one tint for "../", green for folders, red for the
			// level named in the LevelName field, and yellow for other levels.
			if( parentDirectory )
			{
				newLevelFileButton.GetComponent<UIButton>().hover = new Color( 0.3f, 1.0f, 1.0f );
				newLevelFileButton.transform.FindChild( "Background" ).GetComponent<UISprite>().color = new Color( 0.3f, 1.0f, 1.0f );
			}
			else if( childDirectory )
			{
				newLevelFileButton.GetComponent<UIButton>().hover = new Color( 0.3f, 1.0f, 0.3f );
				newLevelFileButton.transform.FindChild( "Background" ).GetComponent<UISprite>().color = new Color( 0.3f, 1.0f, 0.3f );
			}
			else if( newFile == currentLevelFile )
			{
				newLevelFileButton.GetComponent<UIButton>().hover = new Color( 1.0f, 0.3f, 0.3f );
				newLevelFileButton.transform.FindChild( "Background" ).GetComponent<UISprite>().color = new Color( 1.0f, 0.3f, 0.3f );
			}
			else
			{
				newLevelFileButton.GetComponent<UIButton>().hover = new Color( 1.0f, 0.96f, 0.4f );
				newLevelFileButton.transform.FindChild( "Background" ).GetComponent<UISprite>().color = new Color( 1.0f, 0.96f, 0.4f );
			}
			
			newLevelFileButton.transform.FindChild( "Label" ).GetComponent<UILabel>().text = newFile;
			index++;
		}
	}

	// find and add all the levels/folders in the current level path to the screen.
	private void _updateFileListFromFileSystem()
	{
		// Lists the parent entry when below the root, then subfolders as full paths, then .txt
		// files as bare names with the folder prefix and extension removed.
		string directoryPath = LevelFolderPath + CurrentLevelFolderRelativePath;

		string[] folders = Directory.GetDirectories( directoryPath );
		string[] levels = Directory.GetFiles( directoryPath, "*.txt", SearchOption.TopDirectoryOnly );

		List<string> finalList = new List<string>();
		if( CurrentLevelFolderRelativePath.Length > 0 )
		{
			finalList.Add( "../" );
		}

		foreach( string s in folders )
		{
			finalList.Add( s );
		}

		foreach( string s in levels )
		{
			finalList.Add( Path.GetFileNameWithoutExtension( s.Substring( directoryPath.Length ) ) );
		}
		_addFilesToList( finalList );
	}

	private void _updateFileListFromBox()
	{
		// Fetches the current folder's name-to-id map along with its parent's id and name. Entries
		// starting with '.' or '/' pass through; other names are listed only if they end in
		// ".txt", shown without it.
		CurrentBoxFolderContents = BoxManager.Instance.getBoxFolderContent( CurrentBoxFolderID, out CurrentBoxFolderParentID, out CurrentBoxFolderParentName );

		List<string> finalList = new List<string>();
		if( CurrentBoxFolderID != 0 )
		{
			finalList.Add( "../" );
		}

		foreach( KeyValuePair<string, long> pair in CurrentBoxFolderContents )
		{
			if( pair.Key[0] == '.' || pair.Key[0] == '/' )
			{
				finalList.Add( pair.Key );
			}
			else
			{
				if( Path.GetExtension( pair.Key ) == ".txt" )
				{
					finalList.Add( Path.GetFileNameWithoutExtension( pair.Key ) );
				}
			}
		}
		_addFilesToList( finalList );
	}

	/// <summary>
	/// Passed to BoxManager by LoadUI's token refresh and by BoxLoginPressed.
	/// </summary>
	private const string BOX_API_KEY = "YOUR_BOX_API_KEY";
	private const string BOX_CLIENT_ID =  "YOUR_BOX_CLIENT_ID";
	private const string BOX_CLIENT_SECRET = "YOUR_BOX_CLIENT_SECRET";
	private const string BOX_REDIRECT_URI = "mseditor://auth_token_received";
	/// <summary>
	/// Logs in when logged out and out when logged in, then updates the button sprite.
	/// </summary>
	public void BoxLoginPressed( object sender )
	{
		if( !BoxManager.Instance.isLoggedIn )
		{
			BoxManager.Instance.login( BOX_API_KEY, BOX_CLIENT_SECRET, BOX_REDIRECT_URI );
		}
		else
		{
			BoxManager.Instance.logOut();
		}
		_updateBoxButtonStatus();
	}

	/// <summary>
	/// Drops BoxManager's cached folder listings.
	/// </summary>
	public void OnClearCache( object sender )
	{
		BoxManager.Instance.clearFolderCache();
	}

	/// <summary>
	/// The login button shows the logout sprite while logged in.
	/// </summary>
	private void _updateBoxButtonStatus()
	{
		UIElementBase panel = FindElement( "PanelLevelEditorFileSelect", true );

		UISprite loginBackground = panel.transform.FindChild( "BoxLogin" ).FindChild( "Background" ).GetComponent<UISprite>();
		loginBackground.spriteName = BoxManager.Instance.isLoggedIn ? "editor_box_logout_button" : "editor_box_button";
		loginBackground.MarkAsChanged();
	}
}
