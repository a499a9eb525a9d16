using UnityEngine;

// Fades the dog letter's renderers in while it flies to the camera and out while it flies back.
public class DogLetterHelper : MonoBehaviour
{
	private Renderer[] fadeRenderers;
	private float fadeT = -1f;
	private float fadeDuration;
	private bool fadingIn;

	private void Awake()
	{
		fadeRenderers = GetComponentsInChildren<Renderer>();
	}

	public void fade(bool fadeIn, float duration)
	{
		fadingIn = fadeIn;
		fadeDuration = duration;
		fadeT = 0f;
		setAlpha(fadeIn ? 0f : 1f);
	}

	private void Update()
	{
		if (fadeT < 0f)
		{
			return;
		}
		fadeT += Time.deltaTime;
		float interp = (fadeDuration > 0f) ? Mathf.Clamp01(fadeT / fadeDuration) : 1f;
		setAlpha(fadingIn ? interp : 1f - interp);
		if (interp >= 1f)
		{
			fadeT = -1f;
		}
	}

	private void setAlpha(float alpha)
	{
		for (int i = 0; i < fadeRenderers.Length; i++)
		{
			Color c = fadeRenderers[i].material.color;
			c.a = alpha;
			fadeRenderers[i].material.color = c;
		}
	}
}
