// Replacement of Fabric (audio middleware): EventAction, what a posted event asks of its sound.
namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		SetVolume
	}
}
