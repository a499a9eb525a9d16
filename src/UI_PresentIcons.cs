/*
 * Presents one powerup reward. setPowerup sets the icon, name and type. setupIcon places and
 * scales the icon over a reference object seen by another camera, then starts a bob and the text.
 * Update sets the count to 1 after two seconds and shows the close button. dismiss slams the icon
 * toward its slot. controllerInit must supply the controller and slot positions first.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_PresentIcons : UIElementBase
{
	private const float BOUNCE_STRENGTH = 5f;
	private const float BOUNCE_FREQUENCY = 3f;
	private UIControlPresentBase controlMapPresent;
	public UISprite powerupIcon;
	public DMUILocalize powerupNameLabel;
	public UILabel powerupCount;
	public UISprite powerupCountIcon;
	public GameObject slamPrefab;
	
	private Camera presentCamera;
	private Vector3[] powerupPositions;
	public Transform positionRoot;
	public Transform scaledRoot;

	public Transform powerupUpperLeft;
	
	private GrownPowerupTypes.Type grownType = GrownPowerupTypes.Type.NONE;
	private OnDemandPowerupTypes.Type onDemandType = OnDemandPowerupTypes.Type.NONE;
	/// <summary>
	/// A negative value means idle; kickoff sets it to 0 and Update counts seconds from there.
	/// </summary>
	private float animT = -1.0f;
	private float incrementCountDelay = 2.0f;
	
	/// <summary>
	/// A negative value means no bobbing. Only setupIcon starts it, and nothing here stops it.
	/// </summary>
	private float bounceT = -1.0f;
	
	public Widget_Presenter textPresenter;
	public Widget_Presenter woodPresenter;
	
	private bool incremented = false;
	
	private Vector3 originalPowerupIconPosition = Vector3.zero;
	
	//sprite name of the filled result icon
	public string powerupCountIconFilledName = string.Empty;

	//testing
	public bool testing = false;
	
	public override void Enable(Dictionary<string,string> propertyList)
	{
		// Resets the presentation for reuse: text hidden, count back to "+", timer idle, icon
		// hidden until setupIcon.
		textPresenter.dismiss(true, -1.0f);
		this.powerupCount.text = "+";
		incremented = false;
		animT = -1.0f;
		NGUITools.SetActive(powerupIcon.gameObject, false);
	}
	
	public void controllerInit(UIControlPresentBase controlMapPresent, Vector3[] positions)
	{
		this.controlMapPresent = controlMapPresent;
		this.powerupPositions = positions;
	}
	
	public void setupIcon(Transform referenceCenter, Transform referenceUpperLeft, Camera referenceCamera)
	{
		NGUITools.SetActive(this.powerupIcon.gameObject, true);
		this.presentCamera = referenceCamera;

		// Going through viewport coordinates puts the point at the same screen spot under the UI
		// camera. The Vector2 drops depth, so both points convert at z 0.
		Vector2 p = referenceCamera.WorldToViewportPoint(referenceCenter.position);
		Vector2 q = referenceCamera.WorldToViewportPoint(referenceUpperLeft.position);
		
		Vector3 v = UIManagerMS.Instance.cameraUI.ViewportToWorldPoint(p);
		Vector3 w = UIManagerMS.Instance.cameraUI.ViewportToWorldPoint(q);
		
		// Doubling the centre-to-corner offset gives the full width and height of the reference
		// object.
		Vector3 difference = (v - w) * 2.0f;

		Vector3 powerupIconMin = powerupIcon.cachedTransform.position;
		Vector3 powerupIconUpperLeft = powerupUpperLeft.position;
		
		Vector3 powerupIconDifference = (powerupIconMin - powerupIconUpperLeft) * 2.0f;

		Debug.DrawRay(v, Vector3.forward, Color.red, 5.0f);
		Debug.DrawRay(w, Vector3.forward, Color.white, 5.0f);

		v.z = 	positionRoot.transform.position.z;
		positionRoot.transform.position = v;
		
		
		// Only widths are compared, giving one uniform factor that multiplies the current scale: a
		// reference width of 2 against an icon width of 0.5 gives 4.
		float scale = difference.x / powerupIconDifference.x;
		scaledRoot.localScale *= scale;
		
		//pop
		originalPowerupIconPosition = powerupIcon.cachedTransform.localPosition;
		bounceT = 0.0f;
		
		kickoff();
	}
	
	public Rect setPowerup(string spriteName, string textKey, GrownPowerupTypes.Type grownType, OnDemandPowerupTypes.Type onDemandType)
	{
		this.powerupIcon.spriteName = spriteName;
		this.powerupNameLabel.setKey(textKey, true);
		this.grownType = grownType;
		this.onDemandType = onDemandType;
		return this.powerupIcon.innerUV;
	}
	
	public void incrementCount(int amount)
	{
		this.powerupCount.text = amount + string.Empty;
		this.powerupCountIcon.spriteName = this.powerupCountIconFilledName;
		controlMapPresent.showCloseButton();
	}
	
	void Update()
	{
		//testing
		if(testing == true && Application.loadedLevelName == "MapPresentUI")
		{
			testing = false;
			setPowerup("ms_ui_power_color_changer", "WEED_WACKER", GrownPowerupTypes.Type.WeedWhacker, OnDemandPowerupTypes.Type.NONE);
			kickoff();
		}
		
		//pop card
		if(animT >= 0.0f)
		{
			animT += Time.deltaTime;
			// Fires once, after 2 s of animT. incremented is only reset by Enable, so a later kickoff
			// without Enable does not increment again.
			if(incremented == false && animT >= incrementCountDelay)
			{
				incremented = true;
				incrementCount(1);
			}
		}
		
		//bounce icon
		if(bounceT >= 0.0f)
		{
			bounceT += Time.deltaTime;
			
			// Bobs around the stored rest position with amplitude 5 and angular speed 3, so one
			// cycle takes about 2.1 s.
			Vector3 v = originalPowerupIconPosition + Vector3.up * BOUNCE_STRENGTH * Mathf.Sin(bounceT * BOUNCE_FREQUENCY);
			powerupIcon.cachedTransform.localPosition = v;
		}
	}

	private void kickoff()
	{
		textPresenter.present(false, -1.0f);
		animT = 0.0f;
	}

	public void dismiss(SlamCompleteCallback callback)
	{
		//dismiss powerup presentation
		GameObject go = (GameObject)GameObject.Instantiate(this.slamPrefab);
		SlamParticleGrown slam = go.GetComponent<SlamParticleGrown>();
		Vector3 sPos = powerupIcon.cachedTransform.position;
		// The controller maps the type pair to an index into the positions given to
		// controllerInit; the slam ends at that slot.
		int powerupIndex = controlMapPresent.getIndexOf(grownType, onDemandType);
		Vector3 ePos = powerupPositions[powerupIndex];
		int powerupType = (int)grownType;
		// When an on-demand type is set, it replaces the grown type as the id passed to the slam.
		if(onDemandType != OnDemandPowerupTypes.Type.NONE)
		{
			powerupType = (int)onDemandType;
		}
		slam.setAnimation(sPos, ePos, 0, callback, powerupType, powerupIcon.cachedTransform, presentCamera, false, false);
		slam.slam();

		//kick off presenting all images
		controlMapPresent.presentPowerups();

		//dismiss text
		textPresenter.dismiss(false, -1.0f);
	}
}
