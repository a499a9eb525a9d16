/*
 * Bakes every MeshFilter under a set of objects into one mesh on a parent object, expressed in the
 * parent's local space. Each source object is deactivated once its meshes have been gathered. A
 * parent without a MeshRenderer gets one, using the material of the first renderer found, or a
 * QualitySwapMeshRenderer's material from the first object. Returns the new mesh, or null when the
 * array is null or empty.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class MeshCombineHelper
{
    private static Notify notify = new Notify(typeof(MeshCombineHelper).Name);

    /// <summary>
    /// Combines the meshes of all combinable objects into a single object.
    /// All available combinables at the time of this function's call will 
    /// be disabled -- their submeshes will have been copied. Their children
    /// will not be copied.
    /// </summary>
    public static Mesh combineTheseIntoThis(GameObject[] toCombine,
                                            GameObject parent,
                                            bool optimizeMesh = true,
                                            bool allowDisabled = false)
    {
        if (toCombine == null)
        {
            return null;
        }

        if (toCombine.Length == 0)
        {
            return null;
        }

        MeshRenderer meshRenderer = parent.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = parent.AddComponent<MeshRenderer>();

            // Copy material from first object in list
            Material material = null;
            Renderer renderer = null;
            
            for (int i = 0; i < toCombine.Length; ++i)
            {
                // GetComponentInChildren checks the object itself first, and the loop stops at the
                // first object that has any renderer.
                renderer = toCombine[i].GetComponentInChildren<Renderer>();
                if (renderer != null)
                {
                    break;
                }
            }
            
            if (renderer == null)
            {
                notify.Warning("error! first object in combine list has no renderer! [" + toCombine[0].name + "]");
            }
            else
            {
                material = renderer.sharedMaterial;
            }

            // Only the first object is checked, and its quality-specific material, when present,
            // replaces the one found above.
            QualitySwapMeshRenderer qualitySwap = toCombine[0].GetComponentInChildren<QualitySwapMeshRenderer>();
            if (qualitySwap)
            {
                Material qualMat = qualitySwap.GetMaterialForCurrentQualitySetting();
                if (qualMat != null)
                {
                    material = qualMat;
                }
            }

            // Applies only to a renderer created here, because a parent that already has one skips
            // this whole block.
            if (!SystemManager.UseRealTimeShadows())
            {
                meshRenderer.castShadows = false;
                meshRenderer.receiveShadows = false;
            }

            if (material != null)
            {
                meshRenderer.sharedMaterial = material;
            }
        }

        MeshFilter meshFilter = parent.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = parent.AddComponent<MeshFilter>();
        }

        List<CombineInstance> combiner = new List<CombineInstance>();
        // A fresh mesh on every call replaces whatever mesh the filter held before.
        meshFilter.mesh = new Mesh();

        // Find every MeshFilter object in the entire hierarchies,
        // except for "parent".
        foreach (GameObject go in toCombine)
        {
            // allowDisabled is passed as the includeInactive flag, so inactive children are
            // gathered only when it is true.
            MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter>(allowDisabled);

            foreach (MeshFilter filter in filters)
            {
                for (int i = 0; i < filter.sharedMesh.subMeshCount; i++)
                {
                    CombineInstance ci = new CombineInstance();

                    ci.mesh = filter.sharedMesh;
                    ci.subMeshIndex = i;
                    // Parent world-to-local times child local-to-world maps child vertices into
                    // parent space; e.g. an unrotated, unscaled child at world (5,0,0) under a
                    // parent at (2,0,0) ends up offset by (3,0,0).
                    ci.transform = (parent.transform.localToWorldMatrix.inverse *
                                    filter.gameObject.transform.localToWorldMatrix);
                    combiner.Add(ci);
                }
            }
            
            // Deactivated only after its filters are collected, so the source stops rendering and
            // only the combined mesh shows.
            go.SetActive(false);
        }

        // Passing true merges all submeshes into one, so the result draws with the single material
        // chosen above.
        meshFilter.mesh.CombineMeshes(combiner.ToArray(), true);

        if (optimizeMesh)
        {
            meshFilter.mesh.Optimize();
        }

        return meshFilter.mesh;
    }
}
