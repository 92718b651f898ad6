/*
 * Options tab for rebinding keyboard actions. Clicking one of the key buttons marks its index as
 * the action being bound and shows a prompt. UpdateScreenInputs then polls for a key each frame
 * and stores it in the user's KeyConfig at that same index, so keyButtons[i] pairs with
 * actions[i].
 */
using UnityEngine;

public class OptionsControlsTab : NGUIBaseScreen
{	
	public NGUIOptionsScreen optionsScreen;
	
	public float timeToAllowSliderChange = 0.1F;

	public UIButton[] keyButtons = new UIButton[9];

	/// <summary>
	/// -1 means no action is waiting for a key; the input polling does nothing in that state.
	/// </summary>
	private int selectedAction = -1;
	
	public override ScreenType Type
	{
		get{return ScreenType.Options;}
	}
	
	// Use this for initialization
	void Start()
	{
		Init();
		
		for(int i = 0; i < keyButtons.Length; ++i)
		{
			if(keyButtons[i] != null)
				UIEventListener.Get(keyButtons[i].gameObject).onClick += OnChangeActionKey;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		UpdateFading();
		if(!fadingOut)
		{
			UpdateInputs();
		}
	}
	
	public override void PostActivation()
	{
		FillInKeys();
		base.PostActivation();
	}	
	
    protected override void UpdateScreenInputs()
    {
		if(selectedAction < 0)
			return;
		
		KeyCode key = Utils.FetchKey();		
		if(key != KeyCode.None)
		{
			System.String keyName = key.ToString();
			// Joystick and mouse keys are ignored, and the prompt stays up until a different key
			// arrives.
			if(keyName.StartsWith("Joystick") || keyName.StartsWith("Mouse"))
				return;											// Disable those calls right now...
			
			// Configure the key
			UserInfo user = GameSetupInfo.Instance.User;
			KeyControlsConfig keyConfig = user.Options.KeyConfig;
			keyConfig.actions[selectedAction] = key;
			
			// Update the label
			UILabel label = keyButtons[selectedAction].GetComponentsInChildren<UILabel>(true)[0];
			label.text = Utils.ConvertToString(key);
			
			// And deselect it.
			selectedAction = -1;
			// Clearing the flag on the options screen ends the capture state it was told about
			// when the button was clicked.
			optionsScreen.AcquiringKeyForActiong = false;
		}
    }
	
	private void FillInKeys()
	{
		UserInfo user = GameSetupInfo.Instance.User;
		KeyControlsConfig keyConfig = user.Options.KeyConfig;
		
		// Each label is refreshed on every activation to show the key currently stored for its
		// action.
		for(int i = 0; i < keyButtons.Length; ++i)
		{
			UILabel label = keyButtons[i].GetComponentsInChildren<UILabel>(true)[0];
			label.text = Utils.ConvertToString(keyConfig.actions[i]);
		}
	}
	
	private void OnChangeActionKey(GameObject obj)
	{
		selectedAction = -1;
		for(int i = 0; i < keyButtons.Length; ++i)
		{
			if(obj == keyButtons[i].gameObject)
			{
				selectedAction = i;
				break;
			}
		}
		
		// Show to the user the key is being updated.
		UILabel label = keyButtons[selectedAction].GetComponentsInChildren<UILabel>(true)[0];
		label.text = Localization.instance.Get("Press_A_Key");
		optionsScreen.AcquiringKeyForActiong = true;
	}
}
