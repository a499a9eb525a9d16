/*
 * Drives a button panel that the player drags out and releases to open or close. Start derives the
 * travel distance from the spread of the child buttons, padded by 10%. While a finger is down the
 * panel follows sliderGoalTransform, and dragging past the open point is eased through limitCurve.
 * After release, a damped spring pulls the panel's x toward the goal. Each release toggles between
 * the closed and open goal, and dismiss closes the panel on Enable, on any touch while it is open,
 * and from the menu buttons.
 */
#undef SHOW_DEBUG
#define SHOW_INFO
#define SHOW_WARNING
#define SHOW_ERROR

using System.Collections.Generic;
using UnityEngine;

public class UIElementPauseSlider : UIElementBase
{
	private InputManager inputManager;
	private Vector3 lastPosSet = Vector3.zero;
	
	private bool presented = false;
	private bool hasFinger = false;
	public Transform sliderGoalTransform;
	public Transform panelTransform;
	public AnimationCurve limitCurve;
	
	private Vector3 sliderSize = Vector3.zero;
	private Vector3 originalPosition = Vector3.zero;
	private Vector3 presentedPosition = Vector3.zero;
	public Vector3 directionMask = Vector2.one;
	
	private Vector3 springVelocity = Vector3.zero;
	
	private const float POS_SET_THRESHOLD_SQR = 0.15f;
	private const float PADDING_FACTOR = 1.1f;
	private const float LIMIT_FACTOR = 0.333f;
	private const float ANGULAR_FREQUENCY = 15.0f;
	private const float DAMPING_RATIO = 0.5f;
	private void Start()
	{
		if(inputManager == null)
			inputManager = FindObjectOfType(typeof(InputManager)) as InputManager;
		
		originalPosition = panelTransform.localPosition;
		
		Vector3 max = originalPosition;
		Vector3 min = originalPosition;
		UIButton[] buttons = transform.GetComponentsInChildren<UIButton>();
		for(int i = 0; i < buttons.Length; i++){
			Vector2 pos = buttons[i].transform.localPosition;
			// max ends with the smallest x and largest y and min with the reverse, so min-max
			// gives a positive width and a negative height.
			if(pos.x < max.x){
				max.x = pos.x;
			} else if(pos.x > min.x){
				min.x = pos.x;
			}
			
			if(pos.y > max.y){
				max.y = pos.y;
			} else if(pos.y < min.y){
				min.y = pos.y;
			}
		}
		
		
		
		// Example: buttons spanning x from -100 to 50 give a width of 150, padded to 165.
		sliderSize = min-max;
		sliderSize *= PADDING_FACTOR;
		// directionMask picks the axes that move; its default converts from Vector2.one, so z
		// stays 0.
		presentedPosition = originalPosition + Vector3.Scale(sliderSize, directionMask);
		

	}
	
	public override void Enable (Dictionary<string, string> propertyList = null)
	{
		dismiss();
	}
	private void Update()
	{
		if(hasFinger){
			
			Vector3 delta = (sliderGoalTransform.localPosition - presentedPosition);
			
			if(delta.x > 0){
				
				// Example: with a width of 165, dragging 247.5 past the open point gives t = 0.5.
				// Lerp clamps t, so beyond three widths t stays at 1.
				float tNormalized = Mathf.Lerp(0.0f, 1.0f, delta.x / (sliderSize.x*3));
	
				float deltaX = Mathf.Lerp(0.0f, (sliderSize.x*LIMIT_FACTOR), limitCurve.Evaluate(tNormalized));
	
				Vector3 goalPosition = sliderGoalTransform.localPosition;
				goalPosition.x = presentedPosition.x + deltaX;

				panelTransform.localPosition = goalPosition;
			} else {

				panelTransform.localPosition = sliderGoalTransform.localPosition;
			}
		} else {

			float posComponent = panelTransform.localPosition.x;
			float velocityComponent = springVelocity.x;

			// Only x is sprung; y and z keep their current values.
			WelleniaMath.calcDampedSimpleHarmonicMotion(ref posComponent, ref velocityComponent, sliderGoalTransform.localPosition.x, Time.deltaTime, ANGULAR_FREQUENCY, DAMPING_RATIO);

			Vector3 newPos    = panelTransform.localPosition;
			Vector3 newVelVec = springVelocity;
			newPos.x = posComponent;
			newVelVec.x = velocityComponent;

			// The panel moves only once the spring has carried it about 0.39 units from the last
			// written spot, but the velocity is still stored every frame.
			if((newPos - lastPosSet).sqrMagnitude >= POS_SET_THRESHOLD_SQR){

				panelTransform.localPosition = newPos;
				lastPosSet 	  = newPos;
			}

			springVelocity = newVelVec;
		}
		
		//Dismiss the slider on any touch while it is presented
		if(presented){
			if(inputManager != null){
				if(inputManager.hasFinger()){
					dismiss();

				}
			}
		}
	}
	
	public void onFingerDown()
	{
		hasFinger = true;
	}
	public void onFingerUp()
	{
		hasFinger = false;
		// A release flips the state whether or not the panel was dragged.
		presented = !presented;
		
		Vector3 goalPosition = originalPosition;
		if(presented){
			goalPosition = presentedPosition;
		}
		
		sliderGoalTransform.localPosition = goalPosition;
	}
	
	public void dismiss()
	{
		if(presented){
			onFingerUp();
		}
	}
	
	public void OnSettingPressed(){
		if((UIControlTitle.Instance != null))
		{
			UIControlTitle.Instance.ShowBurstlyBanner(false);
		}
		
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Settings, true, null, "MainSettings");
		dismiss();
	}
	
	public void OnGoMainMenu(){

		//When leaving the Map screen, check to see if the Slott is currently moving.
		//We dont want them to back out 
		//during the time span when the slott has a new position in the model but hasn't yet reached that position.
		
		if( (UIManagerMS.Instance.CurrentScreen.ScreenType == ScreenType.ST_Map) && (MapManager.Instance != null))
		{
			if(!MapManager.Instance.CanAcceptTouch) 
			{
				return;
			}
		}
		
		UIManagerMS.Instance.GoToScreen(ScreenType.ST_MainMenu, false, null, "MapMain");
		dismiss();
	}	
	
}
