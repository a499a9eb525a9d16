// Stand-in for the Unity engine: Material (holds its shader and property values).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Shader shader;

		// The renderer this material is the own copy of, if any.
		internal Renderer owner;

		Material() : this((Shader)null)
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> kv in source.values)
				values[kv.Key] = kv.Value;
		}

		public Color color
		{
			get { return Get("_Color", Color.white); }
			set { values["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		T Get<T>(string key, T fallback)
		{
			object v;
			return values.TryGetValue(key, out v) && v is T ? (T)v : fallback;
		}

		// Every material has a colour and a main texture; other properties exist once given a value.
		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || values.ContainsKey(propertyName);
		}

		public void SetFloat(string propertyName, float value)
		{
			values[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			return Get(propertyName, 0f);
		}

		public void SetMatrix(string propertyName, Matrix4x4 matrix)
		{
			values[propertyName] = matrix;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			values[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			return Get<Texture>(propertyName, null);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			values[propertyName + "_ST.offset"] = offset;
		}
	}
}
