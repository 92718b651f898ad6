/*
 * Shakes the camera after the followed car hits something. A collision sets a strength from the
 * squared impact speed, and LateUpdate moves the camera by a random offset. The shake stays at
 * full strength for fullForceDuration, then fades to zero over fadeDuration.
 */
using UnityEngine;

public class CrashCameraRumbling : MonoBehaviour
{
	public float crashSpeedStrengthFactor = 0.05f;
	public float maxDistFromCenter = 1.0f;
	public float fullForceDuration = 0.25f;
	public float fadeDuration = 0.2f;
	public float minTimeBetweenShakes = 0.01f; // Just so we don't have an insanely high framerate

	private bool rumbling = false;
	private float timer = 0.0f;
	private float crashStrength = 0;
	private float shakesTimer = 0.0f;
	private int wheelsLayer = 14;

	private Vector2 offset = Vector2.zero;

	private TopDownCamera topDownBehaviour;



	void Start () {
		Car car = null;
		TopDownCamera tdCam = GetComponent<TopDownCamera>();
		ThirdPersonCamera tpCam = GetComponent<ThirdPersonCamera>();

		// Prefers the top-down camera's car. The third-person target is used only when no car was
		// found there.
		if(tdCam != null && tdCam.target != null) {
			car = tdCam.target.GetComponent<Car>();
		}

		if(tpCam != null && tpCam.target != null && car == null) {
			car = tpCam.Target.GetComponent<Car>();
		}

		if(car != null) {
			car.CollisionEnter += OnColEnter;
		}

		wheelsLayer = LayerMask.NameToLayer("Wheels");
	}

	void LateUpdate () {
		if(rumbling) {
			timer += Time.deltaTime;
			shakesTimer += Time.deltaTime;

			// Example with the defaults: at timer 0.35, the fade is (0.35-0.25)/0.2 = 0.5, so the
			// multiplier is 0.5. Once it reaches 0, the shake stops and resets.
			float strenghtMul = 1.0f;
			if(timer > fullForceDuration) {
				strenghtMul = 1.0f - Mathf.Clamp01((timer - fullForceDuration)/fadeDuration);
			}

			if(shakesTimer >= minTimeBetweenShakes) {
				ApplyRumbling(strenghtMul);
				shakesTimer = 0.0f;
			}

			transform.localPosition += new Vector3(offset.x, 0, offset.y);

			if(strenghtMul == 0) {
				offset = Vector2.zero;
				rumbling = false;
				timer = 0.0f;
			}
		}
	}

	/// <summary>
	/// The random step scales with crashStrength twice, because maxOffset already includes it. With
	/// crashStrength 0.5, a step is at most 0.25. The total offset is then clamped to a radius of
	/// maxOffset.
	/// </summary>
	void ApplyRumbling (float strength) {
		float maxOffset = maxDistFromCenter * strength * crashStrength;
		Vector2 off = Random.insideUnitCircle;
		off *= crashStrength * maxOffset;
		offset += off;

		float mag = offset.magnitude;
		if(mag > maxOffset) {
			offset *= maxOffset/mag;
		}
	}

	/// <summary>
	/// Collisions whose every contact involves the wheel layer are ignored.
	/// </summary>
	public void OnColEnter(Collision col) {
		// Stop making the rumbling when hitting a wheel
		int count = 0;
		foreach(ContactPoint cp in col.contacts) {
			if(cp.thisCollider.gameObject.layer != wheelsLayer &&
			    cp.otherCollider.gameObject.layer != wheelsLayer) {
				count += 1;
			}
		}
		if(count == 0) {
			return;
		}

		rumbling = true;
		timer = 0;

		// Squares the factor to match the squared speed. With factor 0.05, a speed of 10 gives
		// 100*0.0025 = 0.25, and speeds of 20 or more give the cap of 1.
		float sqrMag = col.relativeVelocity.sqrMagnitude;
		float factor = crashSpeedStrengthFactor * crashSpeedStrengthFactor;
		crashStrength = Mathf.Min(1, sqrMag * factor);
	}
}
