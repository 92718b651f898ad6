/*
 * Runs a mine placed on the track. It lasts up to timeToDisappear seconds. When a car other than
 * its owner enters the trigger, it explodes once: it pushes every race player within range, plays
 * its effects and sound, and raises MineExplodedEvent. After that it hides its renderer and lives
 * timeToDestroyAfterExplosion more seconds. One timer serves both phases and is reset to zero at
 * the explosion.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Mine : BasePowerUpObject {
	
	public AudioClip explosionSound ;
	public ParticleSystem explosionFX;
	
	RaceManager raceManager;
	
	float timer;
	
	/// <summary>
	/// Set once, at the explosion. It makes later triggers return early and switches Update to the
	/// post-explosion countdown.
	/// </summary>
	bool explosionTriggered;
	
	public float timeToDisappear = 30.0f;
	public float maxEffectRadius = 10.0f;
	public float noEffectRadius = 15.0f;
	public float explosionForce = 15.0f;
	public float minStrengthToApplyAngularVel = 0.75f;
	public float explosionAngularImpulse = 6.0f;
	public float slipperyCoefForExplosionCar = 0.25f;
	public float explosionEffectDuration = 0.5f;
	public float timeToStartReducingExplosionForce = 0.25f;
	public float timeToDestroyAfterExplosion = 2.0f;
	public float explosionSoundVolume = 1.0f;
	
	public override PowerUpType Type
	{
		get { return PowerUpType.Mine; }
	}
	
	public event MineExplodedDelegate MineExplodedEvent;
	
	void Start() {
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		
		timer = 0.0f;
		
		if (explosionSound != null) {
			// Adds an AudioSource when none exists so the later audio.Play has a source to use.
			// The source is set not to play on awake and not to loop.
			if (audio == null) {
				gameObject.AddComponent<AudioSource>();
			}
			
			audio.clip = explosionSound;
			audio.volume = explosionSoundVolume;
			audio.playOnAwake = false;
			audio.loop = false;
		}
	}

	void Update () {
		bool shouldDeleteItself = false;
		
		if (!explosionTriggered) {
			timer += Time.deltaTime;
			shouldDeleteItself = timer > timeToDisappear;
		}
		else {
			// Same timer as before, but measured against the post-explosion delay, because
			// OnTriggerEnter reset it to zero.
			timer += Time.deltaTime;
			shouldDeleteItself = timer > timeToDestroyAfterExplosion;
		}
		
		if (shouldDeleteItself) {
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
	
	void OnTriggerEnter(Collider other) {
		
		if (explosionTriggered) {
			return;
		}
		
		// The Car is looked up on the collider's parent, so a collider without a Car parent, or
		// the owner's own car, does not set the mine off.
		Transform objectTransform = other.transform.parent;
		Car car = objectTransform != null ? objectTransform.GetComponent<Car>() : null;

		if (car == null || car == Owner) {
			return;
		}
		
		//explode!
		if (raceManager != null) {
			// The blast reaches every player in the race, including the owner, not only the car
			// that set it off. ApplyExplosionToPlayer filters the players by distance.
			for (int i=0; i < raceManager.NumPlayers; ++i) {
				LogicPlayer player = raceManager.GetLogicPlayer(i);
				ApplyExplosionToPlayer(player.transform);
			}
		}
		
		// Stats and metrics are credited only to the car that entered the trigger.
		if (car.logicPlayer.Stats != null) {
			car.logicPlayer.Stats.powerUpsReceived++;
		}
		
		MetricsManager.Instance.RecordMetricsEvent(new PowerUpEffectMetrics(car.logicPlayer, Type));
		
		if (explosionFX != null) {
			explosionFX.Play(true);
		}
		
		if (explosionSound != null) {
			audio.Play();
		}
		
		explosionTriggered = true;
		timer = 0.0f;
		
		HUD hud = raceManager.GetPlayerHUD(Owner);
		
		if (hud != null) {
			hud.ShowYeahSprite();
		}
		
		if (MineExplodedEvent != null) {
			MineExplodedEvent(this, car);
		}
		
		// Only the visuals are hidden. The collider stays, but explosionTriggered turns later
		// contacts away.
		renderer.enabled = false;
	}
	
	void ApplyExplosionToPlayer(Transform player) {
		
		Car car = player.GetComponent<Car>();
		
		if (car == null || player.rigidbody == null) {
			return;
		}
		
		// The centre sits one unit below the mine, so the push direction from it to a car's centre
		// of mass tilts upward.
		Vector3 explosionCenter = transform.position - new Vector3(0.0f,1.0f,0.0f);
		Vector3 diff = player.rigidbody.worldCenterOfMass - explosionCenter;
		float distance2 = diff.sqrMagnitude;
		
		// Squared distances avoid a square root except inside the falloff band.
		if (distance2 < noEffectRadius * noEffectRadius) {
			float strength;
			if (distance2 < maxEffectRadius * maxEffectRadius) {
				strength = 1.0f;
			}
			else {
				// Between the two radii, strength falls linearly from 1 to 0. With the defaults,
				// at 12.5 units it is 1 - 2.5/5 = 0.5.
				float distance = Mathf.Sqrt(distance2);
				strength = 1.0f - ((distance - maxEffectRadius)/(noEffectRadius - maxEffectRadius));
			}
			
			Vector3 forceVector = diff;
			forceVector.Normalize();
			// The force is multiplied by the rigidbody's mass, so the push grows with each car's
			// mass.
			forceVector *= strength * explosionForce * player.rigidbody.mass;
			Vector3 angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);

			// A spin about Y, with random sign, is added only for strong hits. With the defaults
			// that means closer than 11.25 units (strength above 0.75).
			if (strength > minStrengthToApplyAngularVel) {
				float randomValue = Random.Range(0,2) != 0 ? 1.0f : -1.0f;
				angularVelocity = new Vector3(0.0f, randomValue*explosionAngularImpulse, 0.0f);
			}
			
			car.SetSlipperyWheels(slipperyCoefForExplosionCar, explosionEffectDuration);
			car.AffectedByExplosion(forceVector, angularVelocity, 
				explosionEffectDuration, timeToStartReducingExplosionForce);
		}
	}
}
