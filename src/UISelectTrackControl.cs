using UnityEngine;

/// <summary>
/// Variant of the select from list control: it keeps all the images on the same depth and doesn't update
/// background sprites
/// </summary>
public class UISelectTrackControl : UISelectFromListControl {

	/// <summary>
	/// No background sprites are updated here, so any that InitControl creates stay where they were
	/// first placed.
	/// </summary>
	protected override void PlaceImages()
	{
		// Similar to superclass
		for ( int i = 0; i < this.images.Length; ++i )
		{
			// Distance of the image from the selected one (defining buckets of elements to each side)
			float distanceFromCenter = i - this.selectionPointer;
			// The bucket for each image will be widening its offset to be placed. The closer to the center we are the bigger the offset
			// what means we will have one really big separations, next smaller... while the ones really far will only be separated by some pixels
			float distanceFromCenterValueAbs = Mathf.Abs( distanceFromCenter );
			// Capped interpolator from the images near the center
			float horizPointerInterpolator = Mathf.Min( 1.0f, distanceFromCenterValueAbs );	// 0 when it's a selected elem, 1 when it's at the second level separation, from 1 to go it'll always be 1
			float positionOffset = 0.0f;
			if ( distanceFromCenterValueAbs > 1.0f )
			{ 
				// Mins only have the near offset, already taken into account in the minInterpolator, while the others take into
				// account how far they are from the mins
				positionOffset = Mathf.Sign( distanceFromCenter ) * ( this.offsetToNearElems + this.offsetToFarElems * ( distanceFromCenterValueAbs - 1 )  );
			}
			else
			{
				// Mins get just a multiple of their distance so the min ranges from 0 at the center to 1 at each side
				positionOffset = this.offsetToNearElems * distanceFromCenter;
			}
			
			// All elems stay on the same depth
			float zOffset = 0.0f;
			
			// Apply the transformations to the images
			this.images[i].transform.localPosition = new Vector3( positionOffset, 0.0f, zOffset );
			
			// Turn from 6 o'clock to 7 o'clock and  4 o'clock for the hidden images
			float distancedFromPointerClampedToOne = Mathf.Clamp( distanceFromCenter, -1.0f, 1.0f );
			float angleOrientation = distancedFromPointerClampedToOne * this.angleNonSelectedElems;
			this.images[i].transform.localEulerAngles = new Vector3( 0.0f, angleOrientation, 0.0f );
			
			// ... and make them look smaller and less bright, and transparent (i.e. looking like an exit)
			float imgScale = Mathf.Lerp( 1.0f, this.scaleNonSelectedElems, horizPointerInterpolator );
			// Every image uses the first image's scale, so all track images are expected to share
			// one size.
			this.images[i].transform.localScale = imgScale * this.defaultImgSize;
			
			// Render the selected on top so they don't look transparent (they shouldn't as we applied the alpha to the center image)
			this.images[i].depth = 10 - Mathf.RoundToInt( distanceFromCenterValueAbs );
			
			// Calculate alpha and apply it
			float currAlpha = Mathf.Lerp( 1.0f, this.alphaNonSelectedElems, horizPointerInterpolator );
			if ( this.IsElemLocked( i ) )
			{
				// Darker for locked ones
				this.images[i].color = new Color( 0.5f, 0.5f, 0.5f, currAlpha );
			}
			else
			{
				this.images[i].color = new Color( 1.0f, 1.0f, 1.0f, currAlpha );
			}
		}
	}
}
