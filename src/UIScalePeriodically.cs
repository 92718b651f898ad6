using UnityEngine;

/// <summary>
/// This script scales a list of objects periodically. The objects scaling must be controlled using Vector3 to be applied to
/// any component. However the objects can only be Transforms for the scales. Usually one can scale a label use its core size
/// and multiple. However in NGUI using labels one can't certainly use this, they need to scale the labels using their Transform
/// component
/// </summary>
public class UIScalePeriodically : MonoBehaviour 
{
    public bool useFixedDeltaTime;	// Use Time.fixedDeltaTime instead of Time.deltaTime
    public  Transform[] scaleTargets = new Transform[0];	// Targets to animate the buttons
    public Vector3 maxScale = new Vector3( 1.2f, 1.2f, 1.2f );	// Maximum scale for this object's highlight
    public float period = 1.0f;	// Period between highlight scaling
	
	/// <summary>
	/// Base scales captured once in Init, parallel to scaleTargets; entries must stay in the same
	/// order and length.
	/// </summary>
	private Vector3[] scales;
    private bool initialized = false;
    private bool stated = false;
    private bool highlighted = false;
    private float timer = 0;

    private void Start()
    {
        if (!initialized)
        {
            Init();
        }
        this.stated = true;
    }

    private void OnEnable()
    {
		// Only re-checks the hover state when already highlighted on disable, so a re-enabled
		// widget picks up or drops the pulse.
		if ( this.stated && this.highlighted )
        {
            OnHover(UICamera.IsHighlighted(this.gameObject));
        }
    }

    private void OnDisable()
    {
        // Restores the captured base scales so a widget disabled mid-pulse does not stay enlarged.
        if (this.scaleTargets != null && this.scaleTargets.Length > 0 && this.initialized)
        {
            for (int i = 0; i < scaleTargets.Length; ++i)
            {
                this.scaleTargets[i].localScale = this.scales[i];
            }
            
        }
    }

	void Update()
    {
        if (this.highlighted)
        {
            float dt = this.useFixedDeltaTime ? Time.fixedDeltaTime : Time.deltaTime;
            this.timer += dt;
            // Subtracting rather than zeroing keeps the phase when a frame overshoots the period.
            if (this.timer > this.period)
            {
                this.timer -= this.period;
            }

            float halfPeriod = this.period * 0.5f;
            // Triangle wave over one period: with period 1, timer 0.25 gives 0.5, timer 0.5 gives
            // 1 (full maxScale), timer 0.75 gives 0.5 again.
            float lerpValue = (this.timer > halfPeriod ? 1.0f - ((timer - halfPeriod) / halfPeriod) : this.timer / halfPeriod);
            Vector3 scaleToApply = Vector3.Lerp( new Vector3( 1.0f, 1.0f, 1.0f ), this.maxScale, lerpValue );
            for (int i = 0; i < scaleTargets.Length; ++i)
            {
                // Multiplies the scale captured in Init, so targets keep their own base size and
                // only pulse relative to it.
                this.scaleTargets[i].localScale = new Vector3(this.scales[i].x * scaleToApply.x, this.scales[i].y * scaleToApply.y, this.scales[i].z * scaleToApply.z);
            }
        }
    }

    /// <summary>
    /// Sets initialized even when there are no targets; scales then stays null and callers check
    /// for that.
    /// </summary>
    private void Init()
    {
        this.initialized = true;
        if (this.scaleTargets != null && this.scaleTargets.Length > 0)
        {
            this.scales = new Vector3[this.scaleTargets.Length];
            for (int i = 0; i < scales.Length; ++i)
            {
                this.scales[i] = this.scaleTargets[i].localScale;
            }
        }

    }

	/// <summary>
	/// Ignored while the component is disabled; a change of focus restarts the pulse from base
	/// scale.
	/// </summary>
	public void FocusWidget( bool focus )
    {
        if (this.enabled)
        {
            if (!this.initialized)
            {
                Init();
            }
            // Re-sending the same focus value does nothing, so repeated hover events do not reset
            // the timer.
            if (this.highlighted != focus)
            {
                this.highlighted = focus;
                this.timer = 0;
                for (int i = 0; this.scales != null && i < scales.Length; ++i)
                {
                    this.scaleTargets[i].localScale = this.scales[i];
                }
            }
        }
    }

    private void OnHover(bool isOver)
    {
        this.FocusWidget(isOver);
    }

}
