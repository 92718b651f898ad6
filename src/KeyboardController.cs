/*
 * Reads car inputs from the keyboard using the user's key configuration. It falls back to a
 * default KeyControlsConfig when the user, the options or the key config is missing. Each frame
 * every key maps to a full-on or full-off value. A held look-behind key turns the player's
 * third-person camera to face backwards.
 */
using System;
using UnityEngine;

public class KeyboardController : BaseInputController
{	
	public KeyboardController(Car car) : base(car)
	{
		if (GameSetupInfo.Instance.User != null && GameSetupInfo.Instance.User.Options != null && GameSetupInfo.Instance.User.Options.KeyConfig != null)
		{
			this.keysConfig = GameSetupInfo.Instance.User.Options.KeyConfig;
		}
		else
		{
			this.keysConfig = new KeyControlsConfig();
		}
	}
	
	public override InputType Type
	{
		get
		{
			return InputType.Keyboard;
		}
	}
	
	#region Private properties
	
	private KeyCode ThrottleKey { get { return this.keysConfig.Throttle; } }
	private KeyCode BrakeKey { get { return this.keysConfig.Brake; } }
	private KeyCode LeftKey { get { return this.keysConfig.Left; } }
	private KeyCode RightKey { get { return this.keysConfig.Right; } }
	private KeyCode HandBrakeKey { get { return this.keysConfig.HandBrake; } }
	private KeyCode BoostKey { get { return this.keysConfig.Boost; } }
	private KeyCode TriggerPowerUpKey { get { return this.keysConfig.TriggerPowerUp; } }
	private KeyCode RespawnKey { get { return this.keysConfig.Respawn; } }
	private KeyCode LookBehindKey { get { return this.keysConfig.LookBehind; } }

	#endregion
	
	public override void UpdateInputs()
	{
		this.throttle = Input.GetKey(ThrottleKey) ? 1.0f : 0.0f;
		this.brake = Input.GetKey(BrakeKey) ? 1.0f : 0.0f;
		this.steering = 0.0f;
		// Holding left and right together cancels to zero steering.
		this.steering += Input.GetKey(LeftKey) ? -1.0f : 0.0f;
		this.steering += Input.GetKey(RightKey) ? 1.0f : 0.0f;
		
		this.handbrake = Input.GetKey(HandBrakeKey);
		
		this.triggerBoost = Input.GetKey(BoostKey);
		this.triggerPowerUp = Input.GetKey(TriggerPowerUpKey);
		
		// GetKeyUp is true only on the frame the key is released, so each press requests one
		// respawn.
		this.forceRespawn = Input.GetKeyUp(RespawnKey);
		
		this.UpdateLookBehind();
	}
	
	private void UpdateLookBehind()
	{
		bool lookBehind = Input.GetKey(this.LookBehindKey);
		if (cameraManager != null)
		{
			// Offline, each player's camera sits at its player index; online, the camera at index
			// 0 is used.
			int index = !isOnline? car.logicPlayer.playerIndex : 0;
			// When the index falls beyond the camera array, the camera is left untouched.
			if (cameraManager.ThirdPersonCameras != null && cameraManager.ThirdPersonCameras.Length > index)
			{
				ThirdPersonCamera cam = cameraManager.ThirdPersonCameras[index];
				cam.ForceCameraDirection = lookBehind;
				// The backward direction is written every frame; only the ForceCameraDirection
				// flag follows the key.
				cam.ForcedCameraDirection = new Vector2(0.0f, -1.0f);
			}
		}
	}

	#region Private members
	
	private KeyControlsConfig keysConfig;
	
	#endregion
}	
