using UnityEngine;

/**
 * A script for taking all the bounds-enclosed objects, determining which to batch, and inserting them into the dynamic shader batch,
 * given the specified material.
 *
 * It should be compatible with any editing scripts that create objects to be batched.
 */
public class ShaderBatchThisMaterial : MonoBehaviour 
{
	public Material BatchThisMaterial;			///< The material this script wants to batch in
	public ShaderBatch BatchRef;				///< The ShaderBatch component on the same object
	public bool IncludeInactive;				///< Should we include inactive objects?
	public ShaderBatch.BatchedObjectTypes BatchedObjectType;
	public GameObject[] ObjectsAndChildrenToSearch;

	/**
	 * UNITY SYSTEM FUNCTION.  Happens immediately when the script instance is being loaded.
	 *
	 * If there is anything to to please do it here.
	 */
	private static Notify notify = null;
	void Awake()
	{
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}

	}

	/** 
	 * UNITY SYSTEM FUNCTION.  This is called before the first frame that the script is processed.
	 *
	 * Should set up any objects that need to exist at run time, but not necessarily before the first frame.
	 */
	void Start () 
	{

        // When batching is not allowed for this object type, nothing is added and the renderers
        // draw normally.
        if( ! SystemManager.AllowBatching(BatchedObjectType) )
        {
            return;
        }

		if(BatchRef == null)
		{
			BatchRef = GetComponent<ShaderBatch>();
        }
		
		if(BatchRef == null)
		{
			notify.Error("Error!  no shaderbatch found.");
			return;
		}
		
		
		if(BatchThisMaterial == null)
		{
			notify.Error("Error! No material set.");
		}
		
        //ObjectsAndChildrenToSearch
		foreach(GameObject o in ObjectsAndChildrenToSearch)
		{
			if(o != null)
			{
				MeshRenderer[] renderers = o.GetComponentsInChildren<MeshRenderer>(IncludeInactive);
				
				foreach(MeshRenderer r in renderers)
				{
					// This is a reference compare on sharedMaterial. Renderers using an instanced
					// copy of the material do not match.
					if(r.sharedMaterial == BatchThisMaterial)
					{
						// This only queues the object. The rebuild happens in
						// ShaderBatch.LateUpdate, so the order of the two Start calls doesn't
						// matter.
						BatchRef.addObjectToBatch(r.gameObject);
					}
				}
			}
			else
			{
				notify.Warning("ShaderBatchThisMaterial.cs > Start(): unassigned value in ObjectsAndChildrenToSearch");
			}
        }
	}
}
