/*
 * Immediate-mode test screen with four buttons. One loads "mainScene" once. One sends an info
 * message through notify. One forces an exception. One starts a coroutine that POSTs a form to a
 * web endpoint and waits for the reply. Awake creates notify before Start uses it, and OnGUI
 * checks the buttons on every GUI event.
 */
using UnityEngine;
using System.Collections;

public class AndroidOpening : MonoBehaviour
{
	protected Notify notify ;

	// Use this for initialization
	void Awake () 
	{
		// Creates notify only while it is still null, so a value already assigned to this
		// protected field is kept.
		if(notify == null)
		{
			notify = new Notify(this.GetType().Name);
		}
	}

	void Start()
	{
		notify.Info("AndroidOpening.Start ******************************************************");
	}

	// Update is called once per frame
	void Update () 
	{	

	}

	void OnGUI()
	{
		if(GUI.Button(new Rect(10, 10, 150, 100), "Start"))
		{
			// startPressed latches after the first press, so clicks during the frames before the
			// scene finishes loading do not call LoadLevel again.
			if(startPressed == false)
			{
				startPressed = true;
				Application.LoadLevel("mainScene");
			}
		}

		if(GUI.Button(new Rect(10, 310, 150, 100), "Pid"))
		{
			notify.Info("AndroidOpening.OnGUI my PID ******************************************************");
		}

		if(GUI.Button(new Rect(300, 310, 150, 100), "Crash"))
		{
			notify.Info("AndroidOpening.OnGUI my Crash ******************************************************");

			// Reading transform through the null reference throws a NullReferenceException as soon
			// as this button is pressed.
			GameObject go = null;
			Transform tf = go.transform;
		}

		if(GUI.Button(new Rect(10, 510, 150, 100), "testMigs"))
		{
			notify.Info("AndroidOpening.OnGUI my test migs");
			StartCoroutine(_testMigs());
		}
	}

	IEnumerator _testMigs()
	{
		yield return null;

		string mUrl = "https://api.example/dev/mobile/migs/v1/user/find-or-create-dmoid";
		string mDataField = "{\"gameId\":\"MS1\",\"deviceId\":\"DEVICE_ID_PLACEHOLDER\"}";
		string mAuthHeader = "FD API_KEY_PLACEHOLDER:API_SECRET_PLACEHOLDER";

		// Construct POST data
		WWWForm postData = new WWWForm();
		postData.AddField("data", mDataField);

		// Construct HTTP headers
		Hashtable headers = new Hashtable();
		headers.Add("Authorization", mAuthHeader);

		// The body holds a single "data" form field containing the JSON string, and the
		// Authorization value travels in the headers table.
		WWW www = new WWW(mUrl, postData.data, headers);

		// Wait for result
		yield return www;

		bool noErrors = (www.isDone && www.error == null && www.text != null);

		if (www.error != null) {
			// Failure
		}

		if (noErrors) {
			try {
				if (www.text != null) {


				}
			} catch (System.Exception e) {
				noErrors = false;
			}
		}

	}


	private bool startPressed = false ;
}
