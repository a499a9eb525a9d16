/*
 * Slides cloudRoot between its authored local position, where the clouds are presented, and that
 * position plus dismissedOffset. Awake records the authored position and starts the clouds
 * dismissed. present starts a slide in. Update eases it over duration and, on arrival, marks the
 * clouds presented and runs the callback once. dismiss slides out or snaps away, and drops any
 * callback still waiting.
 */
using UnityEngine;

// Storm clouds of the weed wacker that slide in front of the game camera and away again.
public class LightningClouds : MonoBehaviour
{
	public delegate void PresentedCallback();

	public Transform cloudRoot;
	public Vector3 dismissedOffset = new Vector3(0f, 10f, 0f);
	public float duration = 0.5f;

	private Vector3 presentedPosition;
	private bool presented = false;
	private bool presenting = false;
	/// <summary>
	/// -1 means idle; otherwise the seconds spent in the current slide.
	/// </summary>
	private float animT = -1f;
	private PresentedCallback callback;

	private void Awake()
	{
		if (cloudRoot == null)
		{
			cloudRoot = transform;
		}
		presentedPosition = cloudRoot.localPosition;
		cloudRoot.localPosition = presentedPosition + dismissedOffset;
	}

	// True once the clouds are fully in front of the view.
	public bool isPresented()
	{
		return presented;
	}

	public void present(PresentedCallback callback)
	{
		this.callback = callback;
		presenting = true;
		animT = 0f;
	}

	public void dismiss(bool instant)
	{
		presented = false;
		presenting = false;
		// Dismissing during a slide in means that present's callback never runs.
		callback = null;
		if (instant)
		{
			animT = -1f;
			cloudRoot.localPosition = presentedPosition + dismissedOffset;
		}
		else
		{
			animT = 0f;
		}
	}

	private void Update()
	{
		if (animT < 0f)
		{
			return;
		}
		animT += Time.deltaTime;
		// A zero or negative duration finishes the slide on its first frame.
		float interp = (duration > 0f) ? Mathf.Clamp01(animT / duration) : 1f;
		Vector3 from = presenting ? presentedPosition + dismissedOffset : presentedPosition;
		Vector3 to = presenting ? presentedPosition : presentedPosition + dismissedOffset;
		cloudRoot.localPosition = Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, interp));
		if (interp >= 1f)
		{
			animT = -1f;
			if (presenting)
			{
				presented = true;
				PresentedCallback done = callback;
				// Cleared before the call, so a present() made inside the callback keeps its new
				// callback.
				callback = null;
				if (done != null)
				{
					done();
				}
			}
		}
	}
}
