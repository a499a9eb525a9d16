/*
 * Spawns the requested number of clouds as children of this object. Each one is a random pick
 * among three Resources prefabs, placed at a random local position across the map width and the
 * sky depth. Its drift band, lifetime and speed are set here, before its Start runs, so
 * Cloud.Start captures the position chosen here.
 */
using System.Collections.Generic;
using System;


public class Clouds : UnityEngine.MonoBehaviour
{
	public UnityEngine.Transform sky;
	private System.Collections.Generic.List<Cloud> cloudList = new System.Collections.Generic.List<Cloud>();
	
	public void InitClouds (int cloudCount)
	{
		UnityEngine.GameObject cloudObject = null;
		Cloud cloud = null;
		UnityEngine.Vector3 spawnPosition = UnityEngine.Vector3.zero;
		System.Collections.Generic.List<UnityEngine.GameObject> cloudPrefabs = new System.Collections.Generic.List<UnityEngine.GameObject>();
		for (int i = 1; i < 4; i++)
		{
			// This loads Cloud1 through Cloud3. Random.Range with int bounds excludes the upper
			// bound, so any of the three can be picked.
			cloudPrefabs.Add((UnityEngine.GameObject)UnityEngine.Resources.Load("MapPrefabs/Cloud" + i));
		}
		for (int j = 0; j < cloudCount; j++)
		{
			cloudObject = (UnityEngine.Object.Instantiate(cloudPrefabs[UnityEngine.Random.Range(0, cloudPrefabs.Count)]) as UnityEngine.GameObject);
			cloudObject.transform.parent = base.transform;
			spawnPosition.x = UnityEngine.Random.Range(0f, MapManager.Instance.Bounds.width);
			spawnPosition.y = UnityEngine.Random.Range(0f, 1f);
			spawnPosition.z = UnityEngine.Random.Range(0f, sky.position.z - MapManager.Instance.Bounds.yMin);
			cloudObject.transform.localPosition = spawnPosition;
			cloud = (cloudObject.GetComponent(typeof(Cloud)) as Cloud);
			// The band is 30 units on each side of the spawn x. A cloud spawned at x 50 turns back
			// outside 20 to 80.
			cloud.left = spawnPosition - new UnityEngine.Vector3(30f, 0f, 0f);
			cloud.right = spawnPosition + new UnityEngine.Vector3(30f, 0f, 0f);
			// Lifetime is 4 to 15 seconds, and speed is 0.01 to 0.03 units per frame along x.
			cloud.lifeDuration = UnityEngine.Random.Range(4f, 15f);
			cloud.speed = new UnityEngine.Vector3(1f, 0f, 0f) * UnityEngine.Random.Range(0.01f, 0.03f);
			cloudList.Add(cloud);
		}
	}
}
