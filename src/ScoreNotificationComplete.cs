/*
 * Signature of a callback given a score amount, a direction and a blink flag.
 */
using UnityEngine;

public delegate void ScoreNotificationComplete(int amount, Vector3 direction, bool showBlink);
