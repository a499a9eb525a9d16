/*
 * Compares two audio clips by name, treating two nulls as equal and a single null as unequal.
 */
using UnityEngine;

public class SnUtility
{
    public static bool SafeClipCompare(AudioClip inClip1, AudioClip inClip2)
    {
        if (inClip1 == null)
        {
            return (inClip2 == null);
        }
        else if (inClip2 == null)
        {
            return false;
        }
        else
        {
            return (inClip1.name == inClip2.name);
        }
    }
}
