/*
 * Builds car inputs for tilt control. Device tilt on the x axis sets steering. Any touch on the
 * left half of the screen swaps full throttle for handbrake. HUD boost and power-up events raise
 * flags that a timer clears after 0.25 seconds. After these steps each frame, ControlHelper may
 * pull steering toward an AI-computed value, depending on the user's help option.
 */
using System;
using UnityEngine;

public class AccelerometerController : BaseInputController
{	
	HUD hud;
	float timeToResetBoostAndPowerUp = 0.0f;
	ControlHelper controlHelper;
	
	public AccelerometerController(Car car) : base(car) 
	{
		InputControlHelpOption helpOptions = GameSetupInfo.Instance.User.Options.InputHelperOption;
		this.controlHelper = new ControlHelper(car, this, helpOptions);
	}
	
	public override InputType Type
	{
		get
		{
			return InputType.Tilting;
		}
	}
	
	public override void RegisterCallbacks(bool register)
	{
		// The HUD is looked up once and cached, so unregistering removes the handlers from the
		// same HUD they were added to.
		if(this.hud == null)
		{
			this.hud = UnityEngine.Object.FindObjectOfType(typeof(HUD)) as HUD;
		}  
			
		if(register)
		{
			if (this.hud != null)
			{
				this.hud.BoostTriggered += this.OnBoostTriggered;
				this.hud.PowerUpTriggered += this.OnPowerUpTriggered;
			}
		}
		else
		{
			if (this.hud != null)
			{
				this.hud.BoostTriggered -= this.OnBoostTriggered;
				this.hud.PowerUpTriggered -= this.OnPowerUpTriggered;
			}
		}
	}

	public override void UpdateInputs()
	{
		this.UpdateThrottle();
		this.UpdateSteering();
		
		// The timer counts down only while a trigger is pending; when it runs out, both flags drop
		// together even if only one was set.
		if (this.timeToResetBoostAndPowerUp > 0.0f)
		{
			this.timeToResetBoostAndPowerUp -= Time.deltaTime;
			if (this.timeToResetBoostAndPowerUp <= 0.0f)
			{
				this.triggerBoost = false;
				this.triggerPowerUp = false;
				this.timeToResetBoostAndPowerUp = 0.0f;
			}
		}
		
		// Must run after UpdateSteering, because it overwrites this frame's steering.
		this.controlHelper.ModulateInputs();
	}
	
	private void UpdateThrottle()
	{
		bool throttlePressed = false;
		foreach (Touch touch in Input.touches)
		{
			// Touch positions are in pixels, so this tests for the left half of the screen width.
			if (touch.position.x < 0.5f * Screen.width)
		    {
				throttlePressed = true;	
			}
		}

		if (!throttlePressed)
		{
			this.throttle = 1.0f;
	        this.brake = 0.0f;
			this.handbrake = false;
		}
		else
		{
			this.throttle = 0.0f;
	        this.brake = 0.0f;
			this.handbrake = true;
		}
	}
	
	private void UpdateSteering()
	{
		Vector3 acceleration;
		float xInput;
		acceleration = Input.acceleration;
		xInput = acceleration.x;
		// Tilt beyond ±0.5 is treated as ±0.5.
		xInput = Mathf.Clamp(xInput, -1.0f*0.5f, 1.0f*0.5f);
		
		// Tilt below 0.1 is a dead zone. From 0.1 to 0.5 steering scales linearly to 1, so a tilt
		// of 0.3 gives (0.3 - 0.1) / 0.4 = 0.5.
		if(Mathf.Abs(xInput) < 0.1f)
		{
			this.steering = 0.0f;
		}
		else if(xInput > 0.0f)
		{
			this.steering = (xInput - 0.1f)/0.4f;
		}
		else
		{
			this.steering = (xInput + 0.1f)/0.4f;	
		}
	}
	
	public void OnBoostTriggered()
	{
		this.triggerBoost = true;
		this.timeToResetBoostAndPowerUp = 0.25f;
	}
	
	public void OnPowerUpTriggered()
	{
		this.triggerPowerUp = true;
		this.timeToResetBoostAndPowerUp = 0.25f;
	}
}
