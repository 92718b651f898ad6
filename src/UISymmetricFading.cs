using UnityEngine;

/// <summary>
/// This class changes fading for a widget in a symmetric way. This means the character fades out with the same alpha as
/// it fades in, what is used for the elemental charges. In order to control it, just get it on the OnInit function ad
/// call Show and Hide and it'll do the trick
/// </summary>
public class UISymmetricFading : UIBaseFading {

    // Among all fading type available (regular, stretch, ...)
    public FadingType fadingType;   // Fading type (regular, stretch, ...)
    public float targetAlpha;   // Alpha to apply, in range [0..1]
    public Vector3 movementOffset = new Vector3(0.0f, 0.0f);    // Offset to the origin

	// Use this for initialization
	void Start () 
    {
	    this.Init();
	}

    // Update fading based on a invariable running from 0 to 1 (from transparent/sized 0 to opaque/full scale)
    // fadingIn true if we are actually fading in, false otherwise
    public override void UpdateFading(bool fadingIn, float t)
    {
        // Fading in passes 1 - t, so both directions run along the same curve mirrored in time.
        if (fadingIn)
        {
			this.UpdateFadingType( 1.0f - t, this.fadingType, this.targetAlpha, this.movementOffset );
        }
        else
        {
			this.UpdateFadingType( t, this.fadingType, this.targetAlpha, this.movementOffset );
        }
    }
}
