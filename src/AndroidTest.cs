/*
 * On start, creates the Notify logger once, shared by all instances through a static field, then
 * reads a native cache-directory string from the javabridge library.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class AndroidTest : MonoBehaviour 
{
	[DllImport ("javabridge")]
		public static extern IntPtr getCacheDir();
	
	static Notify notify = null;
		
	void Start()
	{	
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
		//pointer to char*
		IntPtr stringPtr =  getCacheDir();
		
		//char* -> string
		string cacheDir = Marshal.PtrToStringAnsi(stringPtr);
	}

}
