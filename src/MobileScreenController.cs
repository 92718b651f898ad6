/*
 * Reads car inputs from screen touches. Touches in the left or right 20% of the width steer. A
 * touch in the bottom quarter of the screen, between those side zones, swaps full throttle for
 * handbrake. HUD boost and power-up events raise flags that a timer later clears. Throttle is full
 * by default, so the car accelerates with no touch at all.
 */
using System;
using UnityEngine;

public class MobileScreenController : BaseInputController
{	
	/// <summary>
	/// Fraction of the screen width on each side used for steering; the right zone starts at 0.8 of
	/// the width.
	/// </summary>
	public const float SteeringScreenPart = 0.2f;
	/// <summary>
	/// Fraction of the screen height, from the bottom, used for the handbrake zone. It is also the
	/// number of seconds a boost or power-up flag stays raised.
	/// </summary>
	public const float BreakingScreenPart = 0.25f;
	
	HUD hud;
	float timeToResetBoostAndPowerUp = 0.0f;
	ControlHelper controlHelper;
	
	public MobileScreenController(Car car) : base(car) 
	{
		InputControlHelpOption helpOptions = GameSetupInfo.Instance.User.Options.InputHelperOption;
		this.controlHelper = new ControlHelper(car, this, helpOptions);
	}
	
	public override InputType Type
	{
		get
		{
			return InputType.TouchScreen;
		}
	}
	
	public override void RegisterCallbacks(bool register)
	{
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
		
		// When the timer runs out, both flags drop together.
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
	}
	
	private void UpdateThrottle()
	{
		bool throttlePressed = false;
		foreach (Touch touch in Input.touches)
		{
			// Touch positions are in pixels from the bottom-left. A touch counts only if it is low
			// enough and lies between 20% and 80% of the width.
			if (touch.position.y < BreakingScreenPart*Screen.height)
			{
		        if (touch.position.x > SteeringScreenPart*Screen.width)
		        {
					if (touch.position.x < 0.8f*Screen.width)
					{
						throttlePressed = true;	
					}
				}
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
		this.steering = 0.0f;
		// Each touch in a side zone adds -1 or +1. Touches on both sides cancel to 0, and two
		// touches on one side are clamped back to ±1.
		foreach (Touch touch in Input.touches)
		{
			if (touch.position.x < SteeringScreenPart*Screen.width)
			{
				this.steering += -1.0f;	
			}
			else if (touch.position.x > 0.8f*Screen.width)
			{
				this.steering += 1.0f;	
			}
		}
		this.steering = Mathf.Clamp(this.steering, -1.0f,1.0f);
	}
	
	public void OnBoostTriggered()
	{
		this.triggerBoost = true;
		this.timeToResetBoostAndPowerUp = BreakingScreenPart;
	}
	
	public void OnPowerUpTriggered()
	{
		this.triggerPowerUp = true;
		this.timeToResetBoostAndPowerUp = BreakingScreenPart;
	}
}
