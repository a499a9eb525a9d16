/*
 * Holds serialized references to a seed's model, bud transform, and stem and bud renderers.
 */
using UnityEngine;

public class SeedData : MonoBehaviour 
{
	public GameObject model;
	public Transform budTransform;
	public Renderer stemRenderer;
	public Renderer budRenderer;
}
