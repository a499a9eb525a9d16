/*
 * Enum listing NONE, PROGRESS, COMPLETE and ERROR; NONE is zero, the default value.
 */
using UnityEngine;

public enum UtAsyncEvent
{
    NONE,

    PROGRESS,
    COMPLETE,
    ERROR
}
