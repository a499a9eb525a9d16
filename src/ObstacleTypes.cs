/*
 * Obstacle kinds; Obstacle adds 25 to each ordinal to get its grid type.
 */
using UnityEngine;
public abstract class ObstacleTypes {
	public enum Type{None, Ramp, Spring, Hole, Switch, Mud, SIZE};
}
