/*
 * Runs a pause tab that slides open and shut, along with music, sound, settings and main-menu
 * buttons. OnBtnPause starts a slide out by MovingDistance or back in, and Update moves the panel
 * along curve until AnimateDuration elapses, then snaps to the end point. The UIAnchor is switched
 * off for the outward slide so it cannot reposition the panel, and switched back on once the panel
 * has returned. Start records the origin and the on-sprites, so it must run before the toggles are
 * used.
 */
using UnityEngine;
public class UIElementPause : UIElementBase
{	
	public float AnimateDuration = 1.0f;
	public float MaxDeltaTime = 0.3f;
	public AnimationCurve curve;
	public Vector3 MovingDistance = Vector2.zero;
	public string pauseRevealTexture = string.Empty;
	public UISprite pauseIconSprite;
	
	public string musicOffTexture = string.Empty;
	public UISprite musicSprite;
	private string musicOnTexture = string.Empty;
	
	public string soundsOffTexture = string.Empty;
	public UISprite soundsSprite;
	private string soundsOnTexture = string.Empty;
	
	private bool isPlayingAnim = false;
	private bool isAnimatingForward = false;
	private float interpT	= 0;
	
	private Vector3 originPos = Vector3.zero;
	private Vector3 endPos = Vector3.zero;
	
	private bool isRevealed;
	private UIAnchor anchor;
	
	#region NOTIFY
    static private Notify notify = null;
    protected override void Awake()
	{
        if (notify == null)
            notify = new Notify(GetType().Name);

		base.Awake();
    }
    #endregion
	
	void Start(){
		originPos = transform.localPosition;
		endPos = originPos + MovingDistance;	
		// The sprites set at Start serve as the on images for the toggles.
		musicOnTexture = musicSprite.spriteName;
		soundsOnTexture = soundsSprite.spriteName;
	}
	
	void Update(){
		if(isPlayingAnim){
			// Each step is capped at MaxDeltaTime: with the defaults, a 0.5 s frame advances the
			// slide only 0.3 s.
			interpT = Mathf.Clamp(interpT + Mathf.Min(Time.deltaTime, MaxDeltaTime), 0, AnimateDuration);
			
			if(interpT == AnimateDuration){
				transform.localPosition = isAnimatingForward ? endPos : originPos;
				interpT = 0;
				isPlayingAnim = false;
				//This will guarantee that the anchor comes back on the left and the energy bar is moved back into position
				if(!isAnimatingForward)
				{
					anchor = transform.GetComponent<UIAnchor>();
					if(anchor != null)
					{
						anchor.enabled = true;
					}
					isRevealed = false;
				}
				else
				{
					isRevealed = true;
				}
			}
			else{
				// Sliding back samples the curve from 1 down to 0, which replays the outward path
				// in reverse.
				transform.localPosition = originPos
					+ (MovingDistance * curve.Evaluate(isAnimatingForward ? interpT / AnimateDuration : 1- interpT/AnimateDuration));
			}
		} 
	}
	
	public void OnBtnPause(){
		// Presses during a slide are ignored, so a slide always finishes before the direction can
		// change.
		if(isPlayingAnim){
			//ignore input
		}
		else{
			//This will make sure the anchors don't change during animation
			if(!isRevealed)
			{
				anchor = transform.GetComponent<UIAnchor>();
				if(anchor != null)
				{
					anchor.enabled = false;
				}
				isPlayingAnim = true;
				isAnimatingForward = true;
			}
			else
			{
				isPlayingAnim = true;
				isAnimatingForward = false;
			}
			
		
		}
	}
	
	public void OnSettingPressed(){

		UIManagerMS.Instance.GoToScreen(ScreenType.ST_Settings, true, null, "MapSettings");

	}
	
	public void OnToggleMusic(){
		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.MusicEnabled = !MusicManager.Instance.MusicEnabled;
			if(MusicManager.Instance.MusicEnabled)
			{
				musicSprite.spriteName = musicOnTexture;
			}
			else
			{
				musicSprite.spriteName = musicOffTexture;		
			}
		}	
		
	}
	
	public void OnToggleSound(){
		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.SoundsEnabled = !MusicManager.Instance.SoundsEnabled;
			if(MusicManager.Instance.SoundsEnabled)
			{
				soundsSprite.spriteName = soundsOnTexture;
			}
			else
			{
				soundsSprite.spriteName = soundsOffTexture;		
			}
		}	
		
	}
	
	public void OnGoMainMenu(){

		UIManagerMS.Instance.GoToScreen(ScreenType.ST_MainMenu, false, null, "MapMain");
	}
}
