// Stand-in for the Unity engine: Rigidbody (holds its values; nothing is simulated).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool isKinematic;
	}
}
