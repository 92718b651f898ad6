/*
 * Options tab for audio volumes, the respawn and drift checkboxes, camera preference and language.
 * PostActivation loads the stored options into the widgets, and Update copies the widget values
 * back into the options every frame. The widgets therefore must hold the stored values before
 * Update runs, or those values would be overwritten.
 */
using UnityEngine;

public class OptionsGameTab : NGUIBaseScreen
{	public UISlider musicSlider;	
	public UISlider soundSlider;

	public UIButton cameraButton;
	public UIButton languageButton;
	
	public UICheckbox autoRespawnCheckbox;
	public UICheckbox holdHandbrakeToDriftCheckbox;
	
	public float timeToAllowSliderChange = 0.1F;
	
	public override ScreenType Type
	{
		get{return ScreenType.Options;}
	}
	
	// Use this for initialization
	void Start()
	{
		Init();

		UIEventListener.Get(cameraButton.gameObject).onClick += cameraButtonClick;
		UIEventListener.Get(languageButton.gameObject).onClick += languageButtonClick;
	}
	
	// Update is called once per frame
	void Update()
	{
		UpdateFading();
		if(!fadingOut)
		{
			UpdateInputs();
		}

		// Update the values when the user changes them.
		OptionsInfo optionsInfo = GameSetupInfo.Instance.User.Options;
		optionsInfo.MusicVolume = musicSlider.sliderValue;
		optionsInfo.SoundVolume = soundSlider.sliderValue;
		optionsInfo.AutomaticRespawnsEnabled = autoRespawnCheckbox.isChecked;
		optionsInfo.UseHoldToDriftMechanic = holdHandbrakeToDriftCheckbox.isChecked;
	}
	
	public override void PostActivation()
	{
		base.PostActivation();
		
		OptionsInfo optionsInfo = GameSetupInfo.Instance.User.Options;
		musicSlider.sliderValue = optionsInfo.MusicVolume;
		soundSlider.sliderValue = optionsInfo.SoundVolume;
		autoRespawnCheckbox.isChecked = optionsInfo.AutomaticRespawnsEnabled;
		holdHandbrakeToDriftCheckbox.isChecked = optionsInfo.UseHoldToDriftMechanic;
		UpdatePreferredCameraLabel();
		UpdateLanguageLabel();
	}
	
    protected override void UpdateScreenInputs()
    {
		UISlider curSlider = iterativeWidgets[focusedWidget].GetComponent<UISlider>();
		// Only a focused slider reacts, and no faster than once per timeToAllowSliderChange
		// seconds.
		if(curSlider != null && timeSinceLastMove > timeToAllowSliderChange)
		{
			if(horizontalAxis > 0.5f)
			{
				// With numberOfSteps above 1 the step is one notch, for example 1 / (5 - 1) = 0.25
				// for five steps; otherwise a fixed 0.125 is used.
				float sliderStep = curSlider.numberOfSteps > 1 ? 1.0f / (curSlider.numberOfSteps - 1) : 0.125f;
				curSlider.sliderValue += sliderStep;
				timeSinceLastMove = 0.0F;
			}
			else if(horizontalAxis < -0.5f)
			{
				float sliderStep = curSlider.numberOfSteps > 1 ? 1.0f / (curSlider.numberOfSteps - 1) : 0.125f;
				curSlider.sliderValue -= sliderStep;
				timeSinceLastMove = 0.0F;
			}
		}
    }
	
	private string GetLocalizedInputName(InputType inputType)
	{
		string inputName;
		switch(inputType)
		{
		case InputType.Keyboard: inputName = "Keyboard"; break;
		case InputType.Controller1: inputName = "GamePad"; break;
		case InputType.TouchScreen: inputName = "TouchScreen"; break;
		case InputType.Tilting: inputName = "Tilting"; break;
		// Unknown types assert and fall back to the enum name as the localization key.
		default:
			DebugUtils.Assert(false, "Invalid Input type: "+inputType);
			inputName = inputType.ToString();
			break;
		}
		
		return Localization.instance.Get(inputName);
	}
	
	private void UpdatePreferredCameraLabel()
	{
		UILabel label = Utils.GetComponentInChildren<UILabel>(cameraButton, true);
		if(label != null)
		{
			label.text = EnumStrings.ToLocalizedString(GameSetupInfo.Instance.User.Options.PreferredCameraType);
		}
	}
	
	private void UpdateLanguageLabel()
	{
		UILabel label = Utils.GetComponentInChildren<UILabel>(languageButton, true);
		if(label != null)
		{
			string curLanguage = Localization.instance.currentLanguage;
			string localizedLanguage = Localization.instance.Get(curLanguage);
			label.text = localizedLanguage;
		}
	}
	
	private void cameraButtonClick(GameObject go)
	{
		OptionsInfo optionsInfo = GameSetupInfo.Instance.User.Options;
		int index = (int)optionsInfo.PreferredCameraType;
		
		// Cycles through three camera values, so 2 wraps to 0.
		index = (index + 1) % 3;
		optionsInfo.PreferredCameraType = (CameraType)index;
		
		UpdatePreferredCameraLabel();
	}

	private void languageButtonClick(GameObject go)
	{
		// Get the list of possible languages.
		TextAsset[] languages = Localization.instance.languages;
		string curLanguage = Localization.instance.currentLanguage;
		int languageIndex = -1;
		for(int i = 0; i < languages.Length; ++i)
		{
			// Matches the asset name to the current language, ignoring case.
			if(languages[i].name.ToLower() == curLanguage.ToLower())
			{
				languageIndex = i;
				break;
			}
		}

		// Moves to the next language and wraps to the first after the last; if no match was found,
		// -1 becomes 0 and the first language is chosen.
		languageIndex = (languageIndex + 1) % languages.Length;

		// The label is then read from Localization.instance.currentLanguage, not from this option.
		GameSetupInfo.Instance.User.Options.Language = languages[languageIndex].name;
		UpdateLanguageLabel();
	}
}
