using UnityEngine;

public class BoxHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	/// <summary>
	/// Passes the received code straight to BoxManager.Instance to log in.
	/// </summary>
	public void OnBoxAuthCodeGet(string s) {
		Debug.Log ("got box authorization key...");
		
		BoxManager.Instance.loginWithCode(s);
	}
}
