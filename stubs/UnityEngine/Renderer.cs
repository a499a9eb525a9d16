// Stand-in for the Unity engine: Renderer, MeshRenderer and TrailRenderer (hold materials and bounds; draw nothing).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = new Material[0];

		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;

		// Local box used when there is no mesh to measure (a unit box by default).
		public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

		public Material sharedMaterial
		{
			get
			{
				EnsureSlot();
				return shared[0];
			}
			set
			{
				if (shared.Length == 0)
					sharedMaterials = new Material[] { value };
				else
					shared[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// Reading material gives this renderer its own copy of the shared one, as in the engine.
		public Material material
		{
			get
			{
				EnsureSlot();
				Own(0);
				return shared[0];
			}
			set
			{
				sharedMaterial = value;
				if (value != null)
					value.owner = this;
			}
		}

		public Material[] materials
		{
			get
			{
				EnsureSlot();
				for (int i = 0; i < shared.Length; i++)
					Own(i);
				return (Material[])shared.Clone();
			}
			set
			{
				sharedMaterials = value;
				foreach (Material m in shared)
					if (m != null)
						m.owner = this;
			}
		}

		// A renderer given no material has a blank one, the stand-in for missing art.
		void EnsureSlot()
		{
			if (shared.Length == 0)
				sharedMaterials = new Material[] { new Material(Shader.Find("Diffuse")) };
		}

		void Own(int i)
		{
			if (shared[i] != null && shared[i].owner != this)
			{
				shared[i] = new Material(shared[i]);
				shared[i].name += " (Instance)";
				shared[i].owner = this;
			}
		}

		// World-space box: the mesh's bounds (or localBounds) through the transform.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : localBounds;
				Vector3 c = local.center, e = local.extents;
				Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}
}
