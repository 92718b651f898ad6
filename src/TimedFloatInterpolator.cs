using UnityEngine;

/// <summary>
/// Interpolator of float values that takes a given amount of time
/// and calls a function with the interpolated values of start/end floats.
/// </summary>
public class TimedFloatInterpolator : TimedInterpolator<float>
{
    public TimedFloatInterpolator()
    {
        this.interpolationFunc = Lerp;
    }

    public TimedFloatInterpolator(InterpolationType type)
        : base(type)
    {
        this.interpolationFunc = Lerp;
    }

    /// <summary>
    /// Resets the timer and restores Lerp as the function, so a restart always eases from start.
    /// </summary>
    public void Init(float start, float end, float interpolationTime)
    {
        this.start = start;
        this.end = end;
        this.interpolationTime = interpolationTime;
        this.interpolationFunc = Lerp;
        this.timer = 0.0f;
    }

    public void Init(float start, float end, float interpolationTime, InterpolationType type)
    {
        this.interpolationType = type;
        Init(start, end, interpolationTime);
    }

    public static float Lerp(float a, float b, float t)
    {
        float value = (1.0f - t) * a + t * b;
        return value;
    }
}
