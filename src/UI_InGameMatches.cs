/*
 * Shows a remaining-match count on a coloured tile with two bells and a hammer. When the count
 * drops, a copy of the tile showing the old number is thrown off under gravity and faded out along
 * a curve. SetMatchNumber sets the text, the tile colour, the ring flag and the copy tile's
 * launch, and Update then plays these out each frame. Update also swings the tile panel with
 * damped motion while a sandwich is active, and stops the bells when their timer runs out. Init
 * must run before SetMatchNumber, because Init creates the copy tile. A drop of several matches at
 * once is queued and played back one tile at a time from Update.
 */
using UnityEngine;
using System.Collections.Generic;
using Fabric;

public class UI_InGameMatches : UIElementBase {
	/// <summary>
	/// While doRing is set, Update rings again once ringingT has fallen from 1.0 to 0.925 or less,
	/// so the bell repeats about every 0.075 s.
	/// </summary>
	const float CONSTANT_RINGING_DURATION = 0.075f;
	const float RINGING_DURATION = 1.0f;

	const float TILE_DURATION = 0.65f;
	const float TILE_OVERSTACK_DURATION = 0.325f;
	const float QUEUE_DURATION = 0.5f;
	
	public bool PlaySounds = true;

	public UILabel matchNumberUI;
	
	public UISprite numberTile;
	
	public Animation leftBell;
	public Animation rightBell;
	public Transform hammer;
	
	public Transform resultsAnimationHandle;
	
	Vector3 originalPanelRotation = Vector3.zero;
	public UIPanel tilePanel;
	public Transform tileTransform;
	Transform copyTransform;
	UILabel copyLabel;
	UISprite copySprite;
	
	/// <summary>
	/// Stays -1 until setMaxMatchNumber is called; getTileColor's interpolation path divides by it.
	/// </summary>
	int maxMatches = -1;
	
	public Color[] matchSpectrum;
	
	public bool useMatchThresholds;
	public int[] matchColorThresholds;
	
	bool leftSide;
	bool doRing;
	int ringCount;
	
	float ringingT;
	
	/// <summary>
	/// A value of -1 means no copy tile is in flight; otherwise it holds the seconds elapsed since
	/// launch.
	/// </summary>
	float tileT = -1.0f;
	float tileDuration = -1.0f;
	Vector3 tileVelocity = Vector3.one;
	/// <summary>
	/// Added to tileVelocity every frame, in local units per second squared.
	/// </summary>
	Vector3 TILE_GRAVITY = new Vector3(0, -981.0f, 0);
	
	Color fromTileColor = Color.white;
	Color toTileColor = Color.white;
	
	public AnimationCurve fadeCurve;
	
	/// <summary>
	/// queuedMatchStart is the lowest count of a multi-match drop, and queuedAmount is how many
	/// tiles are still to be thrown.
	/// </summary>
	int queuedMatchStart;
	int queuedAmount;
	
	// simple harmonic motion
	public float ANGULAR_FREQUENCY = 1f;
	public float DAMPING_RATIO = 0.25f;
	
	bool sandwiching = false;
	float lastAngle;
	float rotateVelocity;
	
	
	public override void Init(Dictionary<string, string> propertyList) {
		base.Init(propertyList);
		doRing = false;
		sandwiching = false;
		
		// The copy is made only once, so calling Init again reuses it.
		if (copyTransform == null) {
			GameObject orig = (GameObject)Instantiate(tileTransform.gameObject);
			copyTransform = orig.transform;
			copyTransform.parent = tileTransform.parent;
			copyTransform.localScale = tileTransform.localScale;
			copyTransform.localPosition = tileTransform.localPosition;
			// Reparenting keeps the copy's world pose but puts it under the panel, so the sandwich
			// rotation carries it along.
			copyTransform.parent = tilePanel.transform;
			// Captured once here and restored whenever a sandwich ends.
			originalPanelRotation = tilePanel.transform.localEulerAngles;
			
			copyLabel = copyTransform.GetComponentInChildren<UILabel>();
			copySprite = copyTransform.GetComponentInChildren<UISprite>();
			
			NGUITools.SetActive(copyTransform.gameObject, false);
		}
		
	}

	void Update() {
		// animate copy tile
		if (tileT >= 0) {
			tileT += Time.deltaTime;
			tileVelocity += TILE_GRAVITY * Time.deltaTime;
			// fadeScale 1 gives the tile's full old colour and 0 gives fully transparent, because
			// toTileColor is the same colour with alpha 0.
			float t = tileT/tileDuration;
			float fadeScale = fadeCurve.Evaluate(t);
			
			// just fade the tiles, maybe we want to 'pop' them out?
			copySprite.color = Color.Lerp(toTileColor, fromTileColor, fadeScale);
			copyLabel.color = Color.Lerp(new Color(0,0,0,0), Color.white, fadeScale);
			
			copyTransform.localPosition += tileVelocity*Time.deltaTime;
			copyTransform.RotateAroundLocal(Vector3.forward, 2 * Time.deltaTime);
			
			if (tileT >= tileDuration) {
				tileT = -1;
				
				NGUITools.SetActive(copyTransform.gameObject, false);
				
				// Playback for a drop from 5 to 2. SetMatchNumber(2,-3) first shows 4. Then
				// queuedAmount goes to 2 and SetMatchNumber(3,-1) shows 3. Then it goes to 1 and
				// SetMatchNumber(2,-1) shows 2. At 0 the playback stops.
				if (queuedAmount > 0) {
					queuedAmount--;
					if (queuedAmount > 0) {
						SetMatchNumber(queuedMatchStart + queuedAmount - 1, -1, false);
					}
				}
			}
		}
		
		if (sandwiching) {
			// Eases lastAngle toward 180 degrees; lastAngle and rotateVelocity carry between
			// frames.
			WelleniaMath.calcDampedSimpleHarmonicMotion(ref lastAngle, ref rotateVelocity, 180.0f, Time.deltaTime, ANGULAR_FREQUENCY, DAMPING_RATIO);
			Vector3 newEulers = tilePanel.transform.localEulerAngles;
			newEulers.z = lastAngle;
			tilePanel.transform.localEulerAngles = newEulers;
		}
		
		if (ringingT >= 0) {
			ringingT -= Time.deltaTime;
			if (ringingT <= 0) {
				leftBell.Stop();
				rightBell.Stop();
				
				leftBell.animation.enabled = false;
				rightBell.animation.enabled = false;
			}
		}
		
		
		// At a count of zero the bell keeps ringing, but the ding sound only plays for the first
		// nine rings after each SetMatchNumber call.
		if (doRing) {
			if (ringingT <= RINGING_DURATION - CONSTANT_RINGING_DURATION) {
				ringBell();
				ringCount++;
				if (ringCount < 10 && PlaySounds) { // caps # of consecutive rings
					EventManager manager = EventManager.Instance;
        			if(manager) {
       			        manager.PostEvent("UI/MatchClockDing");
					}
    			}
			}
		}
	}
	
	public void setMaxMatchNumber(int matches) {
		maxMatches = matches;
	}
	
	public void SetMatchNumber(int matches, int difference, bool isSandwich) {
		// While the object is inactive, calls are dropped entirely, including queued playback.
		if (!gameObject.activeSelf) {
			return;
		}
		
		// handle 'queueing'
		if (difference < -1) {
			queuedMatchStart = matches;
			queuedAmount = Mathf.Abs(difference);
			matches += queuedAmount - 1;
			difference = -1;
		}
		
		tileDuration = TILE_DURATION;
		// Each tile flies for the shorter time while more tiles remain; the last one gets the full
		// 0.65 s.
		if (queuedAmount > 1) {
			tileDuration = TILE_OVERSTACK_DURATION;
		}
		int actualMatches = Mathf.Max(0, matches);
		matchNumberUI.text = actualMatches + "";
		
		// The number tile is hidden while the bell is ringing at zero; during a sandwich its
		// colour and visibility stay unchanged.
		doRing = actualMatches <= 0;
		ringCount = 0;
		
		if (!sandwiching) {
			fromTileColor = numberTile.color;
			toTileColor = fromTileColor;
			toTileColor.a = 0.0f;
			
			numberTile.color = getTileColor(actualMatches);
			NGUITools.SetActive(numberTile.gameObject, !doRing);
		}
		
		int useDifference = difference;
		if (actualMatches != matches) {
			// With matches -1 and difference -1, (−1 − −1)·−1 is 0, so no copy tile is thrown once
			// the count is already below zero.
			useDifference = Mathf.Clamp((matches - difference) * -1, difference, 0);
		}
		
		if (useDifference < 0 || sandwiching) {
			ringBell();
		
			if (!sandwiching) {
				NGUITools.SetActive(copyTransform.gameObject, true);
				
				copyTransform.position = tileTransform.position;
				copyTransform.rotation = tileTransform.rotation;
				// Zeroing z keeps the copy on the panel's plane after it is matched to the tile's
				// world pose.
				Vector3 pos = copyTransform.localPosition;
				pos.z = 0;
				copyTransform.localPosition = pos;
				
				// The copy shows the count from before the drop.
				copyLabel.text = (actualMatches + 1) + "";
			}
			
			
			
			if (!isSandwich) { // won, when 'losing' we finish 
				// The panel is unrotated first, and the copy's world pose is then restored, so its
				// launch starts from where it visibly sits.
				if (sandwiching) {
					Vector3 oldPos = copyTransform.position;
					Vector3 oldRot = copyTransform.eulerAngles;
					// reset, so the positions are local
					tilePanel.transform.localEulerAngles = originalPanelRotation;
					copyTransform.position = oldPos;
					copyTransform.eulerAngles = oldRot;
				}
				
				// x is drawn from −115 to −100 and y from 115 to 130, so the tile flies up and to
				// the left before gravity pulls it down.
				tileVelocity = new Vector3(-1 * UnityEngine.Random.Range(100.0f, 115.0f), 1 * UnityEngine.Random.Range(115.0f, 130.0f), 0);
				tileT = 0;
			} else {
				// In a sandwich the copy stays still at full colour with no flight, and the
				// panel's swing restarts from angle 0.
				tilePanel.transform.localEulerAngles = originalPanelRotation;
				rotateVelocity = 0;
				lastAngle = 0;
				
				tileT = -1;
				
				copySprite.color = fromTileColor;
				copyLabel.color = Color.white;
				
			}

			sandwiching = isSandwich;
		} else {
			sandwiching = false;
		}
	}
	
	/// <summary>
	/// Alternates the left and right bells, tilting the hammer 15 degrees toward the struck side
	/// and restarting that bell's animation.
	/// </summary>
	void ringBell() {
		if (leftSide) {
			hammer.localEulerAngles = Vector3.forward * 15;
			leftBell.animation.enabled = true;
			leftBell.Stop();
			leftBell.Play();
		} else {
			hammer.localEulerAngles = Vector3.back * 15;
			rightBell.animation.enabled = true;
			rightBell.Stop();
			rightBell.Play();
		}
		leftSide = !leftSide;
		ringingT = RINGING_DURATION;
	}
	
	public void setEnabled(bool val) {
		NGUITools.SetActive(gameObject, val);
	}
	
	public Color getTileColor(int matches) {
		
		if (useMatchThresholds) {
			int thresholdIndex = 0;
			// Returns the first colour whose threshold is below matches, or else the last checked
			// index. With thresholds {10,5,0} and three colours, 7 gives colour 1 and 3 gives
			// colour 2.
			for (; thresholdIndex < Mathf.Min(matchSpectrum.Length, matchColorThresholds.Length) - 1; thresholdIndex++) {
				if (matches > matchColorThresholds[thresholdIndex]) {
					break;
				}
			}
			
			return matchSpectrum[thresholdIndex];
		}
		
		// With 3 colours, maxMatches 20 and matches 5, index = 2 − 5/10 = 1.5, which blends
		// colours 1 and 2 halfway. Counts that push the index out of range return white.
		float index = matchSpectrum.Length - 1 - matches / (maxMatches/((float)matchSpectrum.Length-1));
		
		float fraction = index;
		// Reduces the index to its fractional part in (0,1]; a whole index such as 2 gives floor
		// equal to ceil, so the blend does not matter.
		while (fraction > 1) {
			fraction--;
		}
		
		int floor = Mathf.FloorToInt(index);
		int ceil = Mathf.CeilToInt(index);
		
		if (floor >=0 && ceil < matchSpectrum.Length) {
			Color c = Color.Lerp(matchSpectrum[floor], matchSpectrum[ceil], fraction);
			return c;
		}
		
		return Color.white;
	}
	
	public override Dictionary<string, string> WriteAttributesToDictionary() {
		Dictionary<string, string> returnValue = base.WriteAttributesToDictionary();
		
		UIAnchor anchor = transform.GetComponent<UIAnchor>();
		if (anchor != null) {
			// Only written when a UIAnchor is present; it is read back under the same key.
			returnValue.Add("anchorRelativeOffset", StringUtils.formatVector3(anchor.relativeOffset));
		}
		
		return returnValue;
	}
	
	public override void ReadAttributesFromDictionary(Dictionary<string, string> attributes) {
		base.ReadAttributesFromDictionary(attributes);
		if (attributes.ContainsKey("anchorRelativeOffset")) {
			UIAnchor anchor = transform.GetComponent<UIAnchor>();
			if (anchor != null) {
				// The value is stored as a Vector3 string and cast to Vector2, which drops z.
				anchor.relativeOffset = (Vector2)StringUtils.stringToVector3(attributes["anchorRelativeOffset"]);
			}
		}
	}
}
