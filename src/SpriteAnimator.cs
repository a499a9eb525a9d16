/*
 * Plays frame-by-frame sprite animations by renaming a UISprite to SplitBaseName plus a running
 * index. Play selects an AnimationList entry by name and arms playback. Update advances one frame
 * per 1/FPS seconds, stops at EndIndex, then sends the stored callback message. Start caches the
 * sprite that the frames are written to.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteAnimator : MonoBehaviour {
	
    [System.Serializable]
	public class SpriteAnimation {
		[SerializeField]
        public int StartIndex;
        [SerializeField]
		public string Name = "";
        [SerializeField]
		public int EndIndex = 30;
        [SerializeField]
		public float FPS = 30;
        [SerializeField]
		public string SplitBaseName = "";
	}
	
    private UISprite mSprite;
	private float mDelta  = 0f;
	private int mIndex 	 = 0;
	private bool mActive   = false;
	
	private SpriteAnimation currentAnimation;
	
	[SerializeField]
	public List<SpriteAnimation> AnimationList = new List<SpriteAnimation>();
	
	private MonoBehaviour callbackScript = null;
	private string callbackFunction = string.Empty;
	
	private static Notify notify = null;
	void Awake()
	{
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
	}
	
	// Use this for initialization
	void Start () {
        mSprite = transform.GetComponent<UISprite>();
	}
	
	// Update is called once per frame
	void Update () {
        if (mActive && Application.isPlaying && currentAnimation.FPS > 0f)
        {
            mDelta += Time.deltaTime;
			float rate = 1f / currentAnimation.FPS;
			
			if (rate < mDelta)
			{
				// Subtracting one period keeps the leftover time for the next frame: at FPS 30 the
				// rate is about 0.0333, so a delta of 0.05 leaves 0.0167.
				mDelta = (rate > 0f) ? mDelta - rate : 0f;
				// Frame EndIndex is never displayed. Reaching it resets the index to 0, stops
				// playback and fires the callback, and the check below then skips the sprite
				// write.
				if (++mIndex >= currentAnimation.EndIndex)
				{
					mIndex = 0;
					mActive = false;
					if(callbackScript != null)
					{
						callbackScript.SendMessage(callbackFunction, SendMessageOptions.DontRequireReceiver);
					}
				}
					
				if (mActive)
				{
					mSprite.spriteName = currentAnimation.SplitBaseName + mIndex;
				}
			}
        }
	}
	
	/// <summary>
	/// Play the specified animation name.
	/// </summary>
	/// <param name='animName'>
	/// Anim name.
	/// </param>
	/// <param name='callbackScript'>
	/// Script that receives the callback.
	/// </param>
	/// <param name='callbackFunction'>
	/// Callback.
	/// </param>
	public void Play(string animName, MonoBehaviour callbackScript = null, string callbackFunction = "")
	{	
		// If several entries share the name, the last one wins.
		foreach(SpriteAnimation s in AnimationList)
		{
			if(s.Name == animName)
			{
				currentAnimation = s;
			}
		}
		mActive = true;
		mIndex = currentAnimation.StartIndex;
		this.callbackScript = callbackScript;
		this.callbackFunction = callbackFunction;
	}
}
