/*
 * Maps nine driving actions to keyboard keys, stored in one KeyCode array whose slots are fixed by
 * the private index constants, with one property per action reading or writing its slot. The
 * constructor fills every slot with the arrow-key default layout, and Serialize and Deserialize
 * save each slot as an integer under an indexed key.
 */
using UnityEngine;

// Mapping of keyboard inputs to driving actions.
public class KeyControlsConfig : ISerializable 
{
	private const int ThrottleIndex = 0;
	private const int BrakeIndex = 1;
	private const int LeftIndex = 2;
	private const int RightIndex = 3;
	private const int HandBrakeIndex = 4;
	private const int BoostIndex = 5;
	private const int TriggerPowerUpIndex = 6;
	private const int RespawnIndex = 7;
	private const int LookBehindIndex = 8;
	/// <summary>
	/// Sizes the actions array; it must be one more than the highest index so every action has a
	/// slot.
	/// </summary>
	private const int NumberOfActions = 9;
	
	public KeyCode[] actions = new KeyCode[NumberOfActions];
	
	// Actions:
	public KeyCode Left {
		get {
			return this.actions[LeftIndex];
		}
		set {
			this.actions[LeftIndex] = value;
		}
	}
	
	public KeyCode Right {
		get {
			return this.actions[RightIndex];
		}
		set {
			this.actions[RightIndex] = value;
		}
	}
	
	public KeyCode Throttle {
		get {
			return this.actions[ThrottleIndex];
		}
		set {
			this.actions[ThrottleIndex] = value;
		}
	}
	
	public KeyCode Brake {
		get {
			return this.actions[BrakeIndex];
		}
		set {
			this.actions[BrakeIndex] = value;
		}
	}
	
	public KeyCode HandBrake {
		get {
			return this.actions[HandBrakeIndex];
		}
		set {
			this.actions[HandBrakeIndex] = value;
		}
	}
	
	public KeyCode Boost {
		get {
			return this.actions[BoostIndex];
		}
		set {
			this.actions[BoostIndex] = value;
		}
	}
	
	public KeyCode TriggerPowerUp {
		get {
			return this.actions[TriggerPowerUpIndex];
		}
		set {
			this.actions[TriggerPowerUpIndex] = value;
		}
	}
	
	public KeyCode Respawn {
		get {
			return this.actions[RespawnIndex];
		}
		set {
			this.actions[RespawnIndex] = value;
		}
	}
	
	public KeyCode LookBehind {
		get {
			return this.actions[LookBehindIndex];
		}
		set {
			this.actions[LookBehindIndex] = value;
		}
	}
	
	// Methods:	
	
	public KeyControlsConfig()
	{
		this.GenerateDefaultConfig();
	}
	
	public void GenerateDefaultConfig()
	{
		this.Left = KeyCode.LeftArrow;
		this.Right = KeyCode.RightArrow;
		this.Throttle = KeyCode.UpArrow;
		this.Brake = KeyCode.DownArrow;
		this.HandBrake = KeyCode.LeftControl;
		this.Boost = KeyCode.LeftShift;
		this.TriggerPowerUp = KeyCode.Space;
		this.Respawn = KeyCode.R;
		this.LookBehind = KeyCode.Tab;
	}
	
	#region State serialization/deserialization
	
	public void Serialize(IBasicSerializer serializer, string attribName)
	{
        serializer.StartObject(attribName);
		for ( int i = 0; i < this.actions.Length; i++ ) {
			string attribIndex = "actions[" + i.ToString() + "]";
			// KeyCode is written as its integer value, so saved bindings depend on the enum's
			// numeric values.
			serializer.Serialize(attribIndex, (int)(this.actions[i]));
		}
        serializer.EndObject(attribName);
	}
	
	public bool Deserialize(IBasicDeserializer deserializer)
	{
		bool result = true;
		
		for ( int i = 0; i < this.actions.Length; i++ ) {
			// Seeding temp with the current key means a slot keeps its present binding if the
			// deserializer leaves temp unchanged.
			int temp = (int)(this.actions[i]);
			string attribIndex = "actions[" + i.ToString() + "]";
			// The call comes before && so every slot is still read after an earlier failure, while
			// any single failure makes the overall result false.
			result  = deserializer.Deserialize(attribIndex, ref temp) && result;
			this.actions[i] = (KeyCode)temp;
		}
		
		return result;
	}
	
	#endregion
}
