/// <summary>
/// Device models and low, medium and high tiers; Unsupported is zero, the rest count up from one.
/// </summary>
public enum DeviceGeneration
{
	Unsupported = 0,
	iPodTouch3,
	iPhone3GS,
	iPodTouch4,
	iPhone4,
	iPhone4S,
	iPodTouch5,
	iPhone5,
	iPad2,
	iPad3,
	iPad4,
	iPadMini,
	LowEnd,
	MedEnd,
	HighEnd
}
