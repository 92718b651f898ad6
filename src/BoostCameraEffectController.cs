/*
 * Widens the camera's field of view while the followed car boosts. The car's boost events move a
 * four-state machine, and Update eases the field of view between the normal value and the boosted
 * value.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BoostCameraEffectController : MonoBehaviour
{
	public enum State
	{
		Disabled,
		FadingIn,
		FullEffect,
		FadingOut
	}

	private State state = State.Disabled;
	public State EffectsState { get { return state; } }

	public bool Enabled { get { return state != State.Disabled; } }

	Car		car;
	private TimedFloatInterpolator fovInterpolator
		= new TimedFloatInterpolator(InterpolationType.Quadratic2);

	private float normalFoV;
	private float fov;

	public float transitionTime = 0.25f;
	public float extraFoV = 15.0f;

	/// <summary>
	/// Reads the car from whichever camera component holds a target. If both are present, the
	/// top-down camera's car replaces the third-person one. The base field of view is captured
	/// here, so the camera must already have its normal value at Start.
	/// </summary>
	void Start() {
		normalFoV = camera.fieldOfView;
		fov = normalFoV;
		
		ThirdPersonCamera tpCam		= GetComponent<ThirdPersonCamera>();
		TopDownCamera	  tdCam		= GetComponent<TopDownCamera>();

		if(tpCam != null && tpCam.target != null) {
			car		= tpCam.target.GetComponent<Car>();
		}

		if(tdCam != null && tdCam.target != null) {
			car		= tdCam.target.GetComponent<Car>();
		}

		if(car != null) {
			car.BoostTriggered += OnBoostTriggered;
			car.BoostFinished  += OnBoostFinished;
		} else {
			Debug.LogWarning("The boost camera effect is on a camera that doesn't have a valid target!");
		}
	}

	void Update () {
		float dt = Time.deltaTime;
		UpdateState(dt);
	}

	/// <summary>
	/// Unsubscribes from the car's events so it does not keep calling this component after it is
	/// destroyed.
	/// </summary>
	void OnDestroy() {
		if(car != null) {
			car.BoostTriggered -= OnBoostTriggered;
			car.BoostFinished -= OnBoostFinished;
		}
		car = null;
	}

	/// <summary>
	/// Only the fade states change fov. At the end of a fade, fov is snapped to the exact target so
	/// leftover interpolation error does not remain. FullEffect and Disabled keep writing the last
	/// fov.
	/// </summary>
	void UpdateState (float dt) {
		switch(state) {
		case State.Disabled:
			return;
			
		case State.FadingIn:
			fov	= fovInterpolator.Update(dt);
			if(fovInterpolator.Finished) {
				state	= State.FullEffect;
				fov		= normalFoV + extraFoV;
			}
			break;
			
		case State.FadingOut:
			fov	= fovInterpolator.Update(dt);
			if(fovInterpolator.Finished) {
				state	= State.Disabled;
				fov		= normalFoV;
			}
			break;

		case State.FullEffect:
			break;

		default:
			DebugUtils.Assert(false, "Unknown boost effect state: " + state);
			break;
		}

		camera.fieldOfView = fov;
	}

	public void OnBoostTriggered(Car car) {
		state = State.FadingIn;
		
		// Starts from the camera's current field of view, so a boost that begins during a fade-out
		// continues smoothly from where it is.
		fovInterpolator.Init(camera.fieldOfView, normalFoV + extraFoV, transitionTime);
	}

	public void OnBoostFinished(Car car) {
		state = State.FadingOut;

		fovInterpolator.Init(camera.fieldOfView, normalFoV, transitionTime);
	}
}
