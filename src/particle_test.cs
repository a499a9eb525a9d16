/*
 * Pressing S toggles a test. The first press takes three z_testGroup groups from the particle
 * pool, places them 10 units apart along negative x and plays them with differing first arguments.
 * The next press stops and forgets them.
 */
using System.Collections.Generic;
using UnityEngine;

public class particle_test : MonoBehaviour
{
	public ParticlePool particlePool;
	private bool down = false;
	private bool simulating = false;
	private List<ParticleGroupPrime> particleGroups = new List<ParticleGroupPrime>();

	void Start ()
	{
	}
	
	void Update ()
	{
		if (Input.GetKey(KeyCode.S))
		{
			// down makes a held key count only once; it clears when S is released.
			if (!down)
			{
				simulate();
				down = true;
			}
		}
		else
		{
			down = false;
		}
	}
	
	void simulate()
	{
		if (!simulating)
		{
			ParticleGroupPrime group;
			
			group = particlePool.getParticleGroupUsingName("z_testGroup");
			group.setPosition(Vector3.zero);
			group.play(100,100);
			particleGroups.Add(group);
			
			group = particlePool.getParticleGroupUsingName("z_testGroup");
			group.setPosition(Vector3.left * 10);
			group.play(200,100);
			particleGroups.Add(group);
			
			group = particlePool.getParticleGroupUsingName("z_testGroup");
			group.setPosition(Vector3.left * 20);
			group.play(300,100);
			particleGroups.Add(group);
		}
		else
		{
			for (int i = 0; i < particleGroups.Count; i ++)
			{
				particleGroups[i].stop();
			}
			
			particleGroups.Clear();
		}
		
		simulating = !simulating;
	}
}
