/*
 * Filters log messages and writes the ones it accepts to the Unity console. A singleton holds a
 * minimum level for each category, read from Settings. Each public static method is marked
 * Conditional on a compile symbol such as SHOW_DEBUG, so its calls, and the evaluation of their
 * arguments, vanish from builds that do not define it. Format overloads run string.Format and call
 * the plain overload, and overloads without a category pass DebugCategory.Default. The plain
 * overload hands off to a private instance method that compares the category's level with the
 * message's level. The level map is built once, on the first access to Instance.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

/// <summary>
/// Debug utils.
/// </summary>
public class DebugUtils
{	
	/// <summary>
	/// Declaration order sets severity, with Trace lowest and Error highest, and every filter below
	/// compares levels by this order.
	/// </summary>
	public enum NotifyLevel
	{
		Trace,
		Debug,
		Info,
		Warning,
		Error
	};
		
	/// <summary>
	/// Filled on first access with an entry for each DebugCategory value, so the lookups in the
	/// *Instance methods find every declared category.
	/// </summary>
	private Dictionary<DebugCategory, NotifyLevel> categoryToLevelMap;
	/// <summary>
	/// Fallback for settings that fail to parse; as a field initializer it is set during
	/// construction, before the map is filled.
	/// </summary>
	private NotifyLevel defaultDebugLevel = NotifyLevel.Info;
    private DebugUtils(){}

	private static DebugUtils instance = null;
    public static DebugUtils Instance
	{
		get{
			// Created only on the first access; later calls return the same object and never
			// reread Settings.
			if (instance == null)
			{
				instance = new DebugUtils();
				instance.categoryToLevelMap = new Dictionary<DebugCategory, NotifyLevel>();
				foreach (DebugCategory category in Enum.GetValues(typeof(DebugCategory))) {
					// The key is "notify-level-" plus the category name, e.g.
					// "notify-level-Default"; a missing setting falls back to the text of Notify's
					// default level, and parseDebugLevel turns either into a NotifyLevel.
					instance.categoryToLevelMap[category] = instance.parseDebugLevel(Settings.GetString("notify-level-" + category.ToString(), Notify.GetDefaultNotifyLevel().ToString()));
				}
			}
			return instance;            
        }
    }
	
	/// <summary>
	/// Parses without regard to case, so "warning" gives Warning; text that Enum.Parse rejects is
	/// logged and yields defaultDebugLevel, which is Info.
	/// </summary>
	private NotifyLevel parseDebugLevel(string level) {
		NotifyLevel parsed = defaultDebugLevel;
		try {
			parsed = (NotifyLevel)Enum.Parse(typeof(NotifyLevel), level, true);
		} catch (Exception e) {
			UnityEngine.Debug.Log("parseNotifyLevel, error parsing " + level + " " + e.Message);
		}
        return parsed;
	}

    /// <summary>
	/// Formats the message.
	/// </summary>
	/// <returns>
	/// The message.
	/// </returns>
	/// <param name='msg'>
	/// Msg.
	/// </param>
	private string formatMsg(string msg)
    {
        return msg;
    }

    private static void consoleLog(string text)
    {
    }

    [Conditional("DEBUG")]
    public static void Assert(bool condition)
    {

    }

    [Conditional("DEBUG")]
    public static void Assert(bool condition, string assertString)
    {
    }
	
	[Conditional("DEBUG")]
	private void AssertInstance(bool condition, string assertString)
	{
		// Does nothing when the condition holds; otherwise it finds the first stack frame outside
		// this class's file and throws an exception carrying that frame's location.
		if (!condition)
        {
			StackTrace trace = new StackTrace(true);
            // Frame 0 is AssertInstance itself, so the search starts at its caller.
            int frameIndex = 1;
            StackFrame frame = trace.GetFrame(frameIndex);
            string lastFileName = frame.GetFileName();
            while (true)
            {
                //Extract just the filename portion of the complete path and file name string.
                lastFileName = lastFileName.Substring(lastFileName.LastIndexOf('/') + 1);
                // Stops at the first frame whose bare file name is not the class name plus ".cs",
                // skipping frames that belong to this class's own wrappers.
                if (!lastFileName.Equals(GetType().Name + ".cs"))
                {
                    break;
                }
                else
                {
                    frameIndex++;
                    frame = trace.GetFrame(frameIndex);
                    lastFileName = frame.GetFileName();
                }
            }
			string print = "Assert: " + assertString +
                "\nFilename: " + frame.GetFileName() +
	            "\nMethod: " + frame.GetMethod() +
				"\nLine: " + frame.GetFileLineNumber() +
                "\nCall Stack:";
			// Throwing instead of logging halts the caller at the failed assertion.
			throw new Exception(print);
        }		
	}

    [Conditional("SHOW_TRACE")]
	public static void Trace (string msg) {
		Trace(msg, DebugCategory.Default);
	}
	
    [Conditional("SHOW_TRACE")]
    public static void Trace(string msg, DebugCategory category)
    {
		Instance.TraceInstance(msg, category);
	}
    
	[Conditional("SHOW_TRACE")]
    private void TraceInstance (string msg, DebugCategory category)
	{
		// Passes only when the category is set to Trace, the lowest level.
		if (categoryToLevelMap[category] <= NotifyLevel.Trace)
        {
            UnityEngine.Debug.Log( formatMsg(msg) );
            consoleLog(formatMsg(msg));
        }
    }
	
	[Conditional("SHOW_DEBUG")]
	public static void Debug(object obj, DebugCategory category) {
		Instance.DebugInstance(obj, category);
	}
	
	[Conditional("SHOW_DEBUG")]
	private void DebugInstance(object obj, DebugCategory category)
	{
		// Passes when the category is set to Trace or Debug; a category at Info or above
		// suppresses the message.
		if (categoryToLevelMap[category] <= NotifyLevel.Debug)
        {
            UnityEngine.Debug.Log( formatMsg(obj.ToString()) );
            consoleLog(formatMsg(obj.ToString()));
        }
    }
	
    [Conditional("SHOW_DEBUG")]
	public static void Debug(object obj) {
		Debug(obj, DebugCategory.Default);
	}
	
    [Conditional("SHOW_DEBUG")]
    public static void Debug(string msg, DebugCategory category)
    {
		Instance.DebugInstance(msg, category);
	}
    
	[Conditional("SHOW_DEBUG")]
    private void DebugInstance (string msg, DebugCategory category)
	{
		if (categoryToLevelMap[category] <= NotifyLevel.Debug)
        {
            UnityEngine.Debug.Log( formatMsg(msg) );
            consoleLog(formatMsg(msg));
        }
    }
	
	[Conditional("SHOW_DEBUG")]
	public static void Debug(string msg)
	{
		Debug(msg, DebugCategory.Default);
	}

    /// <summary>
    /// Reached when at least one argument follows the category, e.g. Debug("hp {0}",
    /// DebugCategory.Default, 5) logs "hp 5"; Debug("hp {0}", category) with no further arguments
    /// binds to the non-params overload and logs the braces unformatted.
    /// </summary>
    [Conditional("SHOW_DEBUG")]
	public static void Debug(string format, DebugCategory category, params object[] paramList)
	{
		Debug(string.Format(format, paramList), category);
	}

    [Conditional("SHOW_DEBUG")]
	public static void Debug(string format, params object[] paramList)
	{
		Debug(string.Format(format, paramList), DebugCategory.Default);
	}

    [Conditional("SHOW_INFO")]
    public static void Info(string msg, DebugCategory category)
    {
        Instance.InfoInstance(msg, category);
	}
    
	[Conditional("SHOW_INFO")]
    private void InfoInstance (string msg, DebugCategory category)
	{
		// Example: a category set to Warning (3) drops Info (2) messages, because 3 <= 2 fails,
		// while Warning and Error messages still pass.
		if (categoryToLevelMap[category] <= NotifyLevel.Info)
        {
            UnityEngine.Debug.Log( formatMsg(msg) );
            consoleLog(formatMsg(msg));
        }
    }
	
	[Conditional("SHOW_INFO")]
	public static void Info(string msg)
	{
		Info(msg, DebugCategory.Default);
	}

    [Conditional("SHOW_INFO")]
	public static void Info(string format, DebugCategory category, params object[] paramList)
	{
		Info(string.Format(format, paramList), category);
	}

    [Conditional("SHOW_INFO")]
	public static void Info(string format, params object[] paramList)
	{
		Info(string.Format(format, paramList), DebugCategory.Default);
	}
	
	[Conditional("SHOW_WARNING")]
    public static void Warning(string msg, DebugCategory category)
    {
		Instance.WarningInstance(msg, category);
	}
    
	[Conditional("SHOW_WARNING")]
    private void WarningInstance (string msg, DebugCategory category)
	{
		if (categoryToLevelMap[category] <= NotifyLevel.Warning)
        {
            // LogWarning gives the console entry warning severity.
            UnityEngine.Debug.LogWarning( formatMsg(msg) );
            consoleLog(formatMsg(msg));
        }
    }
	
	[Conditional("SHOW_WARNING")]
	public static void Warning(string msg)
	{
		Warning(msg, DebugCategory.Default);
	}

    [Conditional("SHOW_WARNING")]
	public static void Warning(string format, DebugCategory category, params object[] paramList)
	{
		Warning(string.Format(format, paramList), category);
	}

    [Conditional("SHOW_WARNING")]
	public static void Warning(string format, params object[] paramList)
	{
		Warning(string.Format(format, paramList), DebugCategory.Default);
	}
	
	[Conditional("SHOW_ERROR")]
    public static void Error (string msg, DebugCategory category)
    {
		Instance.ErrorInstance(msg, category);
	}
    
	[Conditional("SHOW_ERROR")]
    private void ErrorInstance (string msg, DebugCategory category)
	{
		// Error is the highest level, so this passes for a category set to any of the five
		// declared values.
		if (categoryToLevelMap[category] <= NotifyLevel.Error)
        {
            UnityEngine.Debug.LogError( formatMsg(msg) );
            consoleLog(formatMsg(msg));
        }
    }
	
	[Conditional("SHOW_ERROR")]
	public static void Error(string msg)
	{
		Error(msg, DebugCategory.Default);
	}

    [Conditional("SHOW_ERROR")]
	public static void Error(string format, DebugCategory category, params object[] paramList)
	{
		Error(string.Format(format, paramList), category);
	}

    [Conditional("SHOW_ERROR")]
	public static void Error(string format, params object[] paramList)
	{
		Error(string.Format(format, paramList), DebugCategory.Default);
	}
}
