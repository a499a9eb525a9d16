// Stand-in for the Unity engine: ParticleSystem (keeps its settings and counts; draws nothing).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public float startDelay;
		public bool enableEmission = true;
		public float duration = 5f;

		public bool isPlaying { get; private set; }

		public int particleCount { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Clear()
		{
			particleCount = 0;
		}

		public void Emit(int count)
		{
			particleCount += count;
		}

		public void Simulate(float t, bool withChildren)
		{
		}
	}
}
