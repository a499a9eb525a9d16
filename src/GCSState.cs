/*
 * Colors an on-screen sprite by how long ago the GCS cache changed, checking every CheckInterval
 * seconds once GCSManager.IsReady is set. Instance holds the most recently awakened object, and
 * the visibility flag is static and toggled through it.
 */
using UnityEngine;
using com.cytera.mobile.gcs;

public class GCSState : MonoBehaviour {
	public static GCSState Instance = null;
	public UISprite sprite;
	
	public float GreenMinutes = 5f;
	public float YellowMinutes = 60f;
	public float RedMinutes = 20000f;
	public float CheckInterval = 5f;
	
	public enum State
	{
		UNKNOWN = 0,
		RED,
		YELLOW,
		GREEN,
	};
	
	State curState = State.UNKNOWN;
	
	float checkTimer;
		
	static bool isShown;
	
	void Awake() {
		Instance = this;
		
		ShowState(false);
	}
	
	/// <summary>
	/// curState already starts as UNKNOWN, so this call returns early and the sprite keeps its
	/// original color until a later state differs.
	/// </summary>
	void Start() {
		SetState(State.UNKNOWN);
	}
	
	public static void ToggleShow() {
		if (Instance != null) {
			Instance.ShowState (!isShown);
		}	
	}
	
	public void ShowState(bool t) {
		isShown = t;
		// Deactivating the object also stops its Update, so the color is not refreshed while it is
		// hidden.
		NGUITools.SetActive (gameObject, t);
	}
	
	public static bool isShowing() {
		if (Instance != null) {
			return Instance.getIsShowing();	
		}
		
		return false;
	}
	
	public bool getIsShowing() {
		return isShown;
	}
	
	void SetState(State s) {
		if (s == curState) {
			return;
		}
		
		curState = s;
		
		switch(s) {
		case State.UNKNOWN:
			sprite.color = Color.white;
			break;
		case State.YELLOW:
			sprite.color = Color.yellow;
			break;
		case State.GREEN:
			sprite.color = Color.green;
			break;
		case State.RED:
			sprite.color = Color.red;
			break;
			
		}
	}
	
	void Update() {
		if (GCSManager.IsReady) {
			// checkTimer starts at zero, so the first check happens on the first ready frame.
			// Example with the defaults: 30 minutes since the last cache change is at least 5 and
			// under 60, so the sprite turns yellow; 20000 minutes or more shows white.
			checkTimer -= Time.deltaTime;
			if (checkTimer <= 0f) {
				checkTimer = CheckInterval;
				var timediff = System.DateTime.Now - GCS.lastModifiedCache;
				
				float minutes = (float)timediff.TotalMinutes;
				if (minutes < GreenMinutes) {
					SetState(State.GREEN);
				} else if (minutes < YellowMinutes) {
					SetState(State.YELLOW);
				} else if (minutes < RedMinutes) {
					SetState(State.RED);
				} else {
					SetState(State.UNKNOWN);
				}
			}		
		} 
	}
	
	

}
