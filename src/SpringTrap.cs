/*
 * A dropped spring trap that launches the first car other than its owner to enter its trigger,
 * then removes itself. Update counts total lifetime and, once released, the time since release,
 * and destroys the object when either passes its limit. OnTriggerEnter looks for a Car on the
 * collider's parent and applies a backwards-and-upwards force plus a spin. It then records a
 * metric and stats, plays animation and effects, and shows the owner's HUD feedback.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SpringTrap : BasePowerUpObject
{
	public float timeToDisappear = 30.0f;
	public float timeAfterReleaseToDisappear = 2.0f;
	
	public float trapUpwardsForce 			= 15.0f;
	public float trapBackwardsForce 		= 20.0f;
	public float explosionAngularImpulse	= 8.0f;
	public float explosionEffectDuration	= 0.75f;
	public float timeToStartReducingExplosionForce = 0.5f;
		
	public ParticleSystem triggerFX;
	private bool released;
	private RaceManager raceManager;
	
	private float lifeTimer;
	private float timeAfterRelease;
	
	private Animation animationComp;
	
	public override PowerUpType Type
	{
	    get { return PowerUpType.Trap; }
	}

	// Use this for initialization
	void Start () 
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		lifeTimer = 0.0f;
		animationComp = GetComponentInChildren<Animation>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		lifeTimer += Time.deltaTime;
		
		if ( released )
		{
			timeAfterRelease += Time.deltaTime;
		}
		
		// With the defaults, the trap is removed after 30 seconds of life or 2 seconds after
		// release, whichever comes first.
		if ( ( lifeTimer > timeToDisappear )
		  || ( timeAfterRelease > timeAfterReleaseToDisappear ) )
		{
			gameObject.SetActive( false );
			Destroy( gameObject );
		}
	}
	
	void OnTriggerEnter( Collider other )
	{
		if ( released ) return;
		
		Transform parent = other.transform.parent;
		Car otherCar = parent!=null?parent.GetComponent<Car>() : null;
		
		if ( otherCar != null
		  && otherCar != owner
		  && ! released )
		{
			released = true;
			
			ApplyExplosionToPlayer( otherCar );
			
			// Register event
			MetricsManager.Instance.RecordMetricsEvent(
				new PowerUpEffectMetrics( otherCar.logicPlayer, Type )
			);
			
			if(otherCar.logicPlayer.Stats != null)
				otherCar.logicPlayer.Stats.powerUpsReceived++;
			
			if ( animationComp != null )
			{
				animationComp.Play();
			}

			if ( triggerFX != null )
			{
				triggerFX.Play( true );
			}

			HUD hUD = raceManager.GetPlayerHUD( owner );
			
			if ( hUD != null )
			{
				hUD.ShowYeahSprite();
			}
		}		
	}
	
	void ApplyExplosionToPlayer( Car car )
	{
		if ( car == null ) return;
		
		Vector3 attackerForward = car.transform.forward;
		
		// The force scales with car mass and pushes against the victim's own facing: with the
		// defaults and mass 1000, it is 20000 backwards plus 15000 upwards.
		Vector3 force = -trapBackwardsForce * car.mass * attackerForward;
		force += new Vector3( 0.0f, trapUpwardsForce * car.mass, 0.0f );		
		
		// perp is the horizontal vector at 90 degrees to forward, because (-z)x + xz = 0, so the
		// angular impulse spins the car about a sideways axis.
		Vector3 perp = new Vector3( -attackerForward.z, 0.0f, attackerForward.x);
		perp.Normalize();
		Vector3 angularImpulse = explosionAngularImpulse * perp;
		
		car.AffectedByExplosion( force, angularImpulse, explosionEffectDuration, timeToStartReducingExplosionForce );
	}
}
