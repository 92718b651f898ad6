/*
 * Drives an in-game tutorial panel. Start finds the RaceManager and hides every child label and
 * sprite except the title, the body text and the two buttons' own parts. Update polls the user's
 * gamepad each frame: releasing A or Start raises ScreenDismissed, and releasing Back returns to
 * the menu through the RaceManager.
 */
using UnityEngine;

public class InGameTutorialScreen : MonoBehaviour
{
	public Transform background;
	
	public UILabel titleLabel;
	public UILabel textLabel;

	public UIButton exitButton;
	public UIButton continueButton;

	#region Buttons Pics
	
	// XBOX
	public UISprite rightTriggerPic;
	public UISprite leftTriggerPic;
	public UISprite leftStickPic;
	public UISprite buttonAPic;
	public UISprite buttonBPic;
	public UISprite buttonXPic;
		
	// PS3
	public UISprite arrowsPic;
	public UISprite altPic;
	
	// PC
	public UISprite controlPic;
	public UISprite shiftPic;
	public UISprite spacebarPic;
	
	// WII
	public UISprite wiiUA;
	public UISprite wiiUB;
	public UISprite wiiUX;
	public UISprite wiiUY;
	public UISprite wiiUZL;
	public UISprite wiiUZR;
	public UISprite wiiULStick;
	
	// Objects sprite
	public UISprite powerUpBoostPic;
	public UISprite powerUpGluePic;
	public UISprite powerUpOilPic;
	public UISprite powerUpMinePic;
	public UISprite powerUpTrapPic;
	public UISprite powerUpMissilePic;
	public UISprite boostBarPic;
	public UISprite pickUpPic;
	#endregion

	/// <summary>
	/// The event is raised with no arguments when the player dismisses the screen; nothing happens
	/// if no handler is attached.
	/// </summary>
	public event TutorialScreenEvent ScreenDismissed;

	private RaceManager raceManager;
	
	private UILabel exitButtonLabel;
	private UILabel continueButtonLabel; 
	
	public string TitleText 
	{
		get {return titleLabel.text;}
		set {titleLabel.text = value;}
	}
	public string MainText 
	{
		get {return textLabel.text;}
		set {textLabel.text = value;}
	}
	
	void Start ()
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;

		HideAllLabelsAndPics();
	}

	/// <summary>
	/// These hold the pressed state from the previous frame, so actions fire when a button is
	/// released rather than when it is pressed.
	/// </summary>
	bool aButtonPressed = false;
	bool bButtonPressed = false;
	private GamepadInputs gamepadInputs = new GamepadInputs();
	void Update()
	{
		UserInfo userInfo = GameSetupInfo.Instance.User;
		InputType inputType = userInfo.InputType;
		gamepadInputs.Update(inputType);

		// A release counts only once both A and Start are up, and it takes priority over Back in
		// the same frame.
		if (aButtonPressed && !gamepadInputs.aPressed && !gamepadInputs.startPressed)
		{
			OnExitScreen(null);
		}
		else if (bButtonPressed && !gamepadInputs.backPressed)
		{
			OnGoBackToMenu(null);
		}

		aButtonPressed = (gamepadInputs.aPressed || gamepadInputs.startPressed);
		bButtonPressed = gamepadInputs.backPressed;
	}

	public void HideAllLabelsAndPics()
	{
		// The button labels are looked up once and cached, so the filter below can keep them
		// visible.
		if (exitButtonLabel == null)
		{
			exitButtonLabel = exitButton.GetComponentInChildren<UILabel>();
			continueButtonLabel = continueButton.GetComponentInChildren<UILabel>();
		}

		// The true argument includes inactive children, so labels and sprites under disabled
		// objects are hidden too.
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
		
		foreach (UILabel label in labels)
		{
			if (label != titleLabel && label != textLabel && label != exitButtonLabel && label != continueButtonLabel)
			{
				label.enabled = false;
			}
		}
		
		foreach (UISprite sprite in sprites)
		{
			// Only sprites whose direct parent is a button stay enabled, so deeper button children
			// are still hidden.
			if (sprite.transform.parent != exitButton.transform && sprite.transform.parent != continueButton.transform)
			{
				sprite.enabled = false;
			}
		}
	}
		
	public void OnExitScreen(GameObject obj)
	{
		if (ScreenDismissed != null)
		{
			ScreenDismissed();
		}
	}
		
	public void OnGoBackToMenu(GameObject obj)
	{
		raceManager.GoBackToMenu(RaceFinishReason.QuitThroughMenu);
	}
}
