/*
 * A pause screen element that adds nothing to UIElementBase.
 */
using UnityEngine;

public class UI_InGamePause : UIElementBase {
	
}
