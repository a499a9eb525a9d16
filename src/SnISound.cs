/*
 * Interface with two Play overloads returning SnIChannel; one takes an inForce flag.
 */
using UnityEngine;

public interface SnISound
{
    SnIChannel Play();
    SnIChannel Play(bool inForce);
}
