using System.Collections.Generic;
using UnityEngine;

// Busy icon (the gear): shown and spinning once enabled, destroyed by Unload.
public class UIElementLoading : UIElementBase
{
	public float DegreesPerSecond = -180f;

	public override void Enable(Dictionary<string, string> propertyList)
	{
		base.Enable(propertyList);
		gameObject.SetActive(true);
	}

	public void Unload()
	{
		Destroy(gameObject);
	}

	void Update()
	{
		transform.Rotate(new Vector3(0f, 0f, DegreesPerSecond * Time.deltaTime));
	}
}
