/*
 * Turns one tracked touch into at most one grid move per touch: a ±1 step along world x or z as
 * seen from the camera, or a "hop" when the gesture commits to no direction. The InputManager
 * callbacks claim one finger at a time and keep its screen position. updateControls, polled each
 * frame, compares the distance from the swipe origin with three thresholds and classifies the
 * direction with dead-zone dot products. eventFired then blocks further results until a new
 * finger. onPrefabsLoaded must run before finger callbacks, and setMainCamera before a swipe
 * crosses a threshold.
 */
using UnityEngine;

public class SwipeControls : World3DMember, IInputHandler, IControls {
	
	private static Notify notify = null;

	/// <summary>
	/// -2 means no finger is tracked; acceptFingerDown and acceptFingerEntered claim a finger only
	/// while it is -2, so a single finger drives swipes at a time.
	/// </summary>
	private int fingerID = -2;
	private Vector2 fingerScreenPos = Vector2.zero;
	
	public bool DebugLinesOn;	// use debug lines? (set in inspector)
	private LineDrawer DebugLines;
	
	/// <summary>
	/// Set once a direction, hop or tap has been reported for the current finger, and cleared only
	/// by newFinger.
	/// </summary>
	private bool eventFired;
	
	// swipe settings
	private float[] swipeLengthInches = new float[] {0.075f, 0.2f, 0.5f};
	/// <summary>
	/// Both this and swipeLengthInches are indexed 0 = inner, 1 = main, 2 = outer threshold; the
	/// percent applies to the smaller screen dimension and is used only when Screen.dpi is unknown.
	/// </summary>
	private float[] swipeLengthScreenSpacePercent = new float[] { 0.015f, 0.04f, 0.1f }; // min screen dimension percent

	/// <summary>
	/// Indexed by frameUsed: the minimum |cosine| between the swipe direction and an axis for it to
	/// count on that axis, e.g. 0.95 allows about 18 degrees and 0.85 about 32 degrees.
	/// </summary>
	public float[] swipeDeadZone = new float[]{ 0.95f, 0.95f, 0.85f };
	/// <summary>
	/// Looser bound, applied only when the direction also lies close to the diagonal minimizeDir.
	/// </summary>
	private float[] swipeDeadZoneExtra = new float[] { 0.875f, 0.875f, 0.75f };
	/// <summary>
	/// Seconds a swipe may run without an event before its origin moves to the current finger
	/// position.
	/// </summary>
	public float swipeTimeout = 0.1f;

	private Vector2 swipeStartScreenSpace = Vector2.zero;
	private Vector2 swipePosLastFrame = Vector2.zero;
	
	/// <summary>
	/// Set by releaseFinger so the next updateControls poll can still resolve the swipe or report a
	/// hop.
	/// </summary>
	private bool fingerLifted;

	private float swipeTimer;

	private Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

	/// <summary>
	/// Polls since the current origin; reset on timeout, while framesTotal is reset only by
	/// newFinger.
	/// </summary>
	private int framesInSwipe;
	private int framesTotal;
	/// <summary>
	/// Polls spent past the main threshold but inside the dead zone; once non-zero, the widest
	/// dead-zone index is used.
	/// </summary>
	private int framesPastThreshold;
	private int totalSwipes;
	private int totalMisswipes;
	private int totalHops;

	private InputManager inputManager;
	
	private Camera mainCamera;

	private UIElementBase debugUI;
	private UISysFontLabel debugLabel;

	private Transform dotTrans;
	private Transform rotatedDotTrans;

	#region IInputHandler implementation

	/// <summary>
	/// The stored position comes from InputManager via toScreenSpace; returning true tells
	/// InputManager this handler took the finger.
	/// </summary>
	bool IInputHandler.acceptFingerDown(int id, /* world */ Vector3 localPos) {
		if (fingerID == -2) {
			newFinger(id, toScreenSpace(id, (Vector2)localPos));
			return true;
		}
		return false;
	}
	
	bool IInputHandler.acceptFingerEntered(int id, /* world */ Vector3 localPos) {
		if (fingerID == -2) {
			newFinger(id, toScreenSpace(id, (Vector2)localPos));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Only the position moves here; the swipe origin stays where the finger started.
	/// </summary>
	void IInputHandler.fingerStayed(int id, /* world */ Vector3 localPos) {
		if (fingerID == id) {
			fingerScreenPos = toScreenSpace(id, (Vector2)localPos);
		}
	}
	
	/// <summary>
	/// Every release path leaves eventFired and the positions as they were, so the next poll can
	/// finish the swipe.
	/// </summary>
	bool IInputHandler.releaseFingerLeft(int id) {
		if (fingerID == id) {
			releaseFinger();
			return true;
		}
		return false;
	}
	
	void IInputHandler.fingerUp(int id, bool wasCancel) {
		if (fingerID == id) {
			releaseFinger();
		}
	}
	
	void IInputHandler.fingerStolen(int id) {
		if (fingerID == id) {
			releaseFinger();
		}
	}
	
	GameObject IInputHandler.getGameObject() {
		return gameObject;
	}
	
	int IInputHandler.getPriority() {
		return 10;
	}
	
	bool IInputHandler.getEnabled() {
		try {	// not sure why we get missing reference exceptions when we switch levels, but that's what we get. so trapping it here
			return this.enabled;
		} catch (MissingReferenceException) {
			// ignore MissingReferenceException
		}
		return false;
	}
	
	#endregion

	/// <summary>
	/// notify is static, so it is created once and shared by every instance.
	/// </summary>
	private void Awake() {
		if (notify == null) {
			notify = new Notify (this.GetType().Name);
		}
	}

	/// <summary>
	/// Overrides tuning from the global table. For example "0.1,0.25" under SWIPE_LENGTH_INCHES
	/// replaces the first two entries and keeps the third.
	/// </summary>
	private void Start () {
		if (getGCSValues("SWIPE_LENGTH_INCHES", ref swipeLengthInches)) {
		}

		if (getGCSValues("SWIPE_LENGTH_SCREEN_SPACE_PERCENT", ref swipeLengthScreenSpacePercent)) {
		}

		if (getGCSValues("SWIPE_DEAD_ZONE", ref swipeDeadZone)) {
		}
		
		if (getGCSValues("SWIPE_DEAD_ZONE_EXTRA", ref swipeDeadZoneExtra)) {
		}

		string gcsResponse = GCSDataHelper.getGlobalTableValue("SWIPE_TIMEOUT");
		if (null != gcsResponse && gcsResponse != string.Empty) {
			float val = -1;
			if (float.TryParse(gcsResponse, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) {
				swipeTimeout = val;
			}
		}
	}

	/// <summary>
	/// Parses up to min(parts, array length) comma-separated entries with the invariant culture and
	/// writes them into the array in place. Unparsable entries keep their default. Returns true if
	/// at least one entry was replaced; a null or empty response returns false.
	/// </summary>
	private bool getGCSValues(string gcsKey, ref float[] arrayToAdjust) {
		string gcsResponse = GCSDataHelper.getGlobalTableValue(gcsKey);
		if (null != gcsResponse && gcsResponse != string.Empty) {
			bool returnVal = false;
			string[] ary = gcsResponse.Split(',');
			for (int i = 0; i < Mathf.Min(ary.Length, arrayToAdjust.Length); i++) {
				float val = -1;
				if (float.TryParse(ary[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) {
					arrayToAdjust[i] = val;
					returnVal = true;
				}
			}
			return returnVal;
		}
		return false;
	}

	/// <summary>
	/// Unregisters every handler before registering this one, so it becomes the only InputManager
	/// handler. Without a LineDrawer, debug lines are switched off, which also stops debugOutput
	/// and the label lookup in setMainCamera.
	/// </summary>
	public override void onPrefabsLoaded() {
		inputManager = FindObjectOfType(typeof(InputManager)) as InputManager;
		if (inputManager != null) {
			inputManager.unregisterAllHandlers();
			inputManager.registerHandler(this);
		}

		if (DebugLinesOn) {
			DebugLines = FindObjectOfType(typeof(LineDrawer)) as LineDrawer;
			if (null == DebugLines) {
				DebugLinesOn = false;	// no line drawer found in the scene, so disable debug lines and (below) debug gui
			}
		}
	}

	/// <summary>
	/// mainCamera is needed for ScreenPointToRay once a swipe passes a threshold, so this must be
	/// called before that.
	/// </summary>
	public void setMainCamera(Camera newCamera) {
		mainCamera = newCamera;
		if (DebugLinesOn && null != DebugLines) {
			DebugLines = FindObjectOfType(typeof(LineDrawer)) as LineDrawer;
			DebugLines.TargetCamera = mainCamera;
		}

		if (DebugLinesOn) {	// find the debug string output label
			UIControlInGame uiControls = FindObjectOfType(typeof(UIControlInGame)) as UIControlInGame;
			if (uiControls) {
				debugUI = uiControls.debugOutputUI;
				if (debugUI) {
					NGUITools.SetActive(debugUI.gameObject, true);
					debugLabel = debugUI.GetComponentInChildren<UISysFontLabel>();
				}
			}
		}
	}

	/// <summary>
	/// xMove and zMove are each -1, 0 or 1, with at most one non-zero; pending is true while a
	/// touch is active or just lifted and no event has fired yet.
	/// </summary>
	public void updateControls (out int xMove, out int zMove, out bool hop, out bool pending) {
		xMove = 0;
		zMove = 0;
		hop = false;
		pending = false;
		
		// Runs while a finger is tracked, and on the one poll right after its release.
		if (fingerID != -2 || fingerLifted) {
			if (!eventFired) {
				pending = true;

				swipeTimer += Time.deltaTime;

				Vector2 newPos = fingerScreenPos;
				Vector2 V = newPos - swipeStartScreenSpace;

				// set up variables
				float threshold = _calculateSwipeThreshold(1);
				float outerThreshold = _calculateSwipeThreshold(2);
				
				float innerThreshold = _calculateSwipeThreshold(0);

				// test for a timeout
				if (swipeTimer > swipeTimeout) {
					// minFPS holds a frame time (1/30 s) and currFPS the average seconds per poll.
					// For example, 0.12 s over 2 polls gives 0.06 > 0.033, so the timer resets
					// without moving the origin. With framesInSwipe still 0, the float division
					// gives infinity and the timer resets too.
					float minFPS = 1 / 30f;
					float currFPS = swipeTimer / (float)framesInSwipe;
					if (minFPS < currFPS) {
						// we're below acceptable framerate: reset timer (but not touch) and don't count the timeout
						swipeTimer = 0f;

						debugOutput("Low FPS: resetting timer (but not touch)", true);
					} else {
						// swipe too slow - consider this finger to have started a new swipe from this position
						swipeStartScreenSpace = fingerScreenPos;
						swipePosLastFrame = swipeStartScreenSpace;
									
						swipeTimer = 0f;

						// debug lines
						if (DebugLinesOn) {
							DebugLines.clear();
							_drawFingerCircle();
						}

						debugOutput("Resetting origin: too slow", true);
						framesInSwipe = framesPastThreshold = 0;
						if (fingerLifted) {
							hop = true;
							fingerLifted = false;
							debugOutput("No event: didn't pass threshold", true);
						}

						return;
					}
				}
				framesInSwipe++;
				framesTotal++;

				// then compare distance when in swipe
				float swipeLength = V.magnitude;
				// After release, moving past the inner threshold is enough; while held, the main
				// threshold is required. Past the outer threshold, the widest dead zone applies.
				bool liftedInExtraThreshold = fingerLifted && swipeLength > innerThreshold;
				bool swipeLengthPast = swipeLength >= threshold;
				bool swipeLengthOutside = swipeLength > outerThreshold;
				if (swipeLengthPast || liftedInExtraThreshold) {
					// start in middle of main camera
					Vector3 mainCameraWorldPosition = Vector3.zero;
					// find map coordinate of finger press
					Ray mainCameraScreenRay = mainCamera.ScreenPointToRay(swipeStartScreenSpace);
					float mainCameraScreenRaySphereIntersection = 0;
					if (groundPlane.Raycast(mainCameraScreenRay, out mainCameraScreenRaySphereIntersection)) {
						mainCameraWorldPosition = mainCameraScreenRay.GetPoint(mainCameraScreenRaySphereIntersection);
					}

					/* If the camera is shifted, we need to base our input off where that camera is so that the 
					 * 'input directions' remain consistent with respect to the camera */

					// z-axis screen coordinate (z positive in world after projection, up-screen from camera)
					Vector3 mainCameraWorldPositionFlatPlusZ = mainCamera.WorldToScreenPoint(mainCameraWorldPosition + new Vector3(0, 0, 5));
					// x-axis screen coordinate (x negative in world after projection, right-screen from camera)
					Vector3 mainCameraWorldPositionFlatMinusX = mainCamera.WorldToScreenPoint(mainCameraWorldPosition + new Vector3(5, 0, 0));

					// then, compute our own internal coordinate system based on where the camera is
					Vector2 screenZ = (new Vector2(mainCameraWorldPositionFlatPlusZ.x, mainCameraWorldPositionFlatPlusZ.y) - swipeStartScreenSpace).normalized;
					Vector2 screenX = (new Vector2(mainCameraWorldPositionFlatMinusX.x, mainCameraWorldPositionFlatMinusX.y) - swipeStartScreenSpace).normalized;
					Vector2 preRounded = Vector2.up;
					Vector2 preRoundX = Vector2.right;
					// Lerping halfway between two unit vectors and normalizing gives their
					// bisector. A projected z axis 30 degrees off screen-up yields an axis 15
					// degrees off.
					preRounded = Vector2.Lerp(preRounded, screenZ, 0.5f).normalized;
					preRoundX = Vector2.Lerp(preRoundX, screenX, 0.5f).normalized;
						
					int[] xDir = new int[2] { 0, 0 }, zDir = new int[2] { 0, 0};
					float[] rDir = new float[2] { 0, 0 };
					// Dead-zone index: 0 after release, 1 while held, 2 once a delay has begun
					// past the main threshold or the outer threshold is crossed.
					int frameUsed = fingerLifted ? 0 : 1;
						if ((swipeLengthPast && framesPastThreshold > 0) || swipeLengthOutside) {
							frameUsed = 2;
						}

					Vector3 screenDistance = Vector3.zero;
					bool firedInnerZone = false;
					bool firedOuterZone = false;
					bool passedSometimes = true;

					// Course correction needs more than two polls and no dead-zone delay yet; only
					// then does a second pass test the last-frame delta.
					if (framesInSwipe <= 2) {
						passedSometimes = false;
					} else if (framesPastThreshold > 0) {
						passedSometimes = false;
					}

					int frameCheck = passedSometimes ? 2 : 1;
					// Pass 0 tests the direction from the origin, pass 1 the delta since the
					// previous poll; the loop stops at the first pass that fires.
					for (int frame = 0; frame < frameCheck; frame++) {
						// Helper transforms are created once, parented to this object, and reused
						// on later polls.
						if (null == dotTrans) {
							GameObject gocheck = new GameObject();
							dotTrans = gocheck.transform;
							dotTrans.name = "_autoDotTrans";
							dotTrans.parent = transform;
						}
						if (null == rotatedDotTrans) {
							GameObject gocheck = new GameObject();
							rotatedDotTrans = gocheck.transform;
							rotatedDotTrans.name = "_autoRotatedDotTrans";
							rotatedDotTrans.parent = transform;
						}
						dotTrans.transform.position = mainCameraWorldPosition;
						rotatedDotTrans.transform.position = mainCameraWorldPosition;

						rotatedDotTrans.transform.LookAt(mainCamera.transform.position);
						
						screenDistance = (fingerScreenPos - (frame == 0 ? swipeStartScreenSpace : swipePosLastFrame));
						// Normalized so the dot products below are cosines against the axes.
						screenDistance.Normalize();
						
						float xCheck = Vector3.Dot(screenDistance, preRoundX);
						float zCheck = Vector3.Dot(screenDistance, preRounded);

						// Crossing with forward turns the axis bisector 90 degrees clockwise. With
						// axes right and up, the bisector (0.71, 0.71) gives minimizeDir (0.71,
						// -0.71).
						Vector2 minimizeVariance = ((preRoundX + preRounded) / 2.0f).normalized;
						Vector3 minimizeDir = Vector3.Cross(minimizeVariance, Vector3.forward).normalized;	// (North+East)/2 or (South+West)/2 etc. -- direction that actually can cause issues

						// Worked case with axes right and up: a swipe 15 degrees above right has
						// xCheck 0.966 > 0.95 and fires +x. At 25 degrees below right, xCheck
						// 0.906 fails 0.95, but its dot with minimizeDir is 0.94 > 0.75 and 0.906
						// > 0.875, so the extra range fires. At 25 degrees above right, that dot
						// is only 0.34, so nothing fires.
						if (Mathf.Abs(xCheck) > Mathf.Abs(zCheck)) {	// x-axis dominant
							if (Mathf.Abs(xCheck) > swipeDeadZone[frameUsed]) {	// within nominal x-axis range
								xDir[frame] = (int)Mathf.Sign(xCheck);
								rDir[frame] = Mathf.Abs(xCheck);
								firedInnerZone = true;
							} else if (Mathf.Abs(Vector3.Dot(screenDistance, minimizeDir)) > 0.75f && Mathf.Abs(xCheck) > swipeDeadZoneExtra[frameUsed]) {	// within the "extra" x-axis range - from the diagonal between N/E and S/W (sneak)
								xDir[frame] = (int)Mathf.Sign(xCheck);
								rDir[frame] = Mathf.Abs(xCheck);
								firedInnerZone = true;
								firedOuterZone = true;
							}
						} else {	// z-axis dominant
							if (Mathf.Abs(zCheck) > swipeDeadZone[frameUsed]) {	// within nominal z-axis range
								zDir[frame] = (int)Mathf.Sign(zCheck);
								rDir[frame] = Mathf.Abs(zCheck);
								firedInnerZone = true;
							} else if (Mathf.Abs(Vector3.Dot(screenDistance, minimizeDir)) > 0.75f && Mathf.Abs(zCheck) > swipeDeadZoneExtra[frameUsed]) {	// within the "extra" z-axis range - from the diagonal between N/E and S/W (sneak)
								zDir[frame] = (int)Mathf.Sign(zCheck);
								rDir[frame] = Mathf.Abs(zCheck);
								firedInnerZone = true;
								firedOuterZone = true;
							}
						}



						if (DebugLinesOn && 0 == frame) {	// the primary axis directions currently interpolated at 45 degrees from screen space (allow the user to extend to this angle to include the axis with longer swipes)
							Debug.DrawRay(mainCameraWorldPosition, preRoundX, Color.red, 5);
							Debug.DrawRay(mainCameraWorldPosition, preRounded, Color.red, 5);
							Debug.DrawRay(mainCameraWorldPosition, minimizeVariance * 5, Color.white, 5);
							Debug.DrawRay(mainCameraWorldPosition, minimizeDir, Color.blue, 5);

							// Sweeps 130 directions around the circle, drawing each that would
							// register, coloured by which zone accepts it.
							float rotatedAmt = 360.0f / 130.0f;
							for (float degree = 0; degree < 360; degree += rotatedAmt) {
								Vector3 xComp = dotTrans.TransformDirection(Vector3.right).normalized;
								Vector3 drawAmt = dotTrans.TransformDirection(Vector3.right);
								// test x-axis dominant
								float anglediff = Vector3.Dot(xComp, preRoundX);
								bool param1x = Mathf.Abs(anglediff) > swipeDeadZone[frameUsed];
								bool param2x = false;
								if (param1x == false && Mathf.Abs(Vector3.Dot(xComp, minimizeDir)) > 0.75f) {
									param2x = Mathf.Abs(anglediff) > swipeDeadZoneExtra[frameUsed];
								}
								
								// test z-axis dominant
								anglediff = Vector3.Dot(xComp, preRounded);
								bool param1z = Mathf.Abs(anglediff) > swipeDeadZone[frameUsed];
								bool param2z = false;
								if (param1z == false && Mathf.Abs(Vector3.Dot(xComp, minimizeDir)) > 0.75f) {
									param2z = Mathf.Abs(anglediff) > swipeDeadZoneExtra[frameUsed];
								}
								
								Color lineColor = Color.Lerp(Color.white, Color.red, 0.5f);
								if (param1x) {
									lineColor = Color.white;
								} else if (param1z) {
									lineColor = Color.Lerp(Color.white, Color.grey, 0.5f);
								} else if (param2x) {
									lineColor = Color.Lerp(Color.white, Color.red, 0.25f);
								}

								// draw the visualization of the actual delta between where we are and where we went
								if (param1x || param1z || param2x || param2z) {	// the darkest lines that will register wins
									DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 10), new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 10) + new Vector3(drawAmt.x, drawAmt.y, 0) * threshold * 3, lineColor, 1);
								}
								
								// dotTrans keeps this rotation between polls, so the fan's
								// starting angle carries over.
								dotTrans.Rotate(Vector3.forward * rotatedAmt);
							}
						}
						
						if (DebugLinesOn) {	// the interpolated axis on the screen (use this to see if the input is registering on the correct axis)
							Color interpAxis = Color.green;
							if (firedOuterZone) {
								interpAxis = Color.cyan;
							} else if (!firedInnerZone) {
								interpAxis = Color.magenta;
							}
							DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 9), new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 9) + new Vector3(screenDistance.x, screenDistance.y, 0) * threshold * 4, interpAxis, 1.5f);
						}
						
						// rDir records how well the accepted pass lined up with its axis, for the
						// comparison below.
						if (firedInnerZone) {
							if (frame == 1) {
								debugOutput("* Using previous frame", true);
							}
							if (firedOuterZone) {
								debugOutput("* Using \"extra\" slop", true);
							}
							break;
						}
					}

					
					int frameToUse;
					frameToUse = 0;
					// Pass 1 only runs after pass 0 failed, which leaves rDir[0] at 0; so the
					// previous-frame result wins whenever it fired and correction is allowed.
					if ((xDir[0] != xDir[1]) || (zDir[0] != zDir[1])) {
						// multiple possible outcomes
						if (rDir[1] > rDir[0]) {
							if (passedSometimes) {
								frameToUse = 1;
								debugOutput("* Course correct: wanted (" + xDir[0] + ", " + zDir[0] + "), used (" + xDir[1] + ", " + zDir[1] + ")", true);
								
							} else {
								debugOutput("* Only [" + framesInSwipe + "] frames, unable to course correct", true);
							}
						}
					}
					
					xMove = xDir[frameToUse];
					zMove = zDir[frameToUse];

					// No direction: if the swipe is past the main threshold but not the outer one,
					// return and wait; the next poll uses dead-zone index 2. Otherwise the touch
					// ends as a hop, counted as an accidental one.
					if (0 == xMove && 0 == zMove) {
						if (swipeLengthPast) {
							if (!swipeLengthOutside) {
								framesPastThreshold++;
								if (framesPastThreshold == 1) {
									debugOutput("* Dead zone delay: widening zones", true);
								}
								return;
							}
						}
						
						hop = true;
					}

					// From here the touch is spent; later polls report nothing until newFinger.
					eventFired = true;
					if (hop) {
						totalMisswipes++;
					} else {
						totalSwipes++;
					}
					
					if (framesPastThreshold > 0) {
						debugOutput("* Delayed event [" + framesPastThreshold + "] frames", true);
					}

					if (hop) {
						debugOutput("No event! Within dead zone.", true);
					} else if (liftedInExtraThreshold) {
						debugOutput("Event! Lifted within inner threshold.", true);
					} else if (swipeLengthOutside) {
						debugOutput("Auto Event! Past delayed threshold.", true);
					} else {
						debugOutput("Auto Event! Past outer threshold.", true);
					}
					
					debugOutput("Frames Used[" + framesInSwipe + "]/Total[" + framesTotal + "]", true);

					if (DebugLinesOn) {	// actual direction indicators
						DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4), new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4) + new Vector3(preRoundX.x, preRoundX.y, 0) * threshold, xMove == 1 ? Color.black : Color.red, xMove == 1 ? 2 : 1);
						DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4), new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4) + new Vector3(-preRoundX.x, -preRoundX.y, 0) * threshold, xMove == -1 ? Color.black : Color.red, xMove == -1 ? 2 : 1);
						DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4), new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4) + new Vector3(preRounded.x, preRounded.y, 0) * threshold, zMove == 1 ? Color.black : Color.red, zMove == 1 ? 2 : 1);
						DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4), new Vector3(swipeStartScreenSpace.x, swipeStartScreenSpace.y, 4) + new Vector3(-preRounded.x, -preRounded.y, 0) * threshold, zMove == -1 ? Color.black : Color.red, zMove == -1 ? 2 : 1);
					}

					if (fingerLifted) {
						fingerLifted = false;
					}

				} else if (fingerLifted) {
					fingerLifted = false;
					hop = true;
					totalHops++;
					debugOutput("No event: didn't pass threshold", true);
					debugOutput("Frames Used[" + framesInSwipe + "]/Total[" + framesTotal + "]", true);
				}

				if (DebugLinesOn) {
					// then, draw the delta
					DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(swipePosLastFrame.x, swipePosLastFrame.y, 5), new Vector3(fingerScreenPos.x, fingerScreenPos.y, 5), Color.yellow, 3);
				}

				// Kept each poll so pass 1 can compare against the latest movement.
				swipePosLastFrame = newPos;
			}
		} else if (!eventFired && fingerLifted) {	// should catch dead zone values unless they reliably signal a finger start/stop
			hop = true;
			fingerLifted = false;
			debugOutput("No event: lost finger", true);
		}
		
		// Consumes the release flag so it affects only one poll; the early returns above skip
		// this.
		if (fingerLifted) {
			fingerLifted = false;
		}
	}
	
	/// <summary>
	/// Shares eventFired with updateControls, so a touch reported here as a tap yields no swipe
	/// afterwards, and the reverse.
	/// </summary>
	public bool updateTapControls(out Vector2 pos) {	// used for detecting tutorial UI taps
		if (fingerID != -2 && !eventFired) {
			eventFired = true;
			pos = fingerScreenPos;
			return true;
		}
		
		pos = Vector2.zero;
		return false;
	}
	
	/// <summary>
	/// Resets all per-touch state; the swipe origin is the first reported position.
	/// </summary>
	private void newFinger(int id, Vector2 pos) {
		fingerID = id;
		eventFired = false;
		
		fingerScreenPos = pos;
		
		swipeStartScreenSpace = pos;
		swipePosLastFrame = swipeStartScreenSpace;
				
		swipeTimer = 0;
		fingerLifted = false;
		
		if (DebugLinesOn) {
			DebugLines.clear();
			_drawFingerCircle();
		}

		debugOutput("New finger!", false);

		framesInSwipe = framesTotal = framesPastThreshold = 0;
	}
	
	private void releaseFinger() {
		fingerID = -2;
		fingerLifted = true;
	}

	/// <summary>
	/// Sends the three counts, with misswipes reported as accidental hops, then zeroes them so each
	/// report covers only the period since the last one.
	/// </summary>
	public void reportAnalytics() {
		AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "swipes", string.Empty, totalSwipes + (string.Empty), GameData.Instance.getCurrentLevelForAnalytics());
		AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "hops_intentional", string.Empty, totalHops + (string.Empty), GameData.Instance.getCurrentLevelForAnalytics());
		AnalyticsManager.LogGameAction(GameData.Instance.getCurrentMapForAnalytics(), "hops_accidental", string.Empty, totalMisswipes + (string.Empty), GameData.Instance.getCurrentLevelForAnalytics());

		totalSwipes = totalHops = totalMisswipes = 0;
	}

	/// <summary>
	/// The position is looked up in InputManager by finger id.
	/// </summary>
	private Vector2 toScreenSpace(int id, Vector2 rawPos) {
		return inputManager.requestScreenPosition(id);
	}

	/// <summary>
	/// append = false replaces the label text, which newFinger uses to start a fresh log for each
	/// touch.
	/// </summary>
	private void debugOutput(string message, bool append = true) {
		if (!DebugLinesOn || !debugLabel)
			return;
		if (append) {
			debugLabel.Text += "\n" + message;
		} else {
			debugLabel.Text = message;
		}
	}

	/// <summary>
	/// A known dpi overrides the screen-percent value. Without dpi, a 1080x1920 screen gives 16.2,
	/// 43.2 and 108 pixels for indices 0 to 2.
	/// </summary>
	private float _calculateSwipeThreshold(int i) {
		float threshold = Mathf.Min((float)Screen.width * swipeLengthScreenSpacePercent[i], (float)Screen.height * swipeLengthScreenSpacePercent[i]);
		if (Screen.dpi > 0.0f) {
			threshold = Screen.dpi * swipeLengthInches[i];
		}
		return threshold;
	}

	/// <summary>
	/// Draws a 16-segment circle at each of the three thresholds, darker red for larger ones.
	/// </summary>
	private void _drawFingerCircle() {
		for (int threshold = 0; threshold < 3; threshold++) {
			float thresholdF = _calculateSwipeThreshold(threshold);
			Vector2 prev = swipeStartScreenSpace + new Vector2(0, thresholdF);
			Color thresholdColor = new Color(Mathf.Lerp(1.0f, 0.25f, (float)threshold / 3.0f), 0, 0);
			for (int i = 1; i <= 16; i++) {
				float angle = (float)i / 16.0f * Mathf.PI * 2;
				Vector2 curr = swipeStartScreenSpace + new Vector2(Mathf.Sin(angle) * thresholdF, Mathf.Cos(angle) * thresholdF);
				DebugLines.addLine(LineDrawer.LineSpace.Screen, new Vector3(prev.x, prev.y, 7), new Vector3(curr.x, curr.y, 7), thresholdColor, 1);
				prev = curr;
			}
		}
	}
}
