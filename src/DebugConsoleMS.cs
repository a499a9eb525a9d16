using UnityEngine;

// The in-game debug console: a history line goes to the log.
public static class DebugConsoleMS
{
	public static void AddHist(string line)
	{
		Debug.Log("[Console] " + line);
	}
}
