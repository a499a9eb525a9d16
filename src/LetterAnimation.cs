/// <summary>
/// Flies a letter model to a target pose with iTween while a sub-animation plays, and reports
/// completion through a callback. PlayAnimationTo starts move, rotate and scale tweens of equal
/// length. Only the move tween names animationFinished as its oncomplete, which clears the busy
/// flag and invokes the stored callback. Calls made while a flight is running are ignored,
/// including their callback.
/// </summary>
public class LetterAnimation : UnityEngine.MonoBehaviour
{
	public float AnimationDuration = 1.5f;
	private SubAnimator subAnimation;
	private AnimCallBackFunc animationFinishedCallBack;
	private bool isPlayingAnim;
	private void Awake ()
	{
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		subAnimation = base.transform.GetComponent<SubAnimator>();
	}
	
	public void PlayAnimationTo (UnityEngine.Vector3 targetPosition, UnityEngine.Vector3 targetScale, UnityEngine.Quaternion targetOrientation, string subAnimName, AnimCallBackFunc method = null)
	{
		if (!isPlayingAnim)
		{
			isPlayingAnim = true;
			animationFinishedCallBack = method;
			// This sets the shared iTween default, so it also applies to later tweens that give no
			// ease type.
			iTween.Defaults.easeType = iTween.EaseType.easeOutCubic;
			iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
			{
				"position", targetPosition, 
				"time", AnimationDuration, 
				"oncomplete", "animationFinished"
			}));
			iTween.RotateTo(base.gameObject, targetOrientation.eulerAngles, AnimationDuration);
			iTween.ScaleTo(base.gameObject, targetScale, AnimationDuration);
			subAnimation.play(subAnimName, false, false);
		}
	}
	
	public void PlaySubAnimation (string name, bool loop = false, bool interruptible = false)
	{
		subAnimation.play(name, loop, interruptible);
	}

	private static Notify notify = null;
	
	private void animationFinished ()
	{
		isPlayingAnim = false;
		if (animationFinishedCallBack != null)
		{
			animationFinishedCallBack();
		}
	}
}
