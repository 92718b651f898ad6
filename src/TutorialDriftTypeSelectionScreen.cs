/*
 * Lets the player choose the tutorial's drift control style. Clicking the hold or release button,
 * or letting go of gamepad X or Y, looks up the InGameTutorialManager and calls UseHoldToDrift
 * with true or false.
 */
using UnityEngine;

public class TutorialDriftTypeSelectionScreen : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel textLabel;
	public UIButton holdButton;
	public UIButton releaseButton;
	
	public event TutorialScreenEvent ScreenDismissed;
	
	private RaceManager raceManager;
	
	private bool xButtonPressed = false;
	private bool yButtonPressed = false;
	private float timer = 0;
	private GamepadInputs gamepadInputs = new GamepadInputs();	
	
	public string TitleText
	{
		get { return titleLabel.text; }
		set { titleLabel.text = value; }
	}
	
	public string MainText
	{
		get { return textLabel.text; }
		set { textLabel.text = value; }
	}
	
	void Start ()
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;		

		UIEventListener.Get(holdButton.gameObject).onClick += OnHoldToDrift;
		UIEventListener.Get(releaseButton.gameObject).onClick += OnReleaseToDrift;
	}
	
	void Update ()
	{
		timer += Time.fixedDeltaTime;
		// Input is ignored until the timer reaches 1. It grows by Time.fixedDeltaTime each frame,
		// so a button still held as the scene loads is not taken as a choice.
		if (timer < 1)
		{
			// Avoid registering presses down when the scene loads.
			return;
		}
		
		InputType inputType = GameSetupInfo.Instance.User.InputType;

		gamepadInputs.Update(inputType);
		// Actions fire on release, when the button was down last frame and is up now. If X and Y
		// are released together, only X counts.
		if (xButtonPressed && !gamepadInputs.xPressed)
		{
			OnHoldToDrift(null);
		}
		else if (yButtonPressed && !gamepadInputs.yPressed)
		{
			OnReleaseToDrift(null);
		}
			
		xButtonPressed = gamepadInputs.xPressed;
		yButtonPressed = gamepadInputs.yPressed;
	}

	public void OnHoldToDrift(GameObject obj)
	{
		InGameTutorialManager tutManager = FindObjectOfType(typeof(InGameTutorialManager)) as InGameTutorialManager;				
		tutManager.UseHoldToDrift(true);
	}

	public void OnReleaseToDrift(GameObject obj)
	{
		InGameTutorialManager tutManager = FindObjectOfType(typeof(InGameTutorialManager)) as InGameTutorialManager;				
		tutManager.UseHoldToDrift(false);
	}
}
