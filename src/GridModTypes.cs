/*
 * Grid mod kinds; NONE is -1, so Default is 0.
 */
using UnityEngine;

public class GridModTypes
{
	public enum Type
    {
        NONE = -1,
        Default,
        Boss,
		Puzzle,
		Treasure,
        SIZE
    }
}
