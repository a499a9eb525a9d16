using UnityEngine;

/// <summary>
/// Shared animation curves set in the inspector; consumers read the fields directly.
/// </summary>
public class CurvePool : MonoBehaviour {

  // policy, BCE
  public AnimationCurve bounceCurve;

  // button scaling, DTT
  public AnimationCurve scaleAndJiggleCurve;

}
