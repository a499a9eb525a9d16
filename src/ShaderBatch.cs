using UnityEngine;

using System.Collections.Generic;


/** 
 * Dynamically batches Mesh Renderers using a custom shader
 * 
 *
 * combiners and mesh averaging referenced from http://wiki.unity3d.com/index.php/MeshCombineUtility
 */
public class ShaderBatch : MonoBehaviour 
{





	#region MEMBER_VARIABLES
	public Material BatchMaterial;				///< The material used for batching.  It should use the dynbatch shader
	public GameObject[] BatchThese;				///< What to batch	
	
	public int MaxInstancesInShader = 32;		///< Tweak to meet your shader constraints
	public string ObjectMatricesShaderPropertyName = "_worldMatrices";	///< The name of the matrix properties in the shader.
	
	private Dictionary<GameObject, BatchedObject> ObjectsToBatch = new Dictionary<GameObject, BatchedObject>();		///< Map of current objects being batched.

	private List<MeshRenderer> batchRenderers = new List<MeshRenderer>();		///< Rendering "blocks" that Unity needs.  It's a literal "block" of verts
	private List<Material> batchMaterials = new List<Material>();				///< Materials for each of those blocks

	public bool UseCustomBounds;												///< In case you want to use a custom bounds
	private Bounds customBounds = new Bounds(Vector3.zero, Vector3.one);		///< Set Unity3Ds custom bounds
	public Vector3 CustomBoundSize = Vector3.one;

	private string[] MatricePropertyNames;

	private List<Color32> vertColors = new List<Color32>(1024);					///< To combine blocks, the vertchunks must be modified with an appropriate "object" ID
	private List<CombineInstance> combiners = new List<CombineInstance>(64);	///< Combiners are used in the combining process

    private Vector3 zeroScale = Vector3.zero;

	public bool ShowDebugInfo = false;
	
	#endregion
	
    #region SYSTEM_METHODS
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
		if(UseCustomBounds)
		{
			customBounds = new Bounds(Vector3.zero, CustomBoundSize);
		}
		
		if(BatchThese != null)
		{
			for(int i = 0; i < BatchThese.Length; i++)
			{
				addObjectToBatch(BatchThese[i]);
			}
			
		}
        // Names are built once so LateUpdate does no string work, e.g. "_worldMatrices0" to
        // "_worldMatrices31" for 32. Objects added above only flag a rebuild, so the names exist
        // before the first LateUpdate.
        MatricePropertyNames = new string[MaxInstancesInShader];
        for (int i = 0; i < MaxInstancesInShader; i++)
        {
	        MatricePropertyNames[i] = ObjectMatricesShaderPropertyName + i;
        }
        
	}
	
	BatchedObject[] flattenedBatch = new BatchedObject[10];
	void flatten()
	{
		if(flattenedBatch.Length < ObjectsToBatch.Count)
		{
			flattenedBatch = new BatchedObject[ObjectsToBatch.Count];
		}
		ObjectsToBatch.Values.CopyTo(flattenedBatch, 0);
	}
	
    /** 
     * UNITY SYSTEM FUNCTION.  Called just before rendering each frame
     */
    bool RegenNeeded = false;
    void LateUpdate()
    {

			
		// Any add or remove rebuilds here first, before matrices are uploaded. This keeps the
		// dictionary order below the same as the slot order baked into the vertex colors.
		bool uploadAll = RegenNeeded;
		if(RegenNeeded)
		{
			RegenNeeded = false;
			_regenBatch();
        }
        // Leaves before batchMaterials[0] is read, since that list is empty while nothing is
        // batched.
        if (ObjectsToBatch.Count == 0) return;
		int iCount = 0;
		int materialCount = 0;
		Material matToUse = batchMaterials[0];
		foreach (KeyValuePair<GameObject, BatchedObject> kvp in ObjectsToBatch)
		{
			BatchedObject theObject = kvp.Value;
			Vector3 objPos = theObject.transform.position;
			Quaternion rotation = theObject.transform.rotation;
			Vector3 scale = theObject.transform.lossyScale;
			// Hidden objects stay in the mesh and get a zero-scale matrix that collapses them to a
			// point, so hiding never needs a rebuild.
			if (! theObject.visible)
				scale = zeroScale;
			// A matrix is uploaded only when the transform changes. Still objects cost nothing per
			// frame.
			if (uploadAll || objPos != theObject.cachedPos ||
			    rotation != theObject.cachedRot ||
			    scale != theObject.cachedScale) {
				
				theObject.cachedPos = objPos;
				theObject.cachedRot = rotation;
				theObject.cachedScale = scale;
				
				matToUse.SetMatrix( MatricePropertyNames[iCount], Matrix4x4.TRS(objPos, rotation, scale) );
			}
			
			
			iCount++;
			
			// Each batch holds MaxInstancesInShader objects, the same split as _regenBatch. With
			// 32, the object at index 32 goes to batch 1, slot 0.
			if(iCount >= MaxInstancesInShader)
			{
				iCount = 0;
				materialCount++;
				
				// After the last full batch, materialCount can equal the list size, so it is not
				// indexed.
				if(materialCount < batchMaterials.Count)
				{
					matToUse = batchMaterials[materialCount];
				}
			}
		}
	}

	#endregion

	#region PUBLIC_INTERFACE
	/** 
	 * addObjectToBatch()
	 *
	 * This function adds an object to the batch.
	 *
	 * obj			What the app should add to the batch
	 */
	public void addObjectToBatch(GameObject obj)
	{
		// Duplicates are ignored. Only the MeshRenderer is checked; _regenBatch skips objects
		// without a MeshFilter.
		if(obj.GetComponent<MeshRenderer>() != null)
		{
			if(! ObjectsToBatch.ContainsKey(obj))
			{
				_addToBatch(obj);
				// The rebuild waits for LateUpdate, so many adds in one frame cost one rebuild.
				RegenNeeded = true;
			}

		}
	}

	private Renderer[] cachedRenderers = null;
	
	public void addObjectAndChildrenToBatch(GameObject obj, bool includeDisabled = false)
	{

		addObjectToBatch(obj);
		
		cachedRenderers = obj.GetComponentsInChildren<MeshRenderer>();
		for(int i = 0; i < cachedRenderers.Length; i++)
		{
			// The filter applies to children only. The root object is added whether its renderer
			// is enabled or not.
			if(cachedRenderers[i].enabled || includeDisabled)
			{
				addObjectToBatch(cachedRenderers[i].gameObject);
			}
		}
	}


	/**
	 * removeObjectFromBatch()
	 *
	 * This function removes an object from the batch.  Enabling the mesh renderers this will cause them to render.
	 */
	public void removeObjectFromBatch(GameObject obj)
	{
		BatchedObject foundObj = null;
		if(ObjectsToBatch.TryGetValue(obj, out foundObj))
		{
			if(foundObj.renderer != null)
			{
				// Batching disabled this renderer, so enabling it makes the object draw on its own
				// again.
				foundObj.renderer.enabled = true;
			}
			
			ObjectsToBatch.Remove(obj);
			
			RegenNeeded = true;
		}
	}
	
	/**
	 * removeObjectAndChildrenFromBatch()
	 *
	 * This function removes an object and it's children renderers from the batch.  Enabling the mesh renderers this will cause them to render.
	 */
	public void removeObjectAndChildrenFromBatch(GameObject obj)
	{
		removeObjectFromBatch(obj);

		// Inactive children are included, so objects added with includeDisabled are removed too.
		cachedRenderers = obj.GetComponentsInChildren<MeshRenderer>(true);
		for(int i = 0; i < cachedRenderers.Length; i++)
		{
			removeObjectFromBatch(cachedRenderers[i].gameObject);
		}
	}
	
	public void setObjectVisible(GameObject obj, bool visible)
	{
		BatchedObject foundObj = null;
		if(ObjectsToBatch.TryGetValue(obj, out foundObj))
		{
			// Only the flag changes. LateUpdate zero-scales the object, and its own renderer stays
			// off.
			foundObj.visible = visible;
		}
	}
	
	/**
	 * ignoreObject()
	 *
	 * This function ignores an object in the batch, so it will not render.
	 */
	public void ignoreObject(GameObject obj)
	{
		BatchedObject foundObj = null;
		if(ObjectsToBatch.TryGetValue(obj, out foundObj))
		{
			foundObj.visible = false;
			
			if(foundObj.renderer != null)
			{
				// The object leaves the batch view but draws through its own renderer.
				// stopIgnoringObject reverses both steps.
				foundObj.renderer.enabled = true;
			}
		}
	}
	
	/**
	 * ignoreObjectAndChildren()
	 *
	 * This function ignores an object and it's children renderers in the batch.  Enabling the mesh renderers this will cause them to render.
	 */
	public void ignoreObjectAndChildren(GameObject obj)
	{
		ignoreObject(obj);

		cachedRenderers = obj.GetComponentsInChildren<MeshRenderer>(true);
		for(int i = 0; i < cachedRenderers.Length; i++)
		{
			ignoreObject(cachedRenderers[i].gameObject);
		}
	}
	
	/**
	 * stopIgnoringObject()
	 *
	 * This function re-enables a previously ignored object, so it will once again be rendered by the batch.
	 */
	public void stopIgnoringObject(GameObject obj)
	{
		BatchedObject foundObj = null;
		if(ObjectsToBatch.TryGetValue(obj, out foundObj))
		{
			foundObj.visible = true;
			
			if(foundObj.renderer != null)
			{
				foundObj.renderer.enabled = false;
			}
		}
	}
	
	/**
	 * stopIgnoringObjectAndChildren()
	 *
	 * This function re-enables a previously ignored object and it's children renderers, so they will once again be rendered by the batch.
	 */
	public void stopIgnoringObjectAndChildren(GameObject obj)
	{
		stopIgnoringObject(obj);

        cachedRenderers = obj.GetComponentsInChildren<MeshRenderer>(true);
		for(int i = 0; i < cachedRenderers.Length; i++)
		{
			stopIgnoringObject(cachedRenderers[i].gameObject);
		}
	}
	
	
	public void Clear()
	{
		// Unlike removeObjectFromBatch, the renderers of cleared objects are left as they are.
		ObjectsToBatch.Clear();
		
		RegenNeeded = true;
	}

	public enum BatchedObjectTypes
	{
		Unknown,
		Grid,
		Character,
	};

	#endregion
	
	#region PRIVATE_METHODS

	/** 
	 * _regenBatch()
	 *
	 * Calls combine instances on getting this batch up to date
	 */
	void _regenBatch()
	{
		//Batches are load balanced by the number of children the this ShaderBatch object already has.
        //This is so you can even out the batch object count even when the max instance count has been reached
        //  since you can call this.addObjectToBatch even if cells have already reached their instance count
        //  this.addObjectToBatch will cause a regen request, which means that addObjectToBatch will be called multiple
        //  times per frame.
		int iCurrentBatchCount = transform.childCount;
		// Batches needed, e.g. 70 objects with 32 per shader gives 3.
		int iMaxBatchCount = Mathf.CeilToInt( (float)ObjectsToBatch.Count / (float)MaxInstancesInShader );
		// Existing children beyond the needed count are still rebuilt, empty, and then removed by
		// the loop at the end.
		int iBatchCount = Mathf.Max( iMaxBatchCount, iCurrentBatchCount );
		int processedObjects = 0;
		
		//For an overview on the process batching, I would recommend reading the following:
		//	http://docs.unity3d.com/ScriptReference/Mesh.CombineMeshes.html
		//	and most importantly:
		//	http://forum.unity3d.com/threads/clear-explanation-of-the-new-dynamic-mesh-batching-on-unity4-2.173527/

		//We modify the meshes of the combined ShaderBatch objects every call of this function
		batchRenderers.Clear();
		batchMaterials.Clear();

		// One enumerator is shared by all batches, so each batch carries on where the last one
		// stopped.
		Dictionary<GameObject, BatchedObject>.Enumerator currEnum = ObjectsToBatch.GetEnumerator();

		for(int i = 0; i < iBatchCount; i++)
        {
            //Grab the child, or create one if need be
			GameObject batchObj = null;
			// Existing child batches are reused in index order. New ones are only created past the
			// current child count.
			if( i < iCurrentBatchCount)
            {
				batchObj = transform.GetChild(i).gameObject;
			}
			else
			{
				batchObj = new GameObject("Batch_"+i);
				batchObj.transform.parent = transform;
				batchObj.transform.localPosition = Vector3.zero;
				// The batch takes this object's layer, so camera culling masks treat it the same
				// way.
				batchObj.layer = gameObject.layer;
			}

			if(batchObj != null)
            {
                //Grab the mesh filter and mesh renderers for this batch's GameObject (grab if exists, create if not)
				MeshFilter batchMeshFilter = batchObj.GetComponent<MeshFilter>();
                if (batchMeshFilter == null)
                {
    				batchMeshFilter = batchObj.AddComponent<MeshFilter>();
    				// The mesh is marked dynamic because it is cleared and refilled on every
    				// rebuild.
    				batchMeshFilter.mesh.MarkDynamic();
    			}
				
				MeshRenderer batchMeshRenderer = batchObj.GetComponent<MeshRenderer>();
                if (batchMeshRenderer == null)
                {
    				batchMeshRenderer = batchObj.AddComponent<MeshRenderer>();
                    // The material is only set when the renderer is created. Reused children keep
                    // the one they already have.
                    batchMeshRenderer.material = BatchMaterial;
    				
                    //Hack to make alternating quality sorting
                    QualitySwapMeshRenderer qsmr = this.GetComponent<QualitySwapMeshRenderer>();
                    if(qsmr != null)
                    {
                        Material swapMat = qsmr.GetMaterialForCurrentQualitySetting();
                        if(swapMat != null)
                        {
                            batchMeshRenderer.material = swapMat;
                        }
                    }
    			}

                //Clear out old combined mesh
    			batchMeshFilter.mesh.Clear();
    			
                //Clear out old color array
    			vertColors.Clear();
    			
                //Keep track of all of the renderers for the GameObject we are creating / updating
                batchRenderers.Add(batchMeshRenderer);
    			// renderer.material gives each batch its own material instance, so each batch
    			// holds its own set of matrices.
    			batchMaterials.Add(batchMeshRenderer.material);
    			
                //Figure out all of the objects that should be processed this round
				combiners.Clear();
				// For example, 70 objects and 32 per shader give the ranges 0-31, 32-63 and 64-69.
				int maxThisBatch = Mathf.Min(ObjectsToBatch.Count, processedObjects+MaxInstancesInShader);
				for(int j = processedObjects; j < maxThisBatch; j++)
				{
					//Keep track of how many objects we've processed
					currEnum.MoveNext();

					//Grab the mesh filter to know what mesh to fuse into the batch
					BatchedObject bObj = currEnum.Current.Value;
				
                    CombineInstance newCombine = new CombineInstance();
					newCombine.mesh = bObj.filter != null ? bObj.filter.sharedMesh : null;
                    // The slot is skipped but still counted, so the color index below stays in
                    // line with LateUpdate's iCount. This object's renderer stays enabled.
                    if (newCombine.mesh == null) continue;

					//Hide the mesh renderers in the middle of batching so that there's not a frame skipped
					if(bObj.visible)
					{
						if(bObj.renderer != null)
						{
							bObj.renderer.enabled = false;
						}
					}
                    
                    //Handle Color to know what kind of object to display per-vert
  					Color32 tmpColor = new Color32((byte)(j-processedObjects), 0, 0, 0);
                    // The red channel holds the slot index, from 0 to MaxInstancesInShader-1, as a
                    // byte. Values of 256 or more would wrap.
                    for (int k = 0; k < newCombine.mesh.vertexCount; k++)
                    {
                        vertColors.Add(tmpColor);
                    }

					//Set submesh index and all systems are go
					newCombine.subMeshIndex = 0;
					combiners.Add( newCombine );
				}
				
				// The meshes are then combined without transforms (useMatrices false). Vertices
				// stay in local space, and the matrices in LateUpdate place them.
				processedObjects = maxThisBatch;
				
                //Combine all objects into a mesh
				batchMeshFilter.mesh.CombineMeshes(combiners.ToArray(), true, false);

                //Set colors on the resulting mesh so that Unity batches all items into one submesh
  				batchMeshFilter.mesh.colors32 = vertColors.ToArray();
				
				// The combined bounds only cover local-space vertices, so custom bounds stop wrong
				// culling of batches spread across the scene.
				if(UseCustomBounds)
				{
					batchMeshFilter.mesh.bounds = customBounds;
				}
			}
		}
		
		//Kill whatever other children remain if it's bigger than the requested size
		while(transform.childCount > iMaxBatchCount)
		{
			// Detaching the child first lowers childCount at once. Destroy is deferred, so without
			// this the loop would not end.
			Transform t = transform.GetChild( transform.childCount-1 );
			t.parent = null;
			
			//Make sure we set this to null so it can be destroyed
			MeshFilter filter = t.GetComponent<MeshFilter>();
			if(filter != null)
			{
				if(Application.isEditor)
				{
					//From documentation:  Use DestroyImmediate only if you need to destroy the object in Edit mode. You should generally use Destroy instead of DestroyImmediate, as DestroyImmediate can cause crashes or accidental data loss.
					Object.DestroyImmediate(filter.mesh);
				}
				else
				{
					// filter.mesh is a mesh owned by this batch, not an asset, so it must be
					// destroyed explicitly.
					Destroy(filter.mesh);
				}
			}
			
			Destroy(t.gameObject);
		}
	}
	
	/**
	 * _addToBatch()
	 *
	 * This function adds a game object to the batch.  It does not regen the batch, so it won't take effect until _regenBatch() is called.
	 */
	void _addToBatch(GameObject obj)
	{
        BatchedObject newBatchedObject = new BatchedObject();
        newBatchedObject.transform = obj.transform;
        newBatchedObject.visible = true;
        newBatchedObject.renderer = obj.GetComponent<MeshRenderer>();
        newBatchedObject.filter = obj.GetComponent<MeshFilter>();
        ObjectsToBatch.Add(obj, newBatchedObject);
	}
	
	#endregion
	
	#region CLEANUP

	/** 
	 * OnDestroy() - Destroy all of this objects children meshes
	 */
	public void OnDestroy()
	{
		// Only the meshes are freed here. The child GameObjects are destroyed along with this
		// object.
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			MeshFilter filter = t.GetComponent<MeshFilter>();
			if(filter != null)
			{
				if(Application.isEditor)
				{
					//From documentation:  Use DestroyImmediate only if you need to destroy the object in Edit mode. You should generally use Destroy instead of DestroyImmediate, as DestroyImmediate can cause crashes or accidental data loss.
					Object.DestroyImmediate(filter.mesh);
				}
				else
				{
					Destroy(filter.mesh);
				}
			}
		}
	}

    private class BatchedObject
    {
        public Transform transform;
        public MeshRenderer renderer;
        public MeshFilter filter;
        public bool visible = true;
        
		public Vector3 cachedPos = Vector3.zero;
		public Quaternion cachedRot = Quaternion.identity;
		/// <summary>
		/// This starts at zero, so any object with a non-zero scale uploads its matrix on its first
		/// frame.
		/// </summary>
		public Vector3 cachedScale = Vector3.zero;
    }

	#endregion

	#region ACCESSORS

	//Accessors
	public int batchCount { get { return ObjectsToBatch.Count; } }
	
	public bool objectInBatch(GameObject obj)
	{
		return ObjectsToBatch.ContainsKey(obj);
	}
	
	public bool objectOrChildrenInBatch(GameObject obj)
	{
		if(ObjectsToBatch.ContainsKey(obj)) return true;
		
		cachedRenderers = obj.GetComponentsInChildren<MeshRenderer>(true);
		for(int i = 0; i < cachedRenderers.Length; i++)
		{
			if(ObjectsToBatch.ContainsKey(cachedRenderers[i].gameObject))
			{
				return true;
			}
		}
		
		return false;
	}
	
	#endregion


	#region DEBUG
	
	public void OnDrawGizmos()
	{
		if(ShowDebugInfo)
		{
			foreach(BatchedObject obj in ObjectsToBatch.Values)
			{
				Gizmos.color = obj.visible ? Color.green : Color.red;	
				Gizmos.DrawWireSphere(obj.transform.position, 1.0f);
			}
		}
	}
	#endregion


}
