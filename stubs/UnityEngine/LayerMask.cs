// Stand-in for the Unity engine: LayerMask and the project's layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] layerNames = new string[32];

		/// <summary>
		/// Fixed here, while Unity reads layer names from project settings.
		/// </summary>
		static LayerMask()
		{
			layerNames[0] = "Default";
			layerNames[1] = "TransparentFX";
			layerNames[2] = "Ignore Raycast";
			layerNames[4] = "Water";
			layerNames[8] = "GroundCollision";
			layerNames[9] = "GUI";
			layerNames[10] = "ShadowCaster";
		}

		public int value;

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < layerNames.Length; i++)
				if (layerNames[i] == layerName)
					return i;
			return -1;
		}
	}
}
