/*
 * Fades a widget container with separate type, target alpha and offset settings for fading in and
 * fading out. Fading in feeds the inverted progress into the shared fade logic, so a fade-in ends
 * at the initial state.
 */
using UnityEngine;

public class UIAsymmetricFading : UIBaseFading
{
    public FadingType fadingInType;    
    public float fadingInTargetAlpha;
    public Vector3 fadingInMovementOffset = new Vector3(0f, 0f);

    public FadingType fadingOutType;
    public float fadingOutTargetAlpha;
    public Vector3 fadingOutMovementOffset = new Vector3(0f, 0f);

    void Start()
    {
        Init();
    }

    public override void UpdateFading(bool fadingIn, float t)
    {   
        if (fadingIn) {
            UpdateFadingIn(t);
        } else {
            UpdateFadingOut(t);
        }
    }

    void UpdateFadingIn(float t)
    {        
        // The progress is inverted, so t=0 applies the full fading-in target and t=1 gives the
        // initial alpha and position.
        UpdateFadingType(1 - t, fadingInType, fadingInTargetAlpha, fadingInMovementOffset);
    }

    void UpdateFadingOut(float t)
    {
        UpdateFadingType(t, fadingOutType, fadingOutTargetAlpha, fadingOutMovementOffset);
    }
}
