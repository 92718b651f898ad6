/*
 * Enlarges a set of transforms while the widget is hovered and shrinks them back when it is not.
 * Init records each target's original scale, and hover or enable calls FocusWidget to start a
 * fade. Update advances that fade as a 0-to-1 fraction of fadeTime, scaling every target between
 * its original size and its original size times focusedScale.
 */
using UnityEngine;

public class UIScaleInOut : MonoBehaviour
{
	// Sub-objects
    public Transform[] scaleTargets = new Transform[0];
	
	// Size
	public Vector3 focusedScale = new Vector3(1.2f, 1.2f, 1.2f);

	// Fading
	public float fadeTime = 0.25f;
	public bool useFixedDeltaTime = false;
	
	// Scales
	private Vector3[] scales;
    
	// Runtime Init
	private bool initialized = false;
    
	// Fading 
	private enum State
	{
		NotFocused,
		FadingIn,
		Focused,
		FadingOut
	}
	
	// State
	private State state = State.NotFocused;
	private float timer = 0.0f;
	
	// Use this for initialization
	private void Start()
	{
		if (!initialized)
		{
			Init();
		}
	}

	private void OnEnable()
    {
        // Matches the focus to the current hover state when the widget is re-enabled.
        OnHover(UICamera.IsHighlighted(gameObject));
    }

	private void OnDisable()
	{
		// Make sure scale is restored
		if (scaleTargets != null && scaleTargets.Length > 0 && initialized)
		{
			// Restoring the recorded scales means a disable in the middle of a fade leaves no
			// target enlarged.
			for (int i = 0; i < scaleTargets.Length; ++i)
			{
				scaleTargets[i].localScale = scales[i];	
			}
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// Fading in
		float dt = useFixedDeltaTime ? Time.fixedDeltaTime : Time.deltaTime;
		switch (state)
		{
		case State.FadingIn:
            timer += dt;
			float tFadingIn = timer/fadeTime;
			if (tFadingIn >= 1f)
			{
				state = State.Focused;
				tFadingIn = 1f;
			}
			ScaleTargets(tFadingIn);
            break;
			
		case State.FadingOut:			
			// Fading out counts the same timer down from fadeTime: e.g. with 0.25 and dt 0.1, t
			// goes 0.6, then 0.2, then below 0, which ends in NotFocused.
			timer -= dt;
			float tFadingOut = timer/fadeTime;
			if (tFadingOut <= 0f)
			{
				state = State.NotFocused;
				tFadingOut = 0f;
			}
			ScaleTargets(tFadingOut);
			break;
		}
    }

	// Get the initial scale
	private void Init()
	{
		initialized = true;
		
		if (scaleTargets != null && scaleTargets.Length > 0)
		{
			scales = new Vector3[scaleTargets.Length];
			for (int i = 0; i < scales.Length; ++i)
			{
				scales[i] = scaleTargets[i].localScale;
			}
		}
	}
	
	public void FocusWidget(bool focus)
	{
		if (enabled)
		{		
			if (!initialized)
			{
				Init();
			}

			// A new fade starts from its far end, so switching in the middle of a fade first snaps
			// the targets to their original or full focused scale.
			if (focus && state != State.Focused && state != State.FadingIn)
			{
				state = State.FadingIn;
				timer = 0f;
				ScaleTargets(0f);
			}
			else if (!focus && state != State.NotFocused && state != State.FadingOut)
			{
				state = State.FadingOut;
				timer = fadeTime;
				ScaleTargets(1f);
			}
		}
	}
	
	private void ScaleTargets(float t)
	{
		// For example, t of 0.5 with focusedScale 1.2 gives a factor of 1.1 on each axis, applied
		// to the recorded scale.
		Vector3 factor = Vector3.Lerp(Vector3.one, focusedScale, t);
		for (int i = 0; i < scaleTargets.Length; ++i)
		{
			scaleTargets[i].localScale = new Vector3(scales[i].x * factor.x, scales[i].y * factor.y, scales[i].z * factor.z);
		}
	}
	
	void OnHover(bool isOver)
	{
		FocusWidget(isOver);
	}
}
