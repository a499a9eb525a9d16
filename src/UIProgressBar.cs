using UnityEngine;

// Progress bar: the bar is stretched in x to the given fraction (0 to 1) of its full width.
public class UIProgressBar : UIElementBase
{
	public Transform bar;

	private float fullWidth = 1f;

	protected override void Awake()
	{
		base.Awake();
		if (bar != null)
		{
			fullWidth = bar.localScale.x;
		}
	}

	public void SetProgress(float progress)
	{
		if (bar != null)
		{
			Vector3 scale = bar.localScale;
			scale.x = fullWidth * Mathf.Clamp01(progress);
			bar.localScale = scale;
		}
	}
}
