/*
 * Holds the player's options and pushes several of them into live systems as they are set: music
 * volume to MusicManager, sound volume to NGUITools and AudioListener, and language to
 * Localization. It owns a quality settings object and a key configuration and nests them inside
 * its own saved object. Serialize stores enums as integers; Deserialize reads values back through
 * the same property setters, so loading also applies them, skips out-of-range enum integers and
 * finally corrects the input type on mobile platforms.
 */
using UnityEngine;

public class OptionsInfo : ISerializable 
{
	private CustomQualitySettings customQualitySettings = new CustomQualitySettings();
	private KeyControlsConfig keyControlsConfig = new KeyControlsConfig();
	private float musicVolume = 0.5f;
	
	private InputType inputType;
	private CameraType cameraType;
	private float soundVolume = 1.0f;
	private string language;
	private bool usePixelatePostProcess;
	
	public float MusicVolume {
		get {
			return this.musicVolume;
		}
		set {
			this.musicVolume = value;
			MusicManager.MusicVolume = value;
		}
	}
	
	public float SoundVolume {
		get {
			return this.soundVolume;
		}
		set {
			this.soundVolume = value;
			NGUITools.soundVolume = value;
			AudioListener.volume = value;
		}
	}
	
	public bool AutomaticRespawnsEnabled
	{
		get;
		set;
	}
	
	public string Language
	{
		get 
		{
			return this.language;
		}
		set 
		{
			this.language = value;
			Localization.instance.currentLanguage = value;
		}
	}
	
	public InputType PreferredInputType
	{
		get 
		{
			return this.inputType;
		}
		set 
		{ 
			// On Android and iPhone only TouchScreen and Tilting pass the assert; the value is
			// stored regardless.
			DebugUtils.Assert(
				!((Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) && 
				(value != InputType.TouchScreen && value != InputType.Tilting)),
				value.ToString() + "is not a valid input type for mobile platforms!");
			this.inputType = value;
		}
	}
	
	public InputControlHelpOption InputHelperOption
	{
		get;
		set;
	}
	
	public CameraType PreferredCameraType
	{
		get 
		{
			return this.cameraType;
		}
		set 
		{ 
			this.cameraType = value; 
		}
	}
	
	public CustomQualitySettings CustomQualitySettings
	{
		get 
		{
			return this.customQualitySettings;
		}
	}
	
	public KeyControlsConfig KeyConfig
	{
		get 
		{
			return this.keyControlsConfig;
		}
	}
	
	public bool UseHoldToDriftMechanic
	{
		get;
		set;
	}
	
	public bool UsePixelatePostProcess
	{
		get 
		{
			return this.usePixelatePostProcess;
		}
		internal set
		{
			this.usePixelatePostProcess = value;
		}
	}
	
	public OptionsInfo()
	{
		// Volumes and language go through the property setters so the audio and localization
		// systems match from the start, while input and camera types are written to their fields
		// directly.
		this.MusicVolume = 0.5f;
		this.SoundVolume = 1.0f;
		this.AutomaticRespawnsEnabled = true;
		this.Language = "English";
		this.inputType = PlayerSetupInfo.DefaultPlayerInputType;
		this.UseHoldToDriftMechanic = false;
		this.InputHelperOption = InputControlHelpOption.None;
		this.cameraType = CameraType.Close;
	}
	
	/// <summary>
	/// Forces TouchScreen on Android or iPhone when the stored type is neither TouchScreen nor
	/// Tilting; it writes the field, so the setter's assert is not involved.
	/// </summary>
	public void CheckCurrentInputTypeIsValid()
	{
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			if (inputType != InputType.Tilting && inputType != InputType.TouchScreen) {
				this.inputType = InputType.TouchScreen;
			}
		}
	}
	
	#region ISerializable implementation
	
	public void Serialize(IBasicSerializer serializer, string attribName)
	{
        serializer.StartObject(attribName);
        serializer.Serialize("MusicVolume", this.MusicVolume);
		serializer.Serialize("SoundVolume", this.SoundVolume);
		serializer.Serialize("Language", this.Language);
		serializer.Serialize("AutomaticRespawnsEnabled", this.AutomaticRespawnsEnabled);
		serializer.Serialize("UseHoldToDriftMechanic", this.UseHoldToDriftMechanic);
		serializer.Serialize("PreferredInputType", (int)this.PreferredInputType);
		serializer.Serialize("InputHelperOption", (int)this.InputHelperOption);
		serializer.Serialize("PreferredCameraType", (int)this.PreferredCameraType);
		serializer.Serialize("CustomQualitySettings", (ISerializable)this.customQualitySettings);
		serializer.Serialize("KeyConfig", (ISerializable)this.keyControlsConfig);
        serializer.EndObject(attribName);
	}

	public bool Deserialize(IBasicDeserializer deserializer)
	{
		bool result = true;
		
		// Assign defaults to resulting variables in case deserialization fails:
		int inputTypeInt = (int)this.PreferredInputType;
		// The same local carries both volumes, so the seed for SoundVolume is the MusicVolume
		// value just read.
		float volume = 1.0f;
		
		result = deserializer.Deserialize("MusicVolume", ref volume) && result;
		this.MusicVolume = volume;
		result = deserializer.Deserialize("SoundVolume", ref volume) && result;
		this.SoundVolume = volume;
		
		// Language starts empty, so an empty language is applied if the deserializer leaves it
		// unchanged.
		string language = string.Empty;
		result = deserializer.Deserialize("Language", ref language) && result;
		this.Language = language;
		
		bool bTemp = true;
		result = deserializer.Deserialize("AutomaticRespawnsEnabled", ref bTemp) && result;
		this.AutomaticRespawnsEnabled = bTemp;
		
		bTemp = this.UseHoldToDriftMechanic;
		result = deserializer.Deserialize("UseHoldToDriftMechanic", ref bTemp) && result;
		this.UseHoldToDriftMechanic = bTemp;
			
		inputTypeInt = (int)this.PreferredInputType;
		result = deserializer.Deserialize("PreferredInputType", ref inputTypeInt) && result;
		// Only integers 0 to 15 are cast back to InputType; anything else keeps the current type.
		// The next two checks do the same with 0 to 3 and 0 to 2.
		if (inputTypeInt >= 0 && inputTypeInt < 16) {
			this.PreferredInputType = (InputType)inputTypeInt;
		}
		
		inputTypeInt = (int)this.InputHelperOption;
		result = deserializer.Deserialize("InputHelperOption", ref inputTypeInt) && result;
		if (inputTypeInt >= 0 && inputTypeInt < 4) {
			this.InputHelperOption = (InputControlHelpOption)inputTypeInt;
		}
		
		inputTypeInt = (int)this.PreferredCameraType;
		result = deserializer.Deserialize("PreferredCameraType", ref inputTypeInt) && result;
		if (inputTypeInt >= 0 && inputTypeInt < 3) {
			this.PreferredCameraType = (CameraType)inputTypeInt;
		}
		
		result = deserializer.Deserialize("CustomQualitySettings", 
			(ISerializable)this.customQualitySettings) && result;
		
		result = deserializer.Deserialize("KeyConfig", 
			(ISerializable)this.keyControlsConfig) && result;
		
		// Runs last so an input type loaded from another platform is corrected after everything
		// else is read.
		this.CheckCurrentInputTypeIsValid();
		
		return result;
	}// ~Deserialize()
	
	#endregion
}
