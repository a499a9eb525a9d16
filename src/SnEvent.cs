/*
 * Defines event kinds, NONE first and zero, and a struct holding kind, pool, channel, trigger and
 * AudioClip.
 */
using UnityEngine;

public enum SnEventType
{
	NONE,

	PLAY,
	PAUSE,
	STOP,
	END,

	END_QUEUE,

	TRIGGER
}
public struct SnEvent
{
    public SnEventType mType;
    public string mPool;
    public string mChannel;
    public string mTrigger;
    public AudioClip mClip;
}
