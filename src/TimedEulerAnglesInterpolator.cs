using UnityEngine;

/// <summary>
/// Interpolator of Euler Angles values that takes a given amount of time
/// and calls a function with the interpolated values of Euler angles start/end.
/// </summary>
public class TimedEulerAnglesInterpolator : TimedInterpolator<Vector3>
{
    public TimedEulerAnglesInterpolator()
    {
        this.interpolationFunc = Lerp;
    }

    public TimedEulerAnglesInterpolator(InterpolationType type) : base(type)
    {
        this.interpolationFunc = Lerp;
    }

    /// <summary>
    /// Start is normalized first so that the offset is measured against the same angle that will be
    /// stored.
    /// </summary>
    public void Init(Vector3 start, Vector3 end, float interpolationTime)
    {
        // normalize initial angle to positive values
        this.start = MathUtils.NormalizeAnglesDegs(start);

        // note: end angle is always considered as an offset to the start angle
        // normalize end angle to positive values
        Vector3 offset = end - this.start;
        offset = MathUtils.NormalizeAnglesDegs(offset);
        // end is rebuilt as start plus a normalized offset, so it can exceed the normalized range;
        // for example, start 350 with an offset of 20 gives 370.
        this.end = this.start + offset;

        this.interpolationTime = interpolationTime;
        this.interpolationFunc = Lerp;
        this.timer = 0.0f;
    }

    public void Init(Vector3 start, Vector3 end, float interpolationTime, InterpolationType type)
    {
        this.interpolationType = type;
        Init(start, end, interpolationTime);
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        Vector3 value = (1.0f - t) * a + t * b;
        return value;
    }
}
