/*
 * Common base for every car input source. Subclasses fill the protected throttle, brake, steering,
 * handbrake and trigger fields in UpdateInputs, and callers read them through the properties.
 * CreateInputController maps an InputType to a concrete controller, and two static helpers sort
 * input types into human and local. The constructor caches the car, the scene's CameraManager and
 * whether the game is online.
 */
using System;
using UnityEngine;

public abstract class BaseInputController 
{
	// Constructor
	public BaseInputController(Car car)
	{
		this.car = car;
		
		// Get the camera manager
        this.cameraManager = UnityEngine.Object.FindObjectOfType(typeof(CameraManager)) as CameraManager;

		// Subclasses use this to pick camera indices.
		this.isOnline = GameSetupInfo.Instance.GameType == GameType.Online;
	}
	
	// Properties
	public float Throttle { get { return throttle; } }
	public float Brake { get { return brake; } }
	public bool HandBrake { get { return handbrake; } }
	/// <summary>
	/// Steering has an internal setter so ControlHelper can overwrite a player's steering after it
	/// has been computed.
	/// </summary>
	public virtual float Steering { get { return steering; } 
	                                internal set { steering = value; } }
	public bool TriggerBoost { get { return triggerBoost; } }
	public bool TriggerPowerUp { get { return triggerPowerUp; } }
	public bool ForceRespawn { get { return forceRespawn; } }
	
	// Abstract methods and properties
	public abstract InputType Type { get; }
	public abstract void UpdateInputs();
	
	// Virtual methods
	public virtual void RegisterCallbacks(bool register) {}
	
	/// <summary>
	/// Unlike ResetInputs, this leaves the handbrake on, holding a car that is not playing in
	/// place.
	/// </summary>
	public virtual void SetNotPlayingInputs()
	{
		handbrake = true;
		brake = 0.0f;
		throttle = 0.0f;
		steering = 0.0f;
		triggerBoost = false;
		triggerPowerUp = false;
		forceRespawn = false;
	}

	
	// Protected methods
	protected void ResetInputs()
	{
		this.throttle = 0.0f;
        this.brake = 0.0f;
        this.steering = 0.0f;
        this.handbrake = false;
        this.triggerBoost = false;
        this.triggerPowerUp = false;
		this.forceRespawn = false;
	}


	// Static methods
	public static BaseInputController CreateInputController(InputType inputType, Car car)
	{
		BaseInputController controller = null;
		// Each controller and Wii remote slot maps to a zero-based index from 0 to 3.
		switch (inputType)
		{
		case InputType.Keyboard:
			controller = new KeyboardController(car);
			break;
			
		case InputType.Tilting:
			controller = new AccelerometerController(car);
			break;

		case InputType.TouchScreen:
			controller = new MobileScreenController(car);
			break;
			
		case InputType.AI:
			controller = new AIController(car);
			break;
			
		case InputType.Controller1:
			controller = new XboxController(car, 0);
			break;
			
		case InputType.Controller2:
			controller = new XboxController(car, 1);
			break;
			
		case InputType.Controller3:
			controller = new XboxController(car, 2);
			break;
			
		case InputType.Controller4:
			controller = new XboxController(car, 3);
			break;
		
		case InputType.WiiUDRC:
			controller = new WiiUDRCController(car);
			break;
		
		case InputType.WiiRemote1:
			controller = new WiiRemoteController(car, 0);
			break;
			
		case InputType.WiiRemote2:
			controller = new WiiRemoteController(car, 1);
			break;
			
		case InputType.WiiRemote3:
			controller = new WiiRemoteController(car, 2);
			break;
			
		case InputType.WiiRemote4:
			controller = new WiiRemoteController(car, 3);
			break;
			
		case InputType.StatsGathering:
			controller = new StatsGatheringController(car);
			break;
			
		case InputType.Online:
			controller = new OnlineController(car);
			break;
			
		default:
			// Unsupported types fail the assert and return null.
			DebugUtils.Assert(false, "This input type: " + inputType + " is not supported yet!");
			break;
		}

		return controller;

	}


	// Static methos
	public static bool IsHuman(InputType input)	
	{
		// Online players count as human here, but IsLocalPlayer excludes them.
		return (input != InputType.AI);
	}
	
	public static bool IsLocalPlayer(InputType input)	
	{
		return (input != InputType.AI && input != InputType.Online);
	}



	#region Protected members
		
	/// <summary>
	/// The car these inputs belong to; subclasses read its speed, transform and player index.
	/// </summary>
	protected Car car;
	
	protected float throttle = 0.0f;
	protected float brake = 0.0f;
	protected float steering = 0.0f;
	protected bool handbrake = false;
	
	protected bool triggerBoost = false;
	protected bool triggerPowerUp = false;
	protected bool forceRespawn = false;

	protected CameraManager cameraManager;
	
	protected bool isOnline;

	protected Vector2 inputDirection = new Vector2(0.0f, 0.0f);

	#endregion
}	
