/*
 * Runs a timed interpolation between a start and end value. Init stores the endpoints, the
 * duration and a delegate that blends two values by a weight, and resets the timer. Each Update
 * call adds the caller's delta time, turns the elapsed fraction into a weight using the curve
 * chosen by interpolationType, and returns the delegate's result. Active, Finished and ForceFinish
 * all work by comparing the timer against the duration.
 */
using System;
using UnityEngine;

/// <summary>
/// Interpolator of a particular type that takes a given amount of time
/// and calls a function with an interpolated value for a particular
/// type.
/// </summary> 
public class TimedInterpolator<T>
{    
    protected T start;
    protected T end;
    protected InterpolationType interpolationType = InterpolationType.Linear;             // default
    protected float interpolationTime;
    protected InterpolateDelegate interpolationFunc;

    /// <summary>
    /// Seconds elapsed since the last Init. Only Init resets it, and Update only ever increases it.
    /// </summary>
    protected float timer;

    // Delegate called to actually interpolate (lerp) the given start-end values of a particular type
    public delegate T InterpolateDelegate(T a, T b, float t);

    public TimedInterpolator() {}
    public TimedInterpolator(InterpolationType type) 
    { 
        this.interpolationType = type; 
    }

    public T Start
    {
        get { return start; }
        internal set { start = value; }
    }

    public T End
    {
        get { return end; }
        internal set { end = value; }
    }

    public InterpolationType Type
    {
        get { return interpolationType; }
        set { interpolationType = value; }
    }

    public float InterpolationTime
    {
        get { return interpolationTime; }
        set { interpolationTime = value; }
    }

    public float Timer
    {
        get { return timer; }
        set { timer = value; }
    }

    public float InterpolationValue
    {
        get 
        {
            // Fraction of the duration elapsed, clamped to [0, 1]. With a timer of 0.5 and a
            // duration of 2 this gives 0.25; once the timer reaches or passes 2 it gives 1.
            float interpValue = Mathf.Clamp01(this.timer / this.interpolationTime);
            return interpValue;
        }
    }

    public bool Active
    {
        // With a duration of 0 or less this is false right after Init, so such an interpolator
        // reports Finished at once.
        get { return (this.timer < this.interpolationTime); }
    }

    public bool Finished
    {
        get { return !Active; }
    }

    public virtual void Init(T start, T end, float interpolationTime, InterpolateDelegate func)
    {
        this.start = start;
        this.end = end;
        this.interpolationTime = interpolationTime;
        this.interpolationFunc = func;
        this.timer = 0.0f;
    }

    public virtual void Init(T start, T end, float interpolationTime, InterpolateDelegate func, InterpolationType type)
    {
        this.interpolationType = type;
        Init(start, end, interpolationTime, func);
    }

    public void ForceFinish()
    {
        // The timer only moves forward here; a timer already past the duration is left unchanged.
        if (this.timer < this.interpolationTime)
        {
            this.timer = this.interpolationTime;
        }
    }

    /// <summary>
    /// Update the interpolator and return the current interpolated value.
    /// </summary>
    /// <param name="dt">deltatime</param>
    /// <returns>new value interpolated</returns>
    public T Update( float dt )
    {
        // Without a delegate or a positive duration, Update returns end directly and does not
        // advance the timer.
        if ((this.interpolationFunc == null) || (this.interpolationTime <= 0.0f))
        {
            return this.end;
        }

        // The timer advances before evaluation, so the first Update already reflects dt rather
        // than returning start.
        this.timer += dt;
        T value = default(T);
        switch (this.interpolationType)
        {
            case InterpolationType.Linear:
                value = UpdateLerp();
                break;
            case InterpolationType.Quadratic:
                value = UpdateQuadratic();
                break;
            case InterpolationType.Sine:
                value = UpdateSine();
                break;
            case InterpolationType.Quadratic2:
                value = UpdateQuadratic2();
                break;
            case InterpolationType.QuadraticOver:
                value = UpdateQuadraticOver();
                break;
            case InterpolationType.LinearSine:
                value = UpdateLinearSine();
                break;
            case InterpolationType.QuadraticSine:
                value = UpdateQuadraticSine();
                break;
            default :
                DebugUtils.Assert(false, "Unknown interpolation type!: " + this.interpolationType);
                break;
        }

        return value;
    }

    protected T UpdateLerp()
    {
        float time = InterpolationValue;
        T value = this.interpolationFunc(this.start, this.end, time);
        return value;
    }

    protected T UpdateQuadratic()
    {
        float time = InterpolationValue;
        // Squaring the fraction eases in: 0.5 becomes 0.25.
        time = time*time;
        T value = this.interpolationFunc(this.start, this.end, time);
        return value;
    }

    protected T UpdateSine()
    {
        float time = InterpolationValue;
        // A quarter sine wave eases out: 0.5 becomes sin(π/4), about 0.707, and 1 becomes 1.
        float sin = Mathf.Sin(time*0.5f*Mathf.PI);
        T value = this.interpolationFunc(this.start, this.end, sin);
        return value;
    }

    protected T UpdateQuadratic2()
    {
        float time = InterpolationValue;
        // A parabola that eases out: 0.5 becomes 0.75, and 1 becomes 1.
        float f = 2.0f*time - time*time;
        T value = this.interpolationFunc(this.start, this.end, f);
        return value;
    }

    protected T UpdateQuadraticOver()
    {
        float time = InterpolationValue;
        // This weight rises above 1 before settling: it peaks at 1.125 when the fraction is 0.75,
        // then returns to 1 at the end, so the value overshoots end.
        float f = 3.0f * time - 2.0f * time * time;
        T value = this.interpolationFunc(this.start, this.end, f);
        return value;
    }

    protected T UpdateLinearSine()
    {
        float time = InterpolationValue;
        // Adds a ±0.1 wobble to the linear weight; sin(3π) is 0, so the weight still ends at
        // exactly 1.
        float f = time + 0.1f*Mathf.Sin(Mathf.PI*3 * time);
        T value = this.interpolationFunc(this.start, this.end, f);
        return value;
    }

    protected T UpdateQuadraticSine()
    {
        float time = InterpolationValue;
        // The Quadratic2 curve scaled by 0.9 plus a sine term. At a fraction of 1 this gives 0.9 −
        // 0.1·sin(3.5π) = 0.9 + 0.1 = 1, and at 0 it gives 0.
        float f = 0.9f * (2.0f * time - time * time) - 0.1f * Mathf.Sin(Mathf.PI * 3.5f * time);
        T value = this.interpolationFunc(this.start, this.end, f);
        return value;
    }
}
