// Stand-in for the Unity engine: Shader (a named holder; global values are stored).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public static Shader Find(string name)
		{
			Shader shader;
			// Any name yields a shader here, while Unity returns null for shaders it cannot find.
			if (!found.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				found[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalFloat(string propertyName, float value)
		{
			globals[propertyName] = value;
		}

		public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat)
		{
			globals[propertyName] = mat;
		}

		public static void SetGlobalTexture(string propertyName, Texture tex)
		{
			globals[propertyName] = tex;
		}
	}
}
