/*
 * TimedInterpolator specialized for LocalTransform, with blending done by LocalTransform.Lerp.
 * Init sets both endpoints and the duration and resets the timer to 0, which restarts the
 * interpolation. The overload sets interpolationType before delegating.
 */
using UnityEngine;

public class LocalTransformTimedInterpolator : TimedInterpolator<LocalTransform> {

    public LocalTransformTimedInterpolator() {
        interpolationFunc = LocalTransform.Lerp;
    }

    public LocalTransformTimedInterpolator(InterpolationType type) : base(type) {
        interpolationFunc = LocalTransform.Lerp;
    }

    public void Init(LocalTransform start, LocalTransform end, float interpolationTime) {
        this.start = start;
        this.end   = end;
        this.interpolationTime = interpolationTime;

        // Reassigned on every Init, so blending always uses LocalTransform.Lerp even if
        // interpolationFunc was replaced after construction.
        interpolationFunc      = LocalTransform.Lerp;
        timer                  = 0.0f;
    }

    public void Init(LocalTransform start, LocalTransform end, float interpolationTime, InterpolationType type) {
        this.interpolationType = type;
        Init(start, end, interpolationTime);
    }
}
