using UnityEngine;

// A line struct in 2D points
public partial class Line2D {
    /// <summary>
    /// t = 0 is start and t = 1 is end, both in GetPoint and in GetT.
    /// </summary>
    public Vector2 start;
    public Vector2 end;

    public Line2D() {
        // Nothing
    }

    public Line2D(Vector2 start, Vector2 end) {
        this.start = start;
        this.end   = end;
    }

    // If you are going to use Line2D, you should not use Vector3 as those points belong to Line3D
    private Line2D(Vector3 start, Vector3 end) {
        DebugUtils.Assert(false, "Don't use this constructor!");
    }


    public float Length {
        get {
            return Vector2.Distance(start, end);
        }
    }

    /// <summary>
    /// Avoids the square root, so compare it against squared distances.
    /// </summary>
    public float LengthSq {
        get {
            return Vector2.SqrMagnitude(end - start);
        }
    }

    /// <summary>
    /// Not normalised; its length equals Length, so Intersect's s and t are fractions of each
    /// segment.
    /// </summary>
    public Vector2 Dir {
        get {
            return end - start;
        }
    }

    public Vector2 NormalizedDir {
        get {
            return (end-start).normalized;
        }
    }

    /// <summary>
    /// Vector2.Lerp clamps t, so the point never lies beyond start or end.
    /// </summary>
    public Vector2 GetPoint(float t) {
        return Vector2.Lerp(start, end, t);
    }

    // Returns the T value for the parameter of a point in the line definition,
    public float GetT(Vector2 p) {
        // start + upDir * t = p
        // (p - start) = upDir * t
        // dot(t*p)
        // dot(upDir, (p - start)) = dot(upDir, upDir) * t
        // dot(upDir, (p - start)) = 1 * t

        Vector2 upDir    = NormalizedDir;
        // The projection onto the unit direction, divided by Length, gives t as a fraction of the
        // segment. For start (0,0), end (4,0) and p (3,5), t = 3 / 4 = 0.75. A zero-length line
        // gives 0 / 0.
        float dotProduct = Vector2.Dot(upDir, p - start);
        float t = dotProduct / Length;
        return t;
    }

    // Returns the minimum distance from a given point to the line
    public float MinDistanceToPoint(Vector2 p) {
        // So given the total distance of the line (end-start) and a point p, we want to know where is the minimum distance point that
        // belongs to the line

        Vector2 distance = (p - start);
        Vector2 upDir    = NormalizedDir;

        // distance = upDir * t + normalDir * s
        float minimumDistance = MathUtils.Cross(distance, upDir);
        return minimumDistance;
    }

    // Returns the minimum distance from a given point to the line, returns the parameter t (that belongs to [0,1] if it's segment) that corresponds to the point in the segment
    public float MinDistanceToPoint(Vector2 p, out float t) {
        t = GetT(p);
        Vector2 minPoint = start + (end - start) * t;

        return Vector2.Distance(minPoint, p);
    }

    // Returns the minimum distance from a given point to the line, considering the line as a segment (that means that belongs between [start,end])
    public float MinDistanceSegmentToPoint(Vector2 p) {
        float t;
        return MinDistanceSegmentToPoint(p, out t);
    }

    // Returns the minimum distance from a given point to the line, considering the line as a segment (that means that belongs between [start,end])
    // Returns the parameter t (that belongs to [0,1]) that corresponds to the point in the segment
    public float MinDistanceSegmentToPoint(Vector2 p, out float t) {
        t = GetT(p);
        // Clamping snaps points beyond either end onto that endpoint.
        t = Mathf.Clamp01(t);

        Vector2 minPoint = GetPoint(t);
        return Vector2.Distance(minPoint, p);
    }

    // Returns true if A line is intersected with B line, with the parameters s,t to do the interpolation and the point where the lines intersect
    public static bool Intersect(Line2D a, Line2D b, out float t, out float s, out Vector2 p) {
        Vector2 upDirA = a.Dir;
        Vector2 upDirB = b.Dir;

        // Parallel or zero-length directions have a near-zero cross product. They are reported as
        // not intersecting, even when the lines overlap.
        float denominator = MathUtils.Cross(upDirA, upDirB);
        if (Mathf.Abs(denominator) < 1e-5f) {
            t = 0.0f;
            s = 0.0f;
            p = Vector2.zero;
            return false;
        }

        // The slope of a is only defined when a is not vertical. Otherwise x is fixed along a, so
        // s comes from matching x alone.
        if (Mathf.Abs(upDirA.x) > 1e-5f) {
            float num = b.start.y - a.start.y - upDirA.y / upDirA.x * (b.start.x - a.start.x);
            float den = (upDirA.y / upDirA.x) * upDirB.x - upDirB.y;

            s = num / den;

        } else {
            s = (a.start.x - b.start.x) / upDirB.x;
        }

        if (Mathf.Abs(upDirA.y) > Mathf.Abs(upDirA.x)) {
            t = (b.start.y - a.start.y + s * upDirB.y) / upDirA.y;
        } else {
            t = (b.start.x - a.start.x + s * upDirB.x) / upDirA.x;
        }

        p = a.start + (a.end - a.start) * t;
        return true;
    }


    // Returns true if A line segment is intersected with B line segment, with the parameters s,t to do the interpolation and the intersection point p
    public static bool IntersectSegments(Line2D a, Line2D b, out float t, out float s, out Vector2 p) {
        bool intersect = Intersect(a, b, out t, out s, out p);
        // Both parameters in 0..1 means the point lies on both segments; endpoints count.
        intersect &= (0.0f <= t && t <= 1.0f && 0.0f <= s && s <= 1.0f);
        return intersect;
    }

    public static bool IntersectVerticalSegments(Line2D a, Line2D b, out float t, out float s, out Vector2 p) {
        // Applies the same range test as IntersectSegments to the results of Intersect.
        bool intersect = Intersect(a, b, out t, out s, out p);
        intersect &= (0.0f <= t && t <= 1.0f && 0.0f <= s && s <= 1.0f);
        return intersect;
    }
}
