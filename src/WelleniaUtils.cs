using UnityEngine;


public static class WelleniaUtils {
  /// <summary>
  /// A landscape device orientation counts as widescreen; otherwise a screen wider than tall counts
  /// unless the device reports portrait, so face-up or unknown orientations fall back to screen
  /// size.
  /// </summary>
  public static bool isWidescreen() {
    if ( Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight ) {
      // iOS and Android initial orientation doesnt work here.
      return true;
    } else if ( Screen.width > Screen.height && Input.deviceOrientation != DeviceOrientation.Portrait && Input.deviceOrientation != DeviceOrientation.PortraitUpsideDown ) {
      return true;
    }

    return false;
  }



  /// <summary>
  /// Draws precision green segments from pointA through points from WelleniaMath.bezierInterp at t
  /// = 1/precision up to 1; precision 10 samples 0.1, 0.2 … 1.0, and 0 draws no curve. Handles get
  /// small red and blue cubes and white lines to their endpoints.
  /// </summary>
  public static void drawBezierGizmos(Vector3 pointA, Vector3 handleA, Vector3 pointB, Vector3 handleB, int precision = 10) {
    Gizmos.color = Color.green;

    Vector3 lastPoint = pointA;

    for ( int i = 0; i < precision; i++ ) {
      float time = (i + 1) / ((precision) * 1.0f);
      Vector3 output = Vector3.zero;
      WelleniaMath.bezierInterp(ref pointA, ref handleA, ref pointB, ref handleB, time, ref output);

      Gizmos.DrawLine(lastPoint, output);
      lastPoint = output;
    }

    Gizmos.color = Color.red;
    Gizmos.DrawCube(handleA, Vector3.one * 0.01f);
    Gizmos.color = Color.blue;
    Gizmos.DrawCube(handleB, Vector3.one * 0.01f);

    Gizmos.color = Color.white;
    Gizmos.DrawLine(handleA, pointA);
    Gizmos.DrawLine(handleB, pointB);
  }
}
