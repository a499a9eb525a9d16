/*
 * Tags the component as the BlackHole on-demand powerup; applying it runs only the base behaviour
 * and returns false.
 */
using UnityEngine;
using System;

public class OD_BlackHole : OnDemandPowerup
{
	protected override void Awake()
	{
		onDemandPowerupType = OnDemandPowerupTypes.Type.BlackHole;
	}

	public override bool applyPowerup(Grid grid, Player player)
	{
		base.applyPowerup(grid, player);

		return false;
	}
}
