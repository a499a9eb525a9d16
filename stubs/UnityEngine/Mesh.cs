// Stand-in for the Unity engine: Mesh and CombineInstance (vertex data is kept and combined; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		// The filter this mesh is the own copy of, if any.
		internal MeshFilter owner;

		public Mesh()
		{
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name;
			m.verts = (Vector3[])verts.Clone();
			m.norms = (Vector3[])norms.Clone();
			m.uvs = (Vector2[])uvs.Clone();
			m.cols = (Color[])cols.Clone();
			m.subMeshes = new List<int[]>();
			foreach (int[] s in subMeshes)
				m.subMeshes.Add((int[])s.Clone());
			m.bounds = bounds;
			return m;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set
			{
				verts = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])norms.Clone(); }
			set { norms = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvs.Clone(); }
			set { uvs = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])cols.Clone(); }
			set { cols = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public Color32[] colors32
		{
			get { return Array.ConvertAll(cols, c => (Color32)c); }
			set { cols = value != null ? Array.ConvertAll(value, c => (Color)c) : new Color[0]; }
		}

		// All submeshes' triangles together; setting makes one submesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in subMeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
			}
		}

		public int subMeshCount { get { return subMeshes.Count; } }

		public int vertexCount { get { return verts.Length; } }

		public Bounds bounds { get; set; }

		public int[] GetTriangles(int submesh)
		{
			return (int[])subMeshes[submesh].Clone();
		}

		public void Clear()
		{
			verts = new Vector3[0];
			norms = new Vector3[0];
			uvs = new Vector2[0];
			cols = new Color[0];
			subMeshes = new List<int[]> { new int[0] };
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts)
				b.Encapsulate(v);
			bounds = b;
		}

		// Each vertex gets the normalised sum of the face normals of its triangles.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] s in subMeshes)
			{
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					Vector3 face = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
					n[s[i]] += face;
					n[s[i + 1]] += face;
					n[s[i + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			norms = n;
		}

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> v = new List<Vector3>();
			List<Vector3> n = new List<Vector3>();
			List<Vector2> t = new List<Vector2>();
			List<Color> c = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null)
					continue;
				int offset = v.Count;
				Matrix4x4 mat = ci.transform;
				for (int i = 0; i < m.verts.Length; i++)
				{
					v.Add(useMatrices ? mat.MultiplyPoint3x4(m.verts[i]) : m.verts[i]);
					Vector3 normal = i < m.norms.Length ? m.norms[i] : Vector3.zero;
					n.Add(useMatrices ? mat.MultiplyVector(normal).normalized : normal);
					t.Add(i < m.uvs.Length ? m.uvs[i] : Vector2.zero);
					c.Add(i < m.cols.Length ? m.cols[i] : Color.white);
				}
				int[] tris = m.subMeshes[Math.Min(ci.subMeshIndex, m.subMeshes.Count - 1)];
				int[] shifted = new int[tris.Length];
				for (int i = 0; i < tris.Length; i++)
					shifted[i] = tris[i] + offset;
				if (mergeSubMeshes)
					merged.AddRange(shifted);
				else
					subs.Add(shifted);
			}
			verts = v.ToArray();
			norms = n.ToArray();
			uvs = t.ToArray();
			cols = c.ToArray();
			if (mergeSubMeshes || subs.Count == 0)
				subs = new List<int[]> { merged.ToArray() };
			subMeshes = subs;
			RecalculateBounds();
		}

		public void Optimize()
		{
		}

		public void MarkDynamic()
		{
		}
	}
}
