/*
 * Drifts one cloud sideways inside a band, and loops it through fading in, holding, fading out and
 * reappearing at a shifted spot. Start captures the local position and material color that the
 * movement and fades build on.
 */
using System;


public class Cloud : UnityEngine.MonoBehaviour
{
	private float lifeTimer;
	private UnityEngine.MeshRenderer cloudRenderer;
	private UnityEngine.Color originColor;
	private UnityEngine.Color currentColor;
	public UnityEngine.Vector3 left = UnityEngine.Vector3.zero;
	public UnityEngine.Vector3 right = UnityEngine.Vector3.zero;
	public UnityEngine.Vector3 speed = UnityEngine.Vector3.zero;
	public float lifeDuration = 2f;
	public float transitionDuration = 1f;
	private UnityEngine.Vector3 position = UnityEngine.Vector3.zero;
	
	
	private void Start ()
	{
		position = base.transform.localPosition;
		cloudRenderer = base.transform.GetComponentInChildren<UnityEngine.MeshRenderer>();
		originColor = cloudRenderer.material.color;
	}
	
	private void Update ()
	{
		lifeTimer += UnityEngine.Time.deltaTime;
		// Take transitionDuration 1 and lifeDuration 2. The cloud fades in over 0–1 s and is left
		// at its last alpha from 1–3 s. It fades out over 3–4 s, and at 4 s the timer resets.
		if (lifeTimer <= transitionDuration)
		{
			currentColor = originColor;
			currentColor.a *= lifeTimer / transitionDuration;
			cloudRenderer.material.color = currentColor;
		}
		else if (lifeTimer >= transitionDuration + lifeDuration && lifeTimer < transitionDuration * 2f + lifeDuration)
		{
			currentColor = originColor;
			currentColor.a *= (transitionDuration * 2f + lifeDuration - lifeTimer) / transitionDuration;
			cloudRenderer.material.color = currentColor;
		}
		else if (lifeTimer >= transitionDuration * 2f + lifeDuration)
		{
			lifeTimer = 0f;
			// The reappearance jumps 10 to 20 units left or right, and the drift direction is
			// re-rolled separately.
			UnityEngine.Vector3 jump = new UnityEngine.Vector3(UnityEngine.Random.Range(10f, 20f), 0f, 0f);
			position += ((UnityEngine.Random.Range(0, 2) == 0) ? (-1f) : 1f) * jump;
			speed.x *= ((UnityEngine.Random.Range(0, 2) == 0) ? (-1f) : 1f);
		}
		// Outside the left or right x limit, the drift direction reverses.
		if (position.x < left.x || position.x > right.x)
		{
			speed.x *= -1f;
		}
		// speed is added once per frame, not scaled by deltaTime, so it is measured in units per
		// frame.
		position += speed;
		base.transform.localPosition = position;
	}
}
