/*
 * Moves and turns its object along a Spline on each physics step, advancing a time value by speed
 * and mapping it into 0..1 with the chosen WrapMode.
 */
using UnityEngine;

public class SplineAnimator : MonoBehaviour {
    public Spline spline;

    public float offSet;
	
	public float passedTime;
	
	public float speed =1;
    public WrapMode wrapMode = WrapMode.Once;

    /// <summary>
    /// Once and ClampForever clamp v, Default and Loop wrap it around, PingPong bounces it, and any
    /// other mode returns v unchanged; for example, Loop with v = 1.25 gives 0.25.
    /// </summary>
    float WrapValue(float v, float start, float end, WrapMode wMode)
    {

        switch (wMode)
        {
            case WrapMode.Once:
            case WrapMode.ClampForever:
                return Mathf.Clamp(v, start, end);
            case WrapMode.Default:
            case WrapMode.Loop:
                return Mathf.Repeat(v,end-start)+start;
            case WrapMode.PingPong:
                return Mathf.PingPong(v, end - start)+start;
            default:
                return v;

        }
    }

    void FixedUpdate()
    {
		
		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so with speed 1 and offset 0,
		// Once reaches the spline end after one second.
		passedTime += Time.deltaTime *speed;


        transform.position = spline.GetPositionOnSpline(WrapValue(passedTime + offSet, 0f, 1f, wrapMode));
        transform.rotation = spline.GetOrientationOnSpline(WrapValue(passedTime + offSet, 0f, 1f, wrapMode));

    }
}
