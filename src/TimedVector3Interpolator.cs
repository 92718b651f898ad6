using UnityEngine;

/// <summary>
/// Interpolator of Vector3 values that takes a given amount of time
/// and calls a function with the interpolated values of Vector3 start/end.
/// </summary>
public class TimedVector3Interpolator : TimedInterpolator<Vector3>
{
    public TimedVector3Interpolator() 
    {
        this.interpolationFunc = Lerp;
    }

    public TimedVector3Interpolator(InterpolationType type) : base(type) 
    {
        this.interpolationFunc = Lerp;
    }

    /// <summary>
    /// Unlike the base Init, this resets the lerp function to Lerp, overriding any custom delegate.
    /// </summary>
    public void Init(Vector3 start, Vector3 end, float interpolationTime)
    {
        this.start = start;
        this.end = end;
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
        // t is not clamped, so the overshooting curves extrapolate past end.
        Vector3 value = (1.0f - t) * a + t * b;
        return value;
    }
}
