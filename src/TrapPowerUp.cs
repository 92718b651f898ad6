/*
 * A single-use power-up that spawns a spring trap on the ground and tags it with the player's car
 * as owner. The constructor loads the prefab once from Resources, and each trigger instantiates a
 * copy. The used flag stays set until Reset. TriggerPowerUp drops the trap at the player's own
 * position and returns true even when the power-up is already used.
 */
using UnityEngine;

public class TrapPowerUp : IPowerUp
{
	private bool used;
	private Object trapObject;
	private RaceManager raceManager;
	
	public virtual PowerUpType Type
	{
		get { return PowerUpType.Trap; }
	}
	
	public virtual bool Used
	{
		get { return used; }
	}
	
	public const float DistanceBehindToDropTrap = 5.0f;
	
	public TrapPowerUp()
	{
		raceManager = Object.FindObjectOfType( typeof(RaceManager) ) as RaceManager;
		
		CreateTrapObject();
		Reset();
	}

	public virtual void Reset()
	{
		used = false;
	}
	
	public virtual bool TriggerPowerUp( LogicPlayer player)
	{
		if ( used ) return true;

		return ForceTriggerPowerUp( player, player.transform.position, null );
	}
	
	public virtual bool ForceTriggerPowerUp( LogicPlayer player, Vector3 position, LogicPlayer target )
	{
		// initial position
		Vector3 npos = position + new Vector3( 0.0f, 0.1f, 0.0f );
	   	// ground normal
		Vector3 normal = new Vector3( 0.0f, 1.0f, 0.0f );
	    // find ground pos
		bool foundGround = BasePowerUpObject.FindGroundPos( ref npos, ref normal );
	    // A failed ground search only logs a warning; the trap is still spawned.
	    if ( !foundGround )
		{
			Debug.LogWarning( "Trying to place power-up but couldn't find a suitable point for it!" );
		}
		
		// calculate rotation
		Vector3 forward = Vector3.Cross( player.transform.forward, normal );
		// The cross products project the player's forward onto the ground plane, so the trap faces
		// the travel direction with its up along the ground normal.
		Vector3 up = Vector3.Cross( normal, forward ).normalized;
		
		Quaternion nrot = Quaternion.LookRotation( up, normal);
		
		// create trap
		GameObject newTrap = Object.Instantiate( trapObject, npos, nrot ) as GameObject;
		
		// set owner
		SpringTrap springTrap = newTrap.GetComponent<SpringTrap>();
		DebugUtils.Assert( springTrap != null, "Error! The spring trap archetype doesn't have a SpringTrap component!" );
		
		springTrap.Owner = player.GetComponent<Car>();
		
		if ( player.IsLocalPlayer && raceManager != null )
		{
			raceManager.FocusPowerUp( springTrap );
		}
		
		used = true;
		
		return true;
	}

	public virtual void Update()
	{
	}

	private void CreateTrapObject()
	{
		trapObject = Resources.Load( "PowerUps/SpringTrap" );
	}
}
