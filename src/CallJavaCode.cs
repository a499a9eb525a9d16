/*
 * Shows a button that, when pressed, replaces its own label with the cache directory path fetched
 * from the native javabridge library.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class CallJavaCode : MonoBehaviour
{
	[DllImport("javabridge", EntryPoint = "getCacheDir")]
	private static extern IntPtr getCacheDir();

	private String cacheDir = "Push to get cache dir";

	// Cache the notify calls
	private static Notify notify = null;

	private void Awake() {
		if( notify == null ) {
			// Static, so one Notify is created per type and shared by every instance.
			notify = new Notify(GetType().Name );
		}
	}

	private void OnGUI()
	{	
		if( GUI.Button( new Rect( 15, 125, 450, 100), cacheDir ) )
		{
			IntPtr ptr = getCacheDir();
			String result = Marshal.PtrToStringAnsi( ptr );
			cacheDir = result;
		}
	}
}
