using UnityEngine;

/// <summary>
/// This control is used to keep the game progress bar. It has to be an UISlider with a label. It will use a linear
/// interpolation to increase the progress. Get the reference in the OnInit
/// of the screen and there update it to show the updated progress
/// </summary>
public class UIStatBarController : MonoBehaviour
{
    private float currValue;
	private float targetValue;	// Used when we are increasing the value using an interpolator
	private bool updateLabel;	// Whether the label must show the current value
    public UISlider bar;	// The progress bar
    public UILabel label;	// The label showing the progress
	private TimedFloatInterpolator interpolator = new TimedFloatInterpolator( InterpolationType.Linear );	// To interpolate the progress
    /// <summary>
    /// The bar shows currValue / 1000, so a value of 250 fills a quarter of the slider.
    /// </summary>
    public const float MaxBarValue = 1000.0f;	// Maximum value for the progress bar

	// Property: getting the value
	public float Value 
	{
		get { return this.currValue; }
	}

	public string LabelText
	{
		get { return this.label.text; }
		set { this.label.text = value; }
	}

    // Use this for initialization
    void Start()
    {
		DebugUtils.Assert( this.bar != null && this.label != null, "You can't have null values in either!" );
    }

	// Update is called once per frame
	void Update () 
	{
		// Nothing updates while no interpolation runs, so the Force methods must refresh the bar
		// themselves.
		if ( this.interpolator.Active )
		{
			float delta = Time.deltaTime;
			this.currValue = this.interpolator.Update( delta );
			if ( this.interpolator.Finished )
			{
				// Snaps to the exact target once finished, so the bar does not stop just short of
				// it.
				this.currValue = this.targetValue;
			}
			this.UpdateProgress();
		}
	}

	// Change to a target value over a time using a default linear interpolation
	public void ChangeBarValue( float targetVal, float timeToReach, bool mustUpdateLabel )
	{
		this.targetValue = targetVal;
		this.updateLabel = mustUpdateLabel;
		// Starts from the current value, so a change made mid-animation continues from where the
		// bar is.
		this.interpolator.Init( this.currValue, targetVal, timeToReach );
	}

	// Change the bar to a target value no matter what. This will be used for when a block falls and the new
	// value is known so we don' need to interpolate anything there, it's just immediate
	public void ForceChangeValue( float newValue, bool mustUpdateLabel )
	{
		this.currValue = newValue;
		this.targetValue = newValue;
		this.interpolator.ForceFinish();
		this.updateLabel = mustUpdateLabel;
		this.UpdateProgress();
	}

	// Change the label no matter whether we are finished or not and no matter what the original property was
	public void ForceChangeValue( float newValue, string labelInfo )
	{
		this.currValue = newValue;
		this.targetValue = newValue;
		this.interpolator.ForceFinish();
		this.updateLabel = false;
		this.UpdateProgress();
		// Set after UpdateProgress so the given text is not replaced by a number; updateLabel is
		// false so Update leaves it alone.
		this.label.text = labelInfo;
	}

	//  Update the progress to be reflected in the bar and the label
	void UpdateProgress()
    {
        float barValue = this.currValue / UIStatBarController.MaxBarValue;
        this.bar.sliderValue = barValue;
		if ( this.updateLabel )
		{
        	this.label.text = this.ValueToString( this.currValue );
		}
    }

    //  Helper to get the string representation of a value
    string ValueToString( float value )
    {
        // Reads currValue rather than the parameter; negative values are shown as 0 and fractions
        // are cut off, so 12.9 shows as 12.
        int intValue = (int)this.currValue;
        intValue = Mathf.Max( 0, intValue );
        return intValue.ToString();
    }
}
