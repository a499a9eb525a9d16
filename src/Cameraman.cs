/*
 * Frames the level grid for the camera, then steers the camera each frame. init resets the rig to
 * the poses saved in Awake and finds the four grid points that lie farthest out in viewport space.
 * It slides the camera parent in fixed steps until their midpoints sit on a target viewport point.
 * It then steps the camera along local down until those points reach the viewport margins, saving
 * that pose as optimalCamPosition. Update reads the same four points to zoom out, zoom in, follow
 * a focus transform or ease back to the optimal pose, so init must run first.
 */
#define SHOW_ERROR
#define SHOW_WARNING

using UnityEngine;
using System.Reflection;  // just to support notification system

/// <summary>
/// Frames the play grid in the camera, zooms it and keeps it centered.
/// </summary>
public class Cameraman : MonoBehaviour {
  /// <summary>
  /// Shared by every instance; the first Awake creates it, and init reports its loop errors and
  /// warnings through it.
  /// </summary>
  private static Notify notify = null;

  void Awake() {
    if ( notify == null ) {
      notify = new Notify( this.GetType().Name );
    }
    // Saved once, so each init starts from the same rig pose whatever a previous level or Update
    // moved.
    originalPosition = camTransform.parent.localPosition;
    originalCamPosition = camTransform.localPosition;
  }

  private const float CENTER_X = 0.5f;
  private const float CENTER_Y = 0.3666f;
  private const float RECIPE_BIAS_X = -0.025f;
  private const float WIDESCREEN_BIAS_Y = 0.01f;
  private const float WIDESCREEN_ZOOM_THRESHOLD_Y = 0.05f;
  private const float COOLOFF = 1.5f;
  private const float RESTORE_STRENGTH = 1f;
  private const float MOVE_THRESHOLD = 0.1f;
  private const float ZOOM_STRENGTH = 2f;

  public SlightFollow slightFollow;
  public AvoidUILineSegments avoidUI;
  public Camera cam;
  public Transform camTransform;

  private bool zoomOut = false;
  private bool zoomIn = false;
  private bool recenterCamera = false;
  private Transform focusTransform = null;
  private float levelTypeCenterOffsetX = 0f;

  private Vector3 CameraParentOriginalPosition = Vector3.zero;
  private Vector3 originalPosition = Vector3.zero;
  private Vector3 originalCamPosition = Vector3.zero;
  /// <summary>
  /// Local camera pose found by init's zoom loop; Update's default branch eases back to it and the
  /// focus branch aims 20 units below its y.
  /// </summary>
  private Vector3 optimalCamPosition = Vector3.zero;

  private float recenterCENTER_X = 0.5f;
  private float recenterCENTER_Y = 0.42f;

  private LevelParser.GridTypes[] gridTypeMask = new LevelParser.GridTypes[1];

  /// <summary>
  /// Written by init and read every Update; before init runs they are all the world origin.
  /// </summary>
  private Vector3 worldFarLeft = Vector3.zero;
  private Vector3 worldFarRight = Vector3.zero;
  private Vector3 worldFarUp = Vector3.zero;
  private Vector3 worldFarDown = Vector3.zero;

  public void init(Vector3 gridCenter, Vector3[] gridPositions, Transform playerTransform, Transform dogTransform, Transform stackTopTransform, UIControlInGame uiGameController, LevelType gsType, bool isTutorial) {
    camTransform.parent.localPosition = originalPosition;
    camTransform.localPosition = originalCamPosition;
    bool widescreen = WelleniaUtils.isWidescreen();

    // include the dog in the framed positions
    if ( dogTransform != null ) {
      // Builds a new array one longer, with the dog last, rather than writing into the caller's
      // array.
      Vector3[] positions = new Vector3[gridPositions.Length + 1];
      for ( int i = 0; i < gridPositions.Length; i++ ) {
        positions[i] = gridPositions[i];
      }
      positions[positions.Length - 1] = dogTransform.position;
      gridPositions = positions;
    }

    // find the outermost positions in viewport space
    worldFarLeft = Vector3.zero;
    worldFarRight = Vector3.zero;
    worldFarUp = Vector3.zero;
    worldFarDown = Vector3.zero;
    // Minima start at 1 and maxima at 0, so a point only counts inside those bounds: if every x
    // exceeds 1, worldFarLeft stays at the origin.
    Vector2 viewportMin = new Vector2(1f, 1f);
    Vector2 viewportMax = new Vector2(0f, 0f);
    // A point may lower a minimum and raise the maximum in the same
    // pass. worldFarUp ends as the point with the smallest viewport y and worldFarDown as the
    // largest. With no positions, all four stay at the world origin.
    foreach ( Vector3 pos in gridPositions ) {
      Vector3 viewportPos = cam.WorldToViewportPoint(pos);
      if ( viewportMin.x > viewportPos.x ) {
        viewportMin.x = viewportPos.x;
        worldFarLeft = pos;
      }
      if ( viewportMax.x < viewportPos.x ) {
        viewportMax.x = viewportPos.x;
        worldFarRight = pos;
      }
      if ( viewportMin.y > viewportPos.y ) {
        viewportMin.y = viewportPos.y;
        worldFarUp = pos;
      }
      if ( viewportMax.y < viewportPos.y ) {
        viewportMax.y = viewportPos.y;
        worldFarDown = pos;
      }
    }

    // Scene-view rays lasting 5 seconds: red at the four far points, white at the horizontal
    // midpoint.
    Debug.DrawRay(worldFarLeft, Vector3.up * 5f, Color.red, 5f);
    Debug.DrawRay(worldFarRight, Vector3.up * 5f, Color.red, 5f);
    Debug.DrawRay(worldFarUp, Vector3.up * 5f, Color.red, 5f);
    Debug.DrawRay(worldFarDown, Vector3.up * 5f, Color.red, 5f);
    Debug.DrawRay((worldFarLeft + worldFarRight) / 2f, Vector3.up * 5f, Color.white, 5f);

    float centerX = CENTER_X;
    float centerY = CENTER_Y;
    // Example: a recipe level gives centerX = 0.5 - 0.025 = 0.475, and widescreen gives centerY =
    // 0.3666 + 0.01 = 0.3766. The x bias is also kept for Update's recenter target.
    if ( gsType == LevelType.RECIPE ) {
      levelTypeCenterOffsetX = RECIPE_BIAS_X;
      centerX += RECIPE_BIAS_X;
    }
    if ( widescreen ) {
      centerY += WIDESCREEN_BIAS_Y;
    }

    // step the camera parent until the grid is centered
    const int maxLoops = 1000;
    float step = WIDESCREEN_BIAS_Y;
    int loopsLeft = maxLoops;
    // Starts at -1 so its absolute value passes the first test and the loop runs at least once.
    float offCenter = -1f;
    while ( Mathf.Abs(offCenter) > 0.005f && loopsLeft > 0 ) {
      Vector3 midHorizontal = (cam.WorldToViewportPoint(worldFarLeft) + cam.WorldToViewportPoint(worldFarRight)) / 2f;
      Vector3 midVertical = (cam.WorldToViewportPoint(worldFarUp) + cam.WorldToViewportPoint(worldFarDown)) / 2f;
      Vector3 move = Vector3.zero;
      if ( midHorizontal.x < centerX ) {
        move.x -= step;
      } else if ( midHorizontal.x > centerX ) {
        move.x += step;
      }
      if ( midVertical.y < centerY ) {
        move.z -= step;
      } else if ( midVertical.y > centerY ) {
        move.z += step;
      }
      camTransform.parent.localPosition += move;
      // Measured from midpoints taken before this pass's move, so the loop stops one move after
      // the rig came within 0.005.
      offCenter = Mathf.Abs(midHorizontal.x - centerX) + Mathf.Abs(midVertical.y - centerY);
      loopsLeft--;
    }

    if ( loopsLeft <= 0 ) {
      notify.Error("Cameraman.cs > init() > \"center\": looped indefinitely! (over " + maxLoops + ")");
    }

    // move the camera down until the grid touches the viewport margins
    bool fits = true;
    Vector2 upperLeft = UIManagerMS.Instance.getAspectViewportUpperLeft();
    // The aspect viewport's left inset is the margin for both axes; widescreen swaps the y margin
    // for 0.05, skips the left/right test and allows 75 units instead of 50.
    Vector2 margin = Vector2.one * upperLeft.x;
    loopsLeft = maxLoops;
    step = MOVE_THRESHOLD;
    float maxDistance = 50f;
    float distance = 0f;
    bool checkHorizontal = true;
    if ( widescreen ) {
      checkHorizontal = false;
      margin.y = WIDESCREEN_ZOOM_THRESHOLD_Y;
      maxDistance = 75f;
    }

    // Each pass adds 0.1 to distance, so maxDistance ends the loop after about 500 passes (750
    // widescreen). The move follows the check, so the pass that first finds a point past a margin
    // still moves once.
    while ( fits && distance < maxDistance && loopsLeft > 0 ) {
      if ( checkHorizontal ) {
        if ( cam.WorldToViewportPoint(worldFarLeft).x < margin.x || cam.WorldToViewportPoint(worldFarRight).x > 1f - margin.x ) {
          fits = false;
        }
      }
      if ( cam.WorldToViewportPoint(worldFarUp).y < margin.y || cam.WorldToViewportPoint(worldFarDown).y > 1f - margin.y ) {
        fits = false;
      }
      camTransform.localPosition += Vector3.down * step;
      distance += step;
      loopsLeft--;
    }

    if ( distance >= maxDistance ) {
      notify.Warning("Cameraman.cs > init() > \"zoom\": passed max distance! (over " + maxDistance + ")");
    }
    if ( loopsLeft <= 0 ) {
      notify.Error("Cameraman.cs > init() > \"zoom\": looped indefinitely! (over " + maxLoops + ")");
    }

    optimalCamPosition = camTransform.localPosition;
    // Clears both zoom flags so Update starts easing toward the new optimal pose.
    zoomCamera(false);

    if ( slightFollow ) {
      // setup anchors at the follower's own position; setAnchorPos then replaces that with the
      // grid center, so this order decides the final anchor.
      slightFollow.setup(playerTransform, true);
      slightFollow.setAnchorPos(gridCenter);
    }

    if ( avoidUI ) {
      avoidUI.setTarget(stackTopTransform, uiGameController, cam);
    }

    // World position after centering; Update lerps the parent back to it whenever recenterCamera
    // is false.
    CameraParentOriginalPosition = camTransform.parent.position;
    recenterCamera = false;
  }

  public LevelParser.GridTypes[] getGridTypeMask() {
    return gridTypeMask;
  }

  /// <summary>
  /// Sets one zoom flag and clears the other, as zoomCameraIn does in reverse, so at most one zoom
  /// mode is active.
  /// </summary>
  public void zoomCamera(bool doZoomOut) {
    zoomIn = false;
    zoomOut = doZoomOut;
  }

  public void zoomCameraIn(bool doZoomIn) {
    zoomOut = false;
    zoomIn = doZoomIn;
  }

  public void focusOn(Transform target) {
    focusTransform = target;
  }

  void Update() {
    Vector3 camMove = Vector3.zero;
    // While the left point is within 0.075 of the left edge or the right point within 0.075 of the
    // right, moves along local up at 10000 × (0.075 − left x); left x 0.05 gives 250. Only the
    // left point sets the speed.
    if ( zoomOut ) {
      float margin = 0.075f;
      float speed = 10000f;
      if ( cam.WorldToViewportPoint(worldFarLeft).x < margin || cam.WorldToViewportPoint(worldFarRight).x > 1f - margin ) {
        speed *= margin - cam.WorldToViewportPoint(worldFarLeft).x;
        camMove = Vector3.up * speed * Time.deltaTime;
      }
    } else if ( zoomIn ) {
      // Same formula with margin 0.09, so speed turns negative once left x passes the margin: left
      // x 0.12 gives −300, moving along local down.
      float margin = 0.09f;
      float speed = 10000f;
      if ( cam.WorldToViewportPoint(worldFarLeft).x > margin || cam.WorldToViewportPoint(worldFarRight).x < 1f - margin ) {
        speed *= margin - cam.WorldToViewportPoint(worldFarLeft).x;
        camMove = Vector3.up * speed * Time.deltaTime;
      }
    } else if ( focusTransform != null ) {
      // Pans by 7.5 times the focus point's viewport offset from (0.5, 0.333) and pulls height
      // toward 20 below the optimal y with gain 2.
      Vector2 focusViewport = cam.WorldToViewportPoint(focusTransform.position);
      Vector2 offset = (focusViewport - new Vector2(0.5f, 0.333f)) * 7.5f;
      float heightDiff = optimalCamPosition.y - 20f - camTransform.localPosition.y;
      camMove = new Vector3(offset.x, heightDiff * 2f, offset.y);
    } else {
      camMove = optimalCamPosition - camTransform.localPosition;
    }

    // Moves only when the squared step exceeds 0.1, leaving gaps under about 0.32 units. The step
    // is camMove × 2 × deltaTime, and in the zoom branches camMove already holds one deltaTime.
    if ( camMove.sqrMagnitude > MOVE_THRESHOLD ) {
      camTransform.localPosition += camMove * ZOOM_STRENGTH * Time.deltaTime;
    }

    // Nudges the parent by twice the combined off-center distance per frame, toward (0.5 plus the
    // recipe bias, 0.42).
    if ( recenterCamera ) {
      float centerX = recenterCENTER_X;
      float centerY = recenterCENTER_Y;
      centerX += levelTypeCenterOffsetX;
      Vector3 midHorizontal = (cam.WorldToViewportPoint(worldFarLeft) + cam.WorldToViewportPoint(worldFarRight)) / 2f;
      Vector3 midVertical = (cam.WorldToViewportPoint(worldFarUp) + cam.WorldToViewportPoint(worldFarDown)) / 2f;
      float offCenter = Mathf.Abs(midHorizontal.x - centerX) + Mathf.Abs(midVertical.y - centerY);
      float step = offCenter * 2f;
      if ( offCenter > 0.005f ) {
        Vector3 move = Vector3.zero;
        if ( midHorizontal.x < centerX ) {
          move.x -= step;
        } else if ( midHorizontal.x > centerX ) {
          move.x += step;
        }
        if ( midVertical.y < centerY ) {
          move.z -= step;
        } else if ( midVertical.y > centerY ) {
          move.z += step;
        }
        camTransform.parent.localPosition += move;
      }
    } else {
      // MOVE_THRESHOLD is the lerp factor here, so the parent closes 10% of the remaining gap each
      // frame, not scaled by deltaTime.
      camTransform.parent.position = Vector3.Lerp(camTransform.parent.position, CameraParentOriginalPosition, MOVE_THRESHOLD);
    }

    if ( avoidUI && avoidUI.enabled ) {
      avoidUI.updateCamera();
    }
  }
}
