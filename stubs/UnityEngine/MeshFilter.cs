// Stand-in for the Unity engine: MeshFilter (mesh gives this filter its own copy, as in the engine).
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh shared;

		public Mesh sharedMesh
		{
			get { return shared; }
			set { shared = value; }
		}

		public Mesh mesh
		{
			get
			{
				if (shared == null)
				{
					shared = new Mesh();
					shared.owner = this;
				}
				else if (shared.owner != this)
				{
					shared = shared.Copy();
					shared.name += " Instance";
					shared.owner = this;
				}
				return shared;
			}
			set
			{
				shared = value;
				if (value != null)
					value.owner = this;
			}
		}
	}
}
