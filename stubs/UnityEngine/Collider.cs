// Stand-in for the Unity engine: Collider, BoxCollider and SphereCollider (ray tests against their shapes).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		// World-space box around the shape.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float d;
			Vector3 normal;
			if (!enabled || !IntersectRay(ray, out d, out normal) || d > distance)
				return false;
			hitInfo.distance = d;
			hitInfo.point = ray.GetPoint(d);
			hitInfo.normal = normal;
			hitInfo.collider = this;
			return true;
		}

		// Distance along the ray's unit direction to the first hit, and the surface normal there.
		internal virtual bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Bounds b = bounds;
			return IntersectBox(ray.origin, ray.direction.normalized, b.min, b.max, out distance, out normal);
		}

		internal static bool IntersectBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int axisNear = 0;
			float signNear = -1f;
			distance = 0f;
			normal = Vector3.zero;
			for (int a = 0; a < 3; a++)
			{
				float o = origin[a], d = dir[a], lo = min[a], hi = max[a];
				if (Math.Abs(d) < 1e-8f)
				{
					if (o < lo || o > hi)
						return false;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				float sign = -1f;
				if (t1 > t2)
				{
					float t = t1; t1 = t2; t2 = t;
					sign = 1f;
				}
				if (t1 > tNear)
				{
					tNear = t1;
					axisNear = a;
					signNear = sign;
				}
				tFar = Math.Min(tFar, t2);
				if (tNear > tFar || tFar < 0f)
					return false;
			}
			// A ray that starts inside the box does not hit it, as in the engine.
			if (tNear < 0f)
				return false;
			distance = tNear;
			normal[axisNear] = signNear;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 e = size * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		// The box is tested in its own space, so rotation and scale are honoured.
		internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 dir = ray.direction.normalized;
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 p = transform.InverseTransformPoint(ray.origin + dir);
			Vector3 e = size * 0.5f;
			distance = 0f;
			Vector3 localNormal;
			float localDistance;
			if (!IntersectBox(o, p - o, center - e, center + e, out localDistance, out localNormal))
			{
				normal = Vector3.zero;
				return false;
			}
			Vector3 hit = transform.TransformPoint(o + (p - o) * localDistance);
			distance = Vector3.Distance(ray.origin, hit);
			normal = transform.TransformDirection(localNormal).normalized;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); }
		}

		internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 dir = ray.direction.normalized;
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius;
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, dir);
			float q = Vector3.Dot(oc, oc) - r * r;
			float disc = b * b - q;
			distance = 0f;
			normal = Vector3.zero;
			if (disc < 0f)
				return false;
			float root = (float)Math.Sqrt(disc);
			float t = -b - root;
			if (t < 0f)
				return false;
			distance = t;
			normal = (ray.GetPoint(t) - c).normalized;
			return true;
		}
	}
}
