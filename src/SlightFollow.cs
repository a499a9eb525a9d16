/*
 * Each frame, moves this transform toward a goal on the line through anchorPos along constrainDir.
 * The goal is offset by followFactor times the target's distance from the anchor along that line,
 * and each frame covers lerpFactor of the gap. Example: target 10 units along, factors 0.1: goal 1
 * unit out, moved 10% of the way per frame. setup sets the target and anchor; Start anchors at the
 * target only if setup hasn't run.
 */
using UnityEngine;
using System.Reflection;  // just to support notification system

/// <summary>
/// Makes this transform slightly follow the target point
/// </summary>
public class SlightFollow : MonoBehaviour
{
  private static Notify notify = null;

  void Awake() {
    if ( notify == null ) {
      notify = new Notify( this.GetType().Name );
    }
  }

  public Transform target;
  public float followFactor = 0.10f;
  public float lerpFactor = 0.10f;

  public Vector3 constrainDir = Vector3.left;

  private bool initialized = false;
  private Vector3 anchorPos = Vector3.zero;

  void Start() {
    constrainDir.Normalize();
    if ( target != null && !initialized ) {
      anchorPos = target.position;
    }
  }

  /// <summary>
  /// Returns the step Update would take, without moving, multiplied component-wise by constrainDir
  /// and by 15; with the default left direction only x remains, sign flipped.
  /// </summary>
  public Vector3 updateCamera() {
    if ( target != null ) {
      Vector3 toTarget = target.position - anchorPos;
      float distanceFromAnchor = Vector3.Dot(toTarget, constrainDir);
      Vector3 updatedPos = Vector3.Lerp(transform.position, anchorPos + constrainDir * distanceFromAnchor * followFactor, lerpFactor) - transform.position;
      return Vector3.Scale(updatedPos, constrainDir) * 15f;
    }
    return Vector3.zero;
  }

  void Update() {
    if ( target != null ) {
      Vector3 toTarget = target.position - anchorPos;
      float distanceFromAnchor = Vector3.Dot(toTarget, constrainDir);
      transform.position = Vector3.Lerp(transform.position, anchorPos + constrainDir * distanceFromAnchor * followFactor, lerpFactor);
    }
  }

  public void setAnchorPos(Vector3 pos) {
    anchorPos = pos;
  }

  public void setup(Transform t, bool setAnchor = true) {
    target = t;
    if ( setAnchor ) {
      anchorPos = transform.position;
    }
    initialized = true;
  }
}
