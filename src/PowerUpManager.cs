/*
 * Holds at most one power-up for a player and drives its lifecycle each frame. The constructor
 * builds one reusable instance per power-up type, in an array indexed by the enum value. Acquiring
 * a pick-up or a forced type selects that instance and resets it rather than creating a new one.
 * Update latches the car's trigger input, updates the held power-up, then calls TriggerPowerUp
 * until it returns true. Once the power-up reports Used, a metrics event and PowerUpTriggered fire
 * and the slot is cleared.
 */
using UnityEngine;

//---------------------------------------------------------------------

public class PowerUpManager
{
	public event PowerUpTriggeredDelegate	PowerUpTriggered;
	public event PowerUpAcquiredDelegate		PowerUpAcquired;

	private LogicPlayer player;
	private Car car;
	private IPowerUp[] powerUps;
	private IPowerUp currentPowerUp;
	/// <summary>
	/// Set true by UpdateInputs only while a power-up is held, and stays set across frames until
	/// TriggerPowerUp returns true, so a trigger that cannot complete at once is retried on each
	/// Update.
	/// </summary>
	private bool triggeringPowerUp;

	public IPowerUp CurrentPowerUp
	{
		get { return currentPowerUp; }
	}

	public PowerUpType CurrentPowerUpType
	{
		get { return currentPowerUp != null ? currentPowerUp.Type : PowerUpType.Invalid; }
	}

	public PowerUpManager( LogicPlayer player )
	{
		this.player = player;
		this.car = player.GetComponent<Car>();
		
		CreatePowerUps();
	}

	public void Reset()
	{
		currentPowerUp = null;
	}

	public void Update()
	{
		UpdateInputs();

		if ( currentPowerUp != null )
		{
			currentPowerUp.Update();
		}

		if ( triggeringPowerUp )
		{
			DebugUtils.Assert( currentPowerUp != null, "How can we be triggering a power-up when it's null?!" );
			
			bool triggered = currentPowerUp.TriggerPowerUp( player );
			if ( triggered )
			{
				triggeringPowerUp = false;
				// A successful trigger can still leave the power-up unused; it then stays held
				// with the latch cleared, so the car must request a trigger again.
				if ( currentPowerUp.Used )
				{
					// Register power-up as used
					MetricsManager.Instance.RecordMetricsEvent(
					 	new PowerUpUsedMetrics( player, currentPowerUp.Type )
					);

					if ( PowerUpTriggered != null )
					{
						PowerUpTriggered( player, currentPowerUp );
					}

					currentPowerUp = null;
				}
			}
		}
	}

	// Gives the player the power-up of the pick-up, replacing any held one
	public void AcquirePowerUp( PickUpItem pickUp )
	{
		// During replay no power-up is assigned and no acquisition metric is recorded, but the
		// pick-up is still consumed and PowerUpAcquired still fires.
		if ( player.InReplay == false )
		{
			PowerUpType powerUpType = pickUp.PowerUp;

			// This is the shared instance from CreatePowerUps, so Reset is needed to clear state
			// left by an earlier use.
			currentPowerUp = powerUps[(int)powerUpType];
			currentPowerUp.Reset();	

			// Register acquired powerup
			MetricsManager.Instance.RecordMetricsEvent(
				new PowerUpAcquiredMetrics( player, powerUpType )
			);
		}

		pickUp.PickUpAcquired( player );

		if ( PowerUpAcquired != null )
		{
			PowerUpAcquired( player, pickUp.PowerUp );
		}
	}

	public void ForceAcquirePowerUp( PowerUpType powerUpType )
	{
		currentPowerUp = powerUps[(int)powerUpType];
        currentPowerUp.Reset();	
	}

	private void UpdateInputs()
	{
		if ( currentPowerUp != null )
		{
			if ( car.TriggerPowerUp )
			{
				triggeringPowerUp = true;
			}
		}
	}

	private void CreatePowerUps()
	{	
		// One slot per enum value below Count, indexed by the enum's integer value; the assert
		// below requires every slot filled with a matching Type.
		powerUps = new IPowerUp[( (int)PowerUpType.Count )];

		// Create power ups we can get from pick ups
		{
			powerUps[(int)(PowerUpType.BoostFill )] = new BoostFillPowerUp();
			powerUps[(int)(PowerUpType.OilSpill )] = new OilSpillPowerUp();
			powerUps[(int)(PowerUpType.GlueSpill )] = new GlueSpillPowerUp();
			powerUps[(int)(PowerUpType.Mine )] = new MinePowerUp();
			powerUps[(int)(PowerUpType.Trap )] = new TrapPowerUp();
			powerUps[(int)(PowerUpType.Missile )] = new MissilePowerUp( player );
			powerUps[(int)(PowerUpType.Ball8 )] = new Ball8PowerUp( player );
		}
		
		// Check that we have created all power ups and that their type is valid
		{
			for( int i = 0; i < powerUps.Length; i++ )
			{
				DebugUtils.Assert( powerUps[i] != null && (int)powerUps[i].Type == i, "Error! Power up for " + ( (PowerUpType)i ).ToString() + " not found or not valid!" );
			}
		}
	}

	public void ForceTriggerPowerUp(PowerUpType powerUpType, Vector3 position, LogicPlayer target)
	{
		// Bypasses the retry latch: the held power-up is triggered directly at the given position
		// and target, and the powerUpType argument is not read here.
		currentPowerUp.ForceTriggerPowerUp( player, position, target );
		triggeringPowerUp = false;
		
		if ( currentPowerUp.Used )
		{
			// Register power-up as used
			MetricsManager.Instance.RecordMetricsEvent(
				new PowerUpUsedMetrics( player, currentPowerUp.Type )
			);

			if ( PowerUpTriggered != null )
			{
				PowerUpTriggered( player, currentPowerUp );
			}

			currentPowerUp = null;
		}
	}


}
