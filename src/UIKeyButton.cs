/*
 * Shows the keyboard key or gamepad button prompt for one logical button on a UIButton.
 * UpdateKeySprite, also run on each enable, uses the user's input type unless forceInputType is
 * set. It maps the button and input type to an atlas sprite name through the static lookups, then
 * scales the key sprite to fit a maxWidth by maxHeight box while keeping the sprite's aspect
 * ratio.
 */
using UnityEngine;

public class UIKeyButton : UIButton 
{
	public enum GamepadButtonType
	{
		A,
		B,
		X,
		Y,
		Start,
		Back,
		/// <summary>
		/// Count is not a real button; passing it to GetSpriteNameFromButtonType asserts and yields
		/// an empty name.
		/// </summary>
		Count
	}

	public GamepadButtonType keyButtonType;

	public UISprite keySprite;

	/// <summary>
	/// A value of 0 or less is replaced by the key sprite's local scale the first time
	/// UpdateKeySprite runs, so the sprite's scale in the scene becomes the box it fits into.
	/// </summary>
	public float maxHeight = -1f;

	public float maxWidth = -1f;
	
	/// <summary>
	/// Invalid means the user's current input type is followed.
	/// </summary>
	public InputType forceInputType = InputType.Invalid;

	private InputType inputType = InputType.Invalid;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Update sprite to match current settings
		UpdateKeySprite();
	}	
	
	/// <summary>
	/// Call this again after the input type changes. Nothing happens without a key sprite, and a
	/// name missing from the atlas leaves the sprite unchanged.
	/// </summary>
	public void UpdateKeySprite()
	{
		if (keySprite != null)
		{
			// Init maxHeight to current scale y
			if (maxHeight <= 0f)
			{
				maxHeight = keySprite.transform.localScale.y;
			}
			
			// Init maxWidth to current scale x
			if (maxWidth <= 0f)
			{
				maxWidth = keySprite.transform.localScale.x;
			}
			
			// Fetch current input type
			if (forceInputType == InputType.Invalid)
			{
				inputType = GameSetupInfo.Instance.User.InputType;
			}
			else
			{
				inputType = forceInputType;
			}
			
			// Get corresponding sprite name
			string spriteName = GetSpriteNameFromButtonType(keyButtonType, inputType);
			
			// Get the atlas of the sprite
			UIAtlas atlas = keySprite.atlas;

			// Get the sprite
			UIAtlas.Sprite atlasSprite = atlas.GetSprite(spriteName);
			if (atlasSprite != null)
			{
				// Calculate the scale to fit the button key in our maximum height / width
				float scaleToFitWidth = maxWidth / atlasSprite.outer.width;
				float scaleToFitHeight = maxHeight / atlasSprite.outer.height;
				// Taking the smaller factor keeps the sprite inside both limits: e.g. a 64 by 32
				// sprite in a 40 by 30 box gives 0.625 and 0.9375, so it is scaled to 40 by 20.
				float scaleToFit = Mathf.Min(scaleToFitWidth, scaleToFitHeight);

				// Scale the UISprite to the specified height and update its sprite
				Vector3 scale = new Vector3(scaleToFit * atlasSprite.outer.width, scaleToFit * atlasSprite.outer.height, 1.0f);
				keySprite.spriteName = spriteName;
				keySprite.transform.localScale = scale;
			}	
		}
	}
	
	// UITextures version of mapping buttons to sprite names
	public static string GetSpriteNameFromButtonType(GamepadButtonType buttonType, InputType inputType)
	{
		string spriteName;
		switch (buttonType)
		{
		case GamepadButtonType.A:
			spriteName = GetSpriteNameForButtonA(inputType);
			break;
		case GamepadButtonType.B:
			spriteName = GetSpriteNameForButtonB(inputType);
			break;
		case GamepadButtonType.X:
			spriteName = GetSpriteNameForButtonX(inputType);
			break;
		case GamepadButtonType.Y:
			spriteName = GetSpriteNameForButtonY(inputType);
			break;
		case GamepadButtonType.Start:
			spriteName = GetSpriteNameForButtonStart(inputType);
			break;
		case GamepadButtonType.Back:
			spriteName = GetSpriteNameForButtonBack(inputType);
			break;
		default:
			DebugUtils.Assert(false, "Invalid button type: " + buttonType);
			spriteName = string.Empty;
			break;
		}
		
		return spriteName;
	}
	
	// Key / X360 Gamepad Translation (UITextures version)
	private static string GetSpriteNameForButtonA(InputType inputType)
	{
		string spriteName = string.Empty;
		switch (inputType)
		{
		case InputType.Keyboard:
			spriteName = "keyEnter";
			break;
		
		// The controller cases fall through to default, so the Xbox sprite is also the fallback
		// for unlisted input types.
		case InputType.Controller1: case InputType.Controller2: case InputType.Controller3: case InputType.Controller4:
		default:
			spriteName = "xboxButtonA";
			break;
		}
		
		return spriteName;
	}
	
	private static string GetSpriteNameForButtonB(InputType inputType)
	{
		string spriteName = string.Empty;
		switch (inputType)
		{
		case InputType.Keyboard:
			spriteName = "keyEscape";
			break;
		
		case InputType.Controller1: case InputType.Controller2: case InputType.Controller3: case InputType.Controller4:
		default:
			spriteName = "xboxButtonB";
			break;
		}
		
		return spriteName;
	}
	
	private static string GetSpriteNameForButtonX(InputType inputType)
	{
		string spriteName = string.Empty;
		switch (inputType)
		{
		case InputType.Keyboard:
			spriteName = "keyControl";
			break;
		
		case InputType.Controller1: case InputType.Controller2: case InputType.Controller3: case InputType.Controller4:
		default:
			spriteName = "xboxButtonX";
			break;
		}
		
		return spriteName;
	}
	
	private static string GetSpriteNameForButtonY(InputType inputType)
	{
		string spriteName = string.Empty;
		switch (inputType)
		{
		case InputType.Keyboard:
			spriteName = "keyR";
			break;
		
		case InputType.Controller1: case InputType.Controller2: case InputType.Controller3: case InputType.Controller4:
		default:
			spriteName = "xboxButtonY";
			break;
		}
		
		return spriteName;
	}
	
	private static string GetSpriteNameForButtonStart(InputType inputType)
	{
		string spriteName = string.Empty;
		switch (inputType)
		{
		case InputType.Keyboard:
			spriteName = "keySpacebar";
			break;
		
		case InputType.Controller1: case InputType.Controller2: case InputType.Controller3: case InputType.Controller4:
		default:
			spriteName = "xboxStartButton";
			break;
		}
		
		return spriteName;
	}
	
	private static string GetSpriteNameForButtonBack(InputType inputType)
	{
		string spriteName = string.Empty;
		switch (inputType)
		{
		case InputType.Keyboard:
			spriteName = "keyQ";
			break;
		
		case InputType.Controller1: case InputType.Controller2: case InputType.Controller3: case InputType.Controller4:
		default:
			spriteName = "xboxButtonBack";
			break;
		}
		
		return spriteName;
	}
}
