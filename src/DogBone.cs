using UnityEngine;

// The bone the rabbit throws to the dog: it flies in an arc to the target, then calls back and goes.
public class DogBone : MonoBehaviour
{
	public float flightDuration = 0.75f;
	public float arcHeight = 4.0f;
	public float spinSpeed = 720.0f;

	private Vector3 startPosition;
	private Vector3 targetPosition;
	private float flightT = -1f;
	private CharacterCallback landedCallback;

	public void throwBone(Vector3 target, CharacterCallback callback)
	{
		startPosition = transform.position;
		targetPosition = target;
		landedCallback = callback;
		flightT = 0f;
	}

	void Update()
	{
		if (flightT < 0f)
		{
			return;
		}
		flightT += Time.deltaTime;
		float t = Mathf.Clamp01(flightT / flightDuration);
		Vector3 pos = Vector3.Lerp(startPosition, targetPosition, t);
		// A parabola that is arcHeight above the straight line halfway through.
		pos.y += arcHeight * 4f * t * (1f - t);
		transform.position = pos;
		transform.Rotate(Vector3.right, spinSpeed * Time.deltaTime);

		if (t >= 1f)
		{
			flightT = -1f;
			if (landedCallback != null)
			{
				landedCallback();
			}
			Destroy(gameObject);
		}
	}
}
