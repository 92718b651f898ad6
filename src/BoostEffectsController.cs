/*
 * Drives a car's boost visuals through a three-state machine. The car's BoostTriggered and
 * BoostFinished events start and stop particle, exhaust and trail effects. While the boost is
 * enabled, Update scales trail length and toggles per-wheel fire skidmarks by ground speed. After
 * a stop it waits timeToDissipateEffects before deactivating the effects. Start converts the km/h
 * settings, spawns exhaust and fire-trail instances and leaves everything disabled, and
 * PlayExhaustFlame reuses the dissipate timer for a short flame when no boost is running.
 */
using UnityEngine;

public class BoostEffectsController : MonoBehaviour {

	/// <summary>
	/// Longest trail duration in seconds, reached at or above speedForMaxTrail.
	/// </summary>
	public const float DefaultTrailTime = 0.5f;

	public Car car;
	public ParticleSystem[] particleSystems;
	public GameObject exhaustEffectPrefab;
	public Transform[] exhaustEffectTranforms;

	public Color boostColor = new Color(0.7f, 0.9f, 1.0f, 1.0f);
	public float timeToDissipateEffects = 1.0f;

	public GameObject fireTrailFX;
	public float speedForNoTrailKmh = 50.0f;
	public float speedForMaxTrailKmh = 100.0f;
	public float minSpeedToShowFireSkidmarksKmh = 100.0f;

	/// <summary>
	/// Disabled means objects are inactive and Update does nothing; Enabled runs the speed-driven
	/// updates; WaitingToDissipate counts toward deactivation after emitters stop.
	/// </summary>
	public enum State
	{
		Disabled,
		Enabled,
		WaitingToDissipate
	}
	private State state;
	private float timer;

	private float speedForNoTrail;
	private float speedForMaxTrail;
	internal float minSpeedToShowFireSkidmarks;
	private TrailEffect[] trailEffects;
	private ExhaustFireFX[] exhaustEffects;
	private ParticleSystem[] fireTrailEffects;

	void Start() {
		speedForNoTrail = Utils.KmhToMs(speedForNoTrailKmh);
		speedForMaxTrail = Utils.KmhToMs(speedForMaxTrailKmh);
		minSpeedToShowFireSkidmarks = Utils.KmhToMs(minSpeedToShowFireSkidmarksKmh);

		// The true argument includes inactive children, which matters because DisableEffects
		// deactivates these objects.
		trailEffects = GetComponentsInChildren<TrailEffect>(true);

		// Create exhaust effects
		if (exhaustEffectTranforms != null && exhaustEffectPrefab != null) {
			for (int i = 0; i < exhaustEffectTranforms.Length; i++) {
				var exhaustEffect = Instantiate(exhaustEffectPrefab) as GameObject;
				exhaustEffect.transform.parent = exhaustEffectTranforms[i];
				exhaustEffect.transform.localPosition = new Vector3(0, 0, 0);
				exhaustEffect.transform.localRotation = Quaternion.identity;
				exhaustEffect.transform.localScale = new Vector3(1, 1, 1);
			}
			// Collects every ExhaustFireFX under this object, inactive ones included, which picks
			// up the new instances when the mount points lie beneath it.
			exhaustEffects = GetComponentsInChildren<ExhaustFireFX>(true);
		} else {
			exhaustEffects = new ExhaustFireFX[0];
		}

		// Notification
		if (particleSystems == null) {
			particleSystems = new ParticleSystem[0];
		}
		// When car is unassigned, transform.parent must exist for this lookup.
		if (car == null)
			car = transform.parent.GetComponent<Car>();
		if (car != null) {
			car.BoostTriggered += OnStartBoost;
			car.BoostFinished += OnStopBoost;
		}

		if (fireTrailFX != null) {
			fireTrailEffects = new ParticleSystem[car.wheels.Length];
			for(int i=0; i<fireTrailEffects.Length; i++) {
				float radius = car.wheels[i].steerWheel ? car.frontWheelRadius : car.rearWheelRadius;
				// Places the effect at the bottom of the wheel graphic, 0.02 above the tire's
				// lowest point.
				Vector3 pos = car.wheels[i].wheelGraphic.position - new Vector3(0.0f, radius - 0.02f, 0.0f);
				var go = Instantiate(fireTrailFX, pos, car.wheels[i].wheelGraphic.rotation) as GameObject;
				go.transform.parent = transform;
				fireTrailEffects[i] = go.GetComponentInChildren<ParticleSystem>();
				// Starts stopped, so skidmarks appear only when UpdateEnabled turns them on.
				fireTrailEffects[i].Stop();
			}
		} else {
			fireTrailEffects = new ParticleSystem[0];
		}

		// Stopping first halts the emitters; DisableEffects then deactivates them and leaves the
		// state as Disabled.
		StopEffects();
		DisableEffects();
	}

	void OnDestroy() {
		if (car != null) {
			car.BoostTriggered -= OnStartBoost;
			car.BoostFinished -= OnStopBoost;
		}
	}

	void Update() {
		float dt = Time.deltaTime;
		switch(state) {
		case State.WaitingToDissipate:
			UpdateWaitingToDissipate(dt);
			break;
		case State.Enabled:
			UpdateEnabled(dt);
			break;
		}
	}


	private void StartEffects() {
		for(int i=0; i<particleSystems.Length; i++) {
			particleSystems[i].gameObject.SetActive(true);
			particleSystems[i].Play();
		}
		for (int i = 0; i < exhaustEffects.Length; i++) {
			exhaustEffects[i].gameObject.SetActive(true);
			exhaustEffects[i].Play(boostColor);
		}
		for (int i = 0; i < trailEffects.Length; i++) {
			trailEffects[i].gameObject.SetActive(true);
			trailEffects[i].Play();
		}
		state = State.Enabled;
		timer = 0.0f;
	}

	private void StopEffects() {
		for(int i=0; i<particleSystems.Length; i++) {
			particleSystems[i].Stop();
		}
		for (int i = 0; i < exhaustEffects.Length; i++) {
			exhaustEffects[i].Stop();
		}
		for (int i = 0; i < trailEffects.Length; i++) {
			trailEffects[i].Stop();
		}
		state = State.WaitingToDissipate;
		timer = 0.0f;
	}

	private void DisableEffects() {
		state = State.Disabled;
		for(int i=0; i<particleSystems.Length; i++) {
			particleSystems[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < exhaustEffects.Length; i++) {
			exhaustEffects[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < trailEffects.Length; i++) {
			trailEffects[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Ignored while a boost is running, so a standalone flame never interrupts boost effects.
	/// </summary>
	public void PlayExhaustFlame(float time, Color color) {
		if (state == State.Enabled)
			return;
		state = State.WaitingToDissipate;
		// Pre-advances the timer so deactivation comes time + 0.1 s later; with the default 1.0
		// and time 0.3, timer starts at 0.6 and reaches 1.0 after 0.4 s.
		timer = timeToDissipateEffects - (time+0.1f);
		for (int i = 0; i < exhaustEffects.Length; i++) {
			exhaustEffects[i].gameObject.SetActive(true);
			exhaustEffects[i].TintColor = color;
			exhaustEffects[i].Play(time);
		}
	}

	private void UpdateWaitingToDissipate(float dt) {
		timer += dt;
		float t = Mathf.Clamp01(timer / timeToDissipateEffects);
		// Clamp01 holds t at exactly 1 once timer reaches timeToDissipateEffects, for example 1 s
		// after StopEffects with the default.
		if (t == 1.0f) {
			DisableEffects();
		}
		// stop fire skidmarks as well
		for(int i=0; i<fireTrailEffects.Length; i++) {
			fireTrailEffects[i].Stop();
		}
	}

	private void UpdateEnabled(float dt) {
		float speed = car.groundSpeed;

		// A speed halfway between the two thresholds gives status 0.5 and a trail duration of 0.25
		// s; at or below speedForNoTrail the duration is zero.
		float status = Mathf.Clamp01((speed-speedForNoTrail)/(speedForMaxTrail-speedForNoTrail));
		for(int i=0; i<trailEffects.Length; i++) {
			trailEffects[i].duration = status * DefaultTrailTime;
		}

		bool showFireSkidmarks = speed > minSpeedToShowFireSkidmarks;
		for(int i=0; i<fireTrailEffects.Length; i++) {
			// Fire trail indices match car.wheels from Start, so a wheel's trail burns only while
			// that wheel is grounded.
			bool shouldPlay = showFireSkidmarks && car.wheels[i].collider.IsGrounded;
			// Checking isPlaying avoids restarting an already running system every frame.
			if(!fireTrailEffects[i].isPlaying && shouldPlay) {
				fireTrailEffects[i].Play();
			} else if(fireTrailEffects[i].isPlaying && !shouldPlay) {
				fireTrailEffects[i].Stop();
			}
		}
	}

	/// <summary>
	/// The car argument is unused; both handlers act on this controller's own effects.
	/// </summary>
	public void OnStartBoost(Car car) {
		StartEffects();
	}

	public void OnStopBoost(Car car) {
		StopEffects();
	}

}
