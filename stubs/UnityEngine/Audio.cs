// Stand-in for the Unity engine: AudioClip and AudioListener (hold values; play nothing).
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioListener : Behaviour
	{
	}
}
