/*
 * Moves a fired missile at speed units per second. It homes on its target car when one is set,
 * otherwise flies straight ahead, and it destroys itself after maxFlyingTime. Its first qualifying
 * trigger contact ends the flight, pushes back a non-owner car it hit, and plays the explosion
 * particles and sound. It then hides its renderer and waits timeToDestroyAfterExplosion seconds,
 * on the same timer reset to zero, before destroying itself.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Missile : BasePowerUpObject {

	public Car target;
	
	public AudioClip explosionSound;
	

	public Transform explosionParent;
	ParticleSystem[] explosionFX;

	float timer;
	
	bool explosionTriggered;
	
	/// <summary>
	/// Index of the "Triggers" layer, resolved in Start. Contacts on this layer are ignored.
	/// </summary>
	int triggersLayer;
	
	public float maxFlyingTime = 10.0f;
	public float speed = 100.0f;
	public float explosionForce = 15.0f;
	public float explosionAngularImpulse = 6.0f;
	public float slipperyCoefForExplosionCar = 0.25f;
	public float explosionEffectDuration = 0.5f;
	public float timeToStartReducingExplosionForce = 0.25f;
	public float timeToDestroyAfterExplosion = 2.0f;
	public float explosionSoundVolume = 1.0f;
	
	public override PowerUpType Type
	{
		get { return PowerUpType.Missile; }
	}
	
	void Start() {
	 	triggersLayer = LayerMask.NameToLayer("Triggers");
	 
		if (explosionSound != null) {
			if (audio == null) {
				gameObject.AddComponent<AudioSource>();
			}
			
			audio.clip = explosionSound;
			audio.volume = explosionSoundVolume;
			audio.playOnAwake = false;
			audio.loop = false;
		}
		
		// The particle systems are read from explosionParent's own components, and that object
		// stays inactive until impact.
		explosionFX = explosionParent.GetComponents<ParticleSystem>();
		explosionParent.gameObject.SetActive(false);
	}

	void Update () {
		timer += Time.deltaTime;
		if (!explosionTriggered) {
			if (timer > maxFlyingTime) {
				gameObject.SetActive(false);
				Destroy(gameObject);
			}
			
			float deltaTime = Time.deltaTime;
			if (target != null) {
				// Aims one unit above the target's origin and moves straight toward that point
				// each frame, so the missile follows the car as it moves.
				Vector3 targetPos = target.transform.position + new Vector3(0.0f, 1.0f, 0.0f);
				transform.LookAt(targetPos);
				
				Vector3 diff = targetPos - transform.position;
				diff.Normalize();
				
				transform.position = transform.position + diff*deltaTime*speed;
			}
			else {
				// With no target, the missile keeps the heading it was spawned with.
				transform.position = transform.position + transform.forward*deltaTime*speed;
			}
		}
		else {
			//wait until particle and sound are finished
			if (timer > timeToDestroyAfterExplosion) {
				gameObject.SetActive(false);
				Destroy(gameObject);
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		
		if (explosionTriggered) {
			return;
		}	
		
		if (other.GetComponent<ReverbZone>() != null || other.gameObject.layer == triggersLayer) {
			//avoid collision with reverb zones and other trigger zone
			return;
		}
		
		// Any other collider ends the flight. The knockback and stats apply only when the
		// collider's parent holds a Car other than the owner, but the effects play either way.
		Transform objectTransform = other.transform.parent;
		Car car = objectTransform != null ? objectTransform.GetComponent<Car>() : null;
		
		if (car != null && car != Owner) {
			//do explosion
			ApplyExplosionToPlayer(car);
			
			MetricsManager.Instance.RecordMetricsEvent(new PowerUpEffectMetrics(car.logicPlayer, Type));
			
			if (car.logicPlayer.Stats != null) {
				car.logicPlayer.Stats.powerUpsReceived++;
			}
		}
		
		if (explosionFX != null) {
			explosionParent.gameObject.SetActive(true);
			foreach (ParticleSystem psys in explosionFX) {
				psys.Play();
			}
		}
		
		if (explosionSound != null) {
			audio.Play();
		}
		
		renderer.enabled = false;
		explosionTriggered = true;
		timer = 0.0f;
	}
	
	void ApplyExplosionToPlayer(Car car) {
		// Pushes the car backward along its own heading, scaled by its mass, and always adds a yaw
		// spin of random sign. Unlike the mine, there is no falloff with distance.
		Vector3 forceVector = -car.transform.forward;
		forceVector *= explosionForce * car.mass;
		
		Vector3 angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
		float randomValue = Random.Range(0,2) != 0 ? 1.0f : -1.0f;
		angularVelocity = new Vector3(0.0f, randomValue*explosionAngularImpulse, 0.0f);
		
		car.SetSlipperyWheels(slipperyCoefForExplosionCar, explosionEffectDuration);
		car.AffectedByExplosion(forceVector, angularVelocity, 
			explosionEffectDuration, timeToStartReducingExplosionForce);
	}
}
