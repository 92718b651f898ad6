using UnityEngine;

/// <summary>
/// Interpolator of Color values that takes a given amount of time
/// and calls a function with the interpolated values of Color start/end.
/// </summary>
public class TimedColorInterpolator : TimedInterpolator<Color>
{
    public TimedColorInterpolator()
    {
        this.interpolationFunc = Lerp;        
    }

    public TimedColorInterpolator(InterpolationType type) : base(type)
    { 
        this.interpolationFunc = Lerp;
    }

    public void Init(Color start, Color end, float interpolationTime)
    {
        this.start = start;
        this.end = end;
        this.interpolationTime = interpolationTime;
        this.interpolationFunc = Lerp;
        this.timer = 0.0f;
    }

    public void Init(Color start, Color end, float interpolationTime, InterpolationType type)
    {
        this.interpolationType = type;
        Init(start, end, interpolationTime);
    }

    /// <summary>
    /// Component-wise and unclamped, so overshooting curves can push channels outside [0,1].
    /// </summary>
    public static Color Lerp(Color a, Color b, float t)
    {
        Color value;
        value.r = (1.0f - t) * a.r + t * b.r;
        value.g = (1.0f - t) * a.g + t * b.g;
        value.b = (1.0f - t) * a.b + t * b.b;
        value.a = (1.0f - t) * a.a + t * b.a;
        return value;
    }
}
