using System;
using UnityEngine;

// The logger each class creates with its own name; messages below CurLevel are dropped.
public class Notify
{
	// Same order and names (case aside) as DebugUtils.NotifyLevel.
	public enum LEVEL
	{
		TRACE,
		DEBUG,
		INFO,
		WARNING,
		ERROR
	}

	private string name;

	public LEVEL CurLevel { get; set; }

	public Notify(string name)
	{
		this.name = name;
		CurLevel = GetDefaultNotifyLevel();
	}

	// The setting "notify-level" (a level name in any case), INFO when absent or unreadable.
	public static LEVEL GetDefaultNotifyLevel()
	{
		LEVEL level;
		if (Enum.TryParse(Settings.GetString("notify-level", "INFO"), true, out level) && Enum.IsDefined(typeof(LEVEL), level))
		{
			return level;
		}
		return LEVEL.INFO;
	}

	public void Info(string msg)
	{
		if (CurLevel <= LEVEL.INFO)
		{
			Debug.Log(format(msg));
		}
	}

	public void Warning(string msg)
	{
		if (CurLevel <= LEVEL.WARNING)
		{
			Debug.LogWarning(format(msg));
		}
	}

	public void Error(string msg)
	{
		if (CurLevel <= LEVEL.ERROR)
		{
			Debug.LogError(format(msg));
		}
	}

	private string format(string msg)
	{
		return "[" + name + "] " + msg;
	}
}
