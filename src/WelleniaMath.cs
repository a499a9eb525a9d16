using UnityEngine;

// Curve and spring maths shared by the widgets and particles.
public static class WelleniaMath
{
	// Cubic bezier from p0 to p1, pulled by the handles h0 (near p0) and h1 (near p1).
	public static void bezierInterp(ref Vector3 p0, ref Vector3 h0, ref Vector3 p1, ref Vector3 h1, float t, ref Vector3 result)
	{
		float u = 1f - t;
		float a = u * u * u;
		float b = 3f * u * u * t;
		float c = 3f * u * t * t;
		float d = t * t * t;
		result = p0 * a + h0 * b + h1 * c + p1 * d;
	}

	// Advances a damped spring by deltaTime with the exact solution, so any step size is stable.
	public static void calcDampedSimpleHarmonicMotion(ref float pos, ref float vel, float equilibriumPos, float deltaTime, float angularFrequency, float dampingRatio)
	{
		const float epsilon = 0.0001f;
		if (angularFrequency < epsilon)
		{
			return;
		}
		if (dampingRatio < 0f)
		{
			dampingRatio = 0f;
		}

		double x0 = pos - equilibriumPos;
		double v0 = vel;
		double w = angularFrequency;
		double z = dampingRatio;
		double t = deltaTime;
		double x;
		double v;

		if (z > 1.0 + epsilon)
		{
			// over-damped: two real roots
			double root = w * System.Math.Sqrt(z * z - 1.0);
			double r1 = -w * z - root;
			double r2 = -w * z + root;
			double c1 = (v0 - x0 * r2) / (r1 - r2);
			double c2 = x0 - c1;
			double e1 = System.Math.Exp(r1 * t);
			double e2 = System.Math.Exp(r2 * t);
			x = c1 * e1 + c2 * e2;
			v = c1 * r1 * e1 + c2 * r2 * e2;
		}
		else if (z < 1.0 - epsilon)
		{
			// under-damped: decaying oscillation
			double alpha = w * z;
			double wd = w * System.Math.Sqrt(1.0 - z * z);
			double b = (v0 + alpha * x0) / wd;
			double e = System.Math.Exp(-alpha * t);
			double cos = System.Math.Cos(wd * t);
			double sin = System.Math.Sin(wd * t);
			x = e * (x0 * cos + b * sin);
			v = e * (-alpha * (x0 * cos + b * sin) + wd * (b * cos - x0 * sin));
		}
		else
		{
			// critically damped
			double b = v0 + w * x0;
			double e = System.Math.Exp(-w * t);
			x = (x0 + b * t) * e;
			v = (v0 - w * b * t) * e;
		}

		pos = (float)x + equilibriumPos;
		vel = (float)v;
	}
}
