/*
 * On-screen plus and minus buttons add or remove instances of itemPrefab, each wrapped in its own
 * empty parent under this object. The wrappers are laid out evenly on a circle, while labels show
 * the count and the Framerate component's reading. The GUI is laid out for 320 by 480 and scaled
 * to the screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class performance_test : MonoBehaviour
{	
	const float SPACING_FACTOR = 0.25f;
	
	// Datamembers
	public Framerate framerate;
	public GameObject itemPrefab;
	private List<GameObject> itemList = new List<GameObject>();
	
	// Fixed width vals for layout -->
	private const float S_WIDTH = 320.0f;
	private const float S_HEIGHT = 480.0f;
	
	void Start ()
	{
		Application.targetFrameRate = 60;
	}
	
	void Update ()
	{
		
	}
	
	void OnGUI()
	{		
		// Fixed HUD control math -->
		float buttonWidth = 60;
		float buttonHeight = buttonWidth;
		float buttonBuffer = 10;
		float buttonY = S_HEIGHT - buttonBuffer - buttonHeight;
		// Scales the fixed layout to the real screen; a 640 by 960 screen gives 2 on both axes.
		Vector2 screenScale = new Vector2 (Screen.width/S_WIDTH, Screen.height/S_HEIGHT);
		// substitute matrix - only scale is altered from standard
		GUI.matrix = Matrix4x4.Scale(new Vector3(screenScale.x, screenScale.y, 1)); 		
		
		// Minus a thing
		if(GUI.Button (new Rect(buttonBuffer, buttonY, buttonWidth, buttonHeight), "-"))
		{
			removeItem();
		}
		
		GUI.Label (new Rect((S_WIDTH - buttonWidth)/2, buttonY, buttonWidth, buttonHeight/2), itemList.Count + " items");
		GUI.Label (new Rect((S_WIDTH - buttonWidth)/2, buttonY + buttonHeight/2, buttonWidth, buttonHeight/2), framerate.getFramerate() + " FPS");
		
		// Plus a thing
		if(GUI.Button (new Rect(S_WIDTH - buttonWidth - buttonBuffer, buttonY, buttonWidth, buttonHeight), "+"))
		{
			addItem();
		}
	}

	void addItem()
	{
		GameObject item;
		
		item = Instantiate(itemPrefab) as GameObject;
		
		GameObject parent = new GameObject();
		parent.transform.position = Vector3.zero;
		item.transform.parent = parent.transform;
		
		parent.transform.parent = gameObject.transform;
		
		itemList.Add(parent);
		
		layoutItems();
	}
	
	void removeItem()
	{
		if (itemList.Count <= 0)
		{
			return;
		}
		
		GameObject thing = itemList[itemList.Count-1];
		// Destroying the wrapper also removes the item inside it.
		Destroy(thing);
		itemList.RemoveAt(itemList.Count-1);
		
		layoutItems();
	}
	
	void layoutItems()
	{
		// The radius grows with the count: 8 items give 2 units.
		float maxDist = SPACING_FACTOR*itemList.Count;
	
		for (int i = 0; i < itemList.Count; i ++)
		{
			itemList[i].transform.rotation = Quaternion.identity;
			// Integer math spaces the angles about z: 3 items get 0, 120 and 240 degrees, and with
			// 7 items item 1 gets 51 rather than 51.4.
			itemList[i].transform.Rotate(Vector3.forward*(i*360/itemList.Count), Space.Self);
			// Places each wrapper along its rotated up direction, at that angle on a circle around
			// the world origin.
			itemList[i].transform.position = (itemList[i].transform.TransformDirection(Vector3.up)*maxDist);
		}
	}
}
