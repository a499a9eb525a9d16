/*
 * Returns fixed answers: Unsupported generation, English, never a tablet, and an exit that does
 * nothing. In SystemManager.Init the Unsupported result selects the 30 fps target.
 */
using UnityEngine;

public class SystemIOSManager : SystemManager
{
	static Notify notify = new Notify (typeof (SystemIOSManager).Name);
	
	public override DeviceGeneration GetDeviceGeneration ()
	{
		DeviceGeneration returnVal = DeviceGeneration.Unsupported;

        return returnVal;
    }
	
	public override Language GetDeviceLanguage ()
	{
		Language returnVal = Language.ENGLISH_NTSC;

        return returnVal;
    }
	
	public override bool IsTablet ()
	{
		bool returnVal = false;
		
		return returnVal;
    }
	
	public override void ExitApp()
	{
	}
}
