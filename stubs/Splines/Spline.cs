// Stands in for the spline library (Spline, SplineControlNode, SplineMesh): a Catmull-Rom curve through the control nodes, parametrised 0..1; the mesh is plain.
using System.Collections.Generic;
using UnityEngine;

public class SplineControlNode : MonoBehaviour { }

public class SplineMesh : MonoBehaviour
{
	public int segmentCount = 50;
	public Spline.UpdateMode uMode = Spline.UpdateMode.EveryFrame;
}

public class Spline : MonoBehaviour
{
	public enum UpdateMode { DontUpdate, EveryFrame }

	// Held only: the control nodes are read on every call.
	public UpdateMode updateMode = UpdateMode.EveryFrame;

	public Vector3 GetPositionOnSpline(float param)
	{
		return Evaluate(GetNodes(), param, false);
	}

	public Quaternion GetOrientationOnSpline(float param)
	{
		Vector3 tangent = Evaluate(GetNodes(), param, true);
		return tangent.sqrMagnitude > 0f ? Quaternion.LookRotation(tangent, Vector3.up) : Quaternion.identity;
	}

	// Samples the curve, then halves the search step around the best sample once per iteration.
	public float GetClosestPoint(Vector3 point, int iterations)
	{
		List<Vector3> nodes = GetNodes();
		int samples = 10 * Mathf.Max(1, nodes.Count - 1);
		float best = 0f;
		float bestDist = (Evaluate(nodes, 0f, false) - point).sqrMagnitude;
		float step = 1f / samples;
		for (int i = 1; i <= samples; ++i)
		{
			float dist = (Evaluate(nodes, i * step, false) - point).sqrMagnitude;
			if (dist < bestDist) { best = i * step; bestDist = dist; }
		}
		for (int i = 0; i < iterations; ++i)
		{
			step *= 0.5f;
			float centre = best;
			for (int side = -1; side <= 1; side += 2)
			{
				float param = Mathf.Clamp01(centre + side * step);
				float dist = (Evaluate(nodes, param, false) - point).sqrMagnitude;
				if (dist < bestDist) { best = param; bestDist = dist; }
			}
		}
		return best;
	}

	// From the point to the closest point of the curve.
	public Vector3 GetShortestConnection(Vector3 point, int iterations)
	{
		return GetPositionOnSpline(GetClosestPoint(point, iterations)) - point;
	}

	// The children holding a SplineControlNode, in name order.
	List<Vector3> GetNodes()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			if (child.GetComponent<SplineControlNode>() != null) children.Add(child);
		}
		children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return children.ConvertAll(t => t.position);
	}

	// The point (or the derivative) of the Catmull-Rom segment that param falls in; each segment gets an equal share of 0..1.
	Vector3 Evaluate(List<Vector3> nodes, float param, bool derivative)
	{
		if (nodes.Count < 2) return derivative ? Vector3.zero : (nodes.Count == 1 ? nodes[0] : transform.position);
		int last = nodes.Count - 1;
		float s = Mathf.Clamp01(param) * last;
		int i = Mathf.Min(Mathf.FloorToInt(s), last - 1);
		float f = s - i;
		Vector3 p0 = nodes[Mathf.Max(i - 1, 0)], p1 = nodes[i], p2 = nodes[i + 1], p3 = nodes[Mathf.Min(i + 2, last)];
		Vector3 a = p2 - p0, b = 2f * p0 - 5f * p1 + 4f * p2 - p3, c = -1f * p0 + 3f * p1 - 3f * p2 + p3;
		if (derivative) return 0.5f * (a + 2f * f * b + 3f * f * f * c);
		return p1 + 0.5f * (f * a + f * f * b + f * f * f * c);
	}
}
