/*
 * Uses every SystemManager default except the device language, which is always English.
 */
using UnityEngine;

public class SystemEditorManager : SystemManager 
{
	public const string FakeDeviceKey = "EditorFakeDeviceKey";
	public const DeviceGeneration DefaultFakeDeviceGeneration = DeviceGeneration.HighEnd;

	public override Language GetDeviceLanguage ()
	{
		return Language.ENGLISH_NTSC;
	}
}
