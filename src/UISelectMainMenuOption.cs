using UnityEngine;

/// <summary>
/// Class to select a main menu option. Thi sis used by the top UI of the main menu, which has a center element and some
/// elements to the left and right. It's an extended version of the select from list control
/// </summary>
public class UISelectMainMenuOption : UISelectFromListControl {

	public UISprite[] focusedSprites;	// The sprites to display over the position when they are focused
    public UILabel[] labels;	// The labels of each of the options. For now they are just text, but we could extend this to include also icons
    public float alphaMultiplier = 0.5f;	// How much transparency do the items at each side of the selection add for the selected one
	public float maxAlphaToHideElem = 0.1f;	// Elements with that alpha or less won't be drawn
    public float glowingPeriod = 1.0f;	// Period of time the focus glowing animation takes to complete (off-on-off)
	public float maxGlowingImageAlpha = 1.0f;	// The alpha of the glowing focus sprites

    /// <summary>
    /// Per-image base scales and heights, since these images may differ in size, unlike the single
    /// size in the base class.
    /// </summary>
    private Vector3[] spriteSizes;	// We will remember the original sprite sizes
    private float[] spriteYs;	// We will remember the original sprites' Y positions
    private float labelsY;	// We will remember the original sprites' Y position
	private float timeFocusingIcon;	// This is to time icon focus switching
	private float fontSize = 24.0f;	// We will remember the original font size

	protected override void InitControl() 
    {
        // We will keep the sizes for each image
        this.spriteSizes = new Vector3[this.images.Length];
        this.spriteYs = new float[this.images.Length];
        for ( int i = 0; i < this.images.Length; ++i )
        {
            this.spriteSizes[i] = this.images[i].transform.localScale;
            this.spriteYs[i] = this.images[i].transform.localPosition.y;
        }

        // We expect each image to have a corresponding label
        DebugUtils.Assert( this.labels.Length == this.images.Length, "We should have the same number of labels as images!" );
        // We will assume the x and y sizes of the labels are the same and that the sizes are the same for them all
        this.fontSize = this.labels[0].transform.localScale.x;
        this.labelsY = this.labels[0].transform.localPosition.y;
        
        // We expect each image to have a corresponding focused image
        DebugUtils.Assert( this.focusedSprites.Length == this.images.Length, "We should have a focused image for each image!" );

        // The focused images will start as transparent and disabled
	    for ( int i = 0; i < this.focusedSprites.Length; ++i )
        {
		    this.focusedSprites[i].alpha = 0.0f;
		    this.focusedSprites[i].enabled = false;
        }

        // The base class runs last because its InitControl calls PlaceImages, which needs the
        // arrays filled above.
        base.InitControl();
	}
	
	protected override void PlaceImages()
	{
		// Update the time focusing the icon
		float delta = Time.deltaTime;
		this.timeFocusingIcon += delta;
		// Runs inside PlaceImages, which the base class also calls from InitControl, so that call
		// adds one extra frame of time.
		if ( this.timeFocusingIcon > this.glowingPeriod )
		{
			this.timeFocusingIcon -= this.glowingPeriod;
		}

		// Calculate the focused icons alpha. It will be 0 before half the period and then go back
		// to 0 after the other half
		float halfPeriod = 0.5f * this.glowingPeriod;
		// Same triangle wave as the pulse: 0 at the start of the period, maxGlowingImageAlpha at
		// the half, 0 again at the end.
		float actuallyUsedAlpha = this.timeFocusingIcon > halfPeriod ? 1.0f - ((this.timeFocusingIcon - halfPeriod) / halfPeriod) : 
											    this.timeFocusingIcon / halfPeriod;
		float finalFocusedAlpha = actuallyUsedAlpha * this.maxGlowingImageAlpha;
        
        // Same as superclass with a few changes
        for (int i = 0; i < this.images.Length; ++i)
        {
            // Distance of the image from the selected one (defining buckets of elements to each side)
            float distanceFromCenter = i - this.selectionPointer;
            // The bucket for each image will be widening its offset to be placed. The closer to the center we are the bigger the offset
            // what means we will have one really big separations, next smaller... while the ones really far will only be separated by some pixels
            float distanceFromCenterValueAbs = Mathf.Abs(distanceFromCenter);
            // Capped interpolator from the images near the center
            float horizPointerInterpolator = Mathf.Min(1.0f, distanceFromCenterValueAbs);   // 0 when it's a selected elem, 1 when it's at the second level separation, from 1 to go it'll always be 1
            float positionOffset = 0.0f;
            if ( distanceFromCenterValueAbs > 1.0f )
            { 
                // Mins only have the near offset, already taken into account in the minInterpolator, while the others take into
                // account how far they are from the mins
                positionOffset = Mathf.Sign(distanceFromCenter) * (this.offsetToNearElems + this.offsetToFarElems * (distanceFromCenterValueAbs - 1.0f));
            }
            else
            {
                // Mins get just a multiple of their distance so the min ranges from 0 at the center to 1 at each side
                positionOffset = this.offsetToNearElems * distanceFromCenter;
            }

			// NOTE
			// We are not moving on z
			// We can't use default image size as x scale!
			float zOffset = 0.0f;

			// Apply the transformations to the images. Y knows nothing, we moved back elements to avoid exposing the label on the back
            this.images[i].transform.localPosition = new Vector3(positionOffset, this.spriteYs[i], zOffset);

            // Turn from 6 o'clock to 7 o'clock and  4 o'clock for the hidden images
            float distancedFromPointerClampedToOne = Mathf.Clamp(distanceFromCenter, -1.0f, 1.0f);
            float angleOrientation = distancedFromPointerClampedToOne * this.angleNonSelectedElems;
            this.images[i].transform.localEulerAngles = new Vector3(0.0f, angleOrientation, 0.0f);

            // ... and make them look smaller and less bright, and transparent (i.e. looking like an exit)
            float imgScale = Mathf.Lerp(1.0f, this.scaleNonSelectedElems, horizPointerInterpolator);
			this.images[i].transform.localScale = imgScale * this.spriteSizes[i];

            // Render the selected on top so they don't look transparent (they shouldn't as we applied the alpha to the center image)
            this.images[i].depth = 10 - Mathf.RoundToInt(distanceFromCenterValueAbs);

            // Calculate alpha
            float currAlpha = Mathf.Pow(this.alphaMultiplier, distanceFromCenterValueAbs); // Exponent = distance from center
			// Hide it if it's too transparent
			if ( currAlpha < this.maxAlphaToHideElem )
			{
				currAlpha = 0.0f;
				this.images[i].enabled = false;
			}
			else
			{
				this.images[i].enabled = true;
			}

        	// Apply the colors. Otherwise it'll look transparent. Dim it for locked elements
			Color currColor;
            if (this.IsElemLocked(i))
            {
                // Darker for locked ones
				currColor = new Color(0.5f, 0.5f, 0.5f, currAlpha);
            }
            else
            {
				currColor = new Color(1.0f, 1.0f, 1.0f, currAlpha);
            }
			this.images[i].color = currColor;

            // If we have background sprites we must update them as well
            if (this.backgroundSprites != null)
            {
                this.backgroundSprites[i].color = this.images[i].color;
                Vector3 bgrLocalPos = this.images[i].transform.localPosition;
                bgrLocalPos.y = 0.0f;
                this.backgroundSprites[i].transform.localPosition = bgrLocalPos + imgScale * this.itemBackgroundOffset;
                this.backgroundSprites[i].transform.localScale = imgScale * this.itemBackgroundSize;
            }

			// We do the same for the labels (except for background elements, as there are no string backgrounds to show)
			this.labels[i].transform.localScale = new Vector3(imgScale * this.fontSize, imgScale * this.fontSize, 1.0f);
			// Y and Z movements may be weird, but in case positions were not taken care of use last frame versions
            this.labels[i].transform.localPosition = new Vector3(positionOffset, imgScale * this.labelsY, zOffset);
			this.labels[i].depth = 10 - Mathf.RoundToInt(distanceFromCenterValueAbs);
			this.labels[i].color = currColor;	// We shouldn't use the focused image alpha

			// Handle the focused images position scale and transparency. At least scaling all of them to the same scale as
			// the normal images
			if ( i != this.SelectedItem )
			{
				this.focusedSprites[i].alpha = 0.0f;
				this.focusedSprites[i].enabled = false;
			}
			else
			{
				this.focusedSprites[i].alpha = finalFocusedAlpha;
				this.focusedSprites[i].enabled = true;
			}
        }
	}

	public override void SelectNext( bool playSound )
	{
		base.SelectNext( playSound );
		// Restarting the glow timer makes each newly selected item fade in from zero.
		this.timeFocusingIcon = 0.0f;
	}

	public override void SelectPrev( bool playSound )
	{
		base.SelectPrev( playSound );
		this.timeFocusingIcon = 0.0f;
	}
}
