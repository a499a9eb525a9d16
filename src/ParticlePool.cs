/*
 * Builds pools of particle effects when it wakes and hands them out by prefab name. For each
 * prefab in particlePrefabs it creates as many instances as numberInPool gives at the same index,
 * under a Singles holder, and getParticleSingleUsingName cycles through them round robin. Each
 * prefab in particleGroups gets one ParticleGroupPrime instance under a Groups holder, and
 * getParticleGroupUsingName returns an idle one or creates another. Groups draw their singles from
 * this pool in init, so the singles must be built first. externalUpdate advances every group this
 * pool made and must be called each frame for them to emit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ParticlePool : MonoBehaviour {
    private Dictionary<string, List<ParticleSinglePrime>> poolNameToParticleSingles;
    private Dictionary<string, Vector2> poolNameToParticleIndices; // holds 'x': current index in list, 'y': max value
    private Dictionary<string, List<ParticleGroupPrime>> poolNameToGroupList;
    /// <summary>
    /// Holds the SlamParticle component found on each group when that group was created.
    /// </summary>
    private Dictionary<ParticleGroupPrime, SlamParticle> groupToSlamParticle;
    /// <summary>
    /// Every group instance in creation order; externalUpdate walks this list.
    /// </summary>
    private List<ParticleGroupPrime> groupsFlat;
    [SerializeField]
    public List<GameObject> particlePrefabs = new List<GameObject>();
    [SerializeField]
    public List<int> numberInPool = new List<int>();

    [SerializeField]
    public List<GameObject> particleGroups = new List<GameObject>();

    private Transform singleRoot;
    private Transform groupRoot;

    void Awake()
    {
        poolNameToParticleSingles = new Dictionary<string, List<ParticleSinglePrime>>(StringComparer.Ordinal);
        poolNameToParticleIndices = new Dictionary<string, Vector2>(StringComparer.Ordinal);
        poolNameToGroupList = new Dictionary<string, List<ParticleGroupPrime>>(StringComparer.Ordinal);
        groupsFlat = new List<ParticleGroupPrime>();
        groupToSlamParticle = new Dictionary<ParticleGroupPrime, SlamParticle>();

        GameObject fSingles = new GameObject();
        singleRoot = fSingles.transform;
        singleRoot.parent = transform;
        singleRoot.name = "Singles";
        singleRoot.localPosition = Vector3.zero;

        GameObject fGroups = new GameObject();
        groupRoot = fGroups.transform;
        groupRoot.parent = transform;
        groupRoot.name = "Groups";
        groupRoot.localPosition = Vector3.zero;

        // numberInPool is read by the same index, so it needs at least as many entries as
        // particlePrefabs. Prefab names become dictionary keys, and Dictionary.Add throws on a
        // repeated name.
        for (int i = 0; i < particlePrefabs.Count; i++)
        {
            GameObject p = new GameObject();
            p.transform.parent = singleRoot;
            p.name = particlePrefabs[i].name + "s";
            p.transform.localPosition = Vector3.zero;
            List<ParticleSinglePrime> children = new List<ParticleSinglePrime>();
            for (int j = 0; j < numberInPool[i]; j++)
            {
                GameObject g = ((GameObject)Instantiate(particlePrefabs[i]));
                g.transform.parent = p.transform;
                g.name = particlePrefabs[i].name;
                g.transform.localPosition = Vector3.zero;
                // A prefab without ParticleSinglePrime adds null here, and only non-null entries
                // get init.
                children.Add(g.GetComponent<ParticleSinglePrime>());
                if (children[j])
                {
                    children[j].init();
                }
            }
            string pName = particlePrefabs[i].name;
            poolNameToParticleSingles.Add(pName, children);
            // x starts at 0, and y holds the pool size used for wrapping.
            poolNameToParticleIndices.Add(pName, new Vector2(0, numberInPool[i]));
        }
        for (int i = 0; i < particleGroups.Count; i++)
        {
            GameObject g = new GameObject();
            g.transform.parent = groupRoot;
            g.name = particleGroups[i].name + "s";
            g.transform.localPosition = Vector3.zero;

            GameObject x = ((GameObject)Instantiate(particleGroups[i]));
            ParticleGroupPrime pg = x.GetComponent<ParticleGroupPrime>();
            pg.name = particleGroups[i].name + "-0";
            pg.transform.parent = g.transform;
            // init pulls singles from the single pools, which already exist at this point.
            pg.init(this);
            List<ParticleGroupPrime> children = new List<ParticleGroupPrime>();
            children.Add(pg);
            groupsFlat.Add(pg);
            poolNameToGroupList.Add(particleGroups[i].name, children);

            SlamParticle slammin = pg.GetComponent<SlamParticle>();
            if (slammin)
            {
                groupToSlamParticle.Add(pg, slammin);
            }
        }
    }

    /// <summary>
    /// Scratch reference reused by lookups.
    /// </summary>
    private List<ParticleGroupPrime> groupList;
    public ParticleGroupPrime getParticleGroupUsingName(string poolName)
    {
        if (poolNameToGroupList.ContainsKey(poolName))
        {
            groupList = poolNameToGroupList[poolName];
            // Returns the first group that is not playing, so finished groups are reused before
            // new ones are made.
            for (int i = 0; i < groupList.Count; i++)
            {
                if (!groupList[i].isPlaying())
                {
                    return groupList[i];
                }
            }
            // When every group of this name is busy, a new instance is made from the matching
            // prefab. It is parented beside the first instance and added to both the pool and the
            // update list, so each busy lookup grows the pool by one.
            for (int i = 0; i < particleGroups.Count; i++)
            {
                if (particleGroups[i].name == poolName)
                {
                    GameObject master = ((GameObject)Instantiate(particleGroups[i]));
                    ParticleGroupPrime pg = master.GetComponent<ParticleGroupPrime>();
                    pg.name = particleGroups[i].name;
                    pg.transform.parent = groupList[0].transform.parent;
                    pg.init(this);
                    groupList.Add(pg);
                    groupsFlat.Add(pg);
                    poolNameToGroupList[poolName] = groupList;

                    SlamParticle slammin = pg.GetComponent<SlamParticle>();
                    if (slammin)
                    {
                        groupToSlamParticle.Add(pg, slammin);
                    }
                    return pg;
                }
            }
        }
        // Unknown names return null.
        return null;
    }

    public ParticleSinglePrime getParticleSingleUsingName(string poolName)
    {
        if (poolNameToParticleSingles.ContainsKey(poolName))
        {
            Vector2 indexPack = poolNameToParticleIndices[poolName];
            int index = (int)indexPack.x; //get current index
            // Worked example: with 3 in the pool, successive calls return 0, 1, 2, then 0 again,
            // so a single that is handed out may still be in use by an earlier caller.
            indexPack.x = (index + 1) % (int)indexPack.y; //iterate index for next use
            poolNameToParticleIndices[poolName] = indexPack;
            return poolNameToParticleSingles[poolName][index];
        }
        return null;
    }

    public SlamParticle getSlamParticleFromGroup(ParticleGroupPrime particleGroup)
    {
        if (groupToSlamParticle.ContainsKey(particleGroup))
        {
            return groupToSlamParticle[particleGroup];
        }
        return null;
    }

    /// <summary>
    /// Groups not created by this pool are not advanced here.
    /// </summary>
    public void externalUpdate(float deltaTime)
    {
        for (int i = 0; i < groupsFlat.Count; i++)
            groupsFlat[i].externalUpdate(deltaTime);
    }
}
