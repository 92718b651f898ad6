/*
 * Tutorial screen that either continues or quits to the menu, through its buttons or gamepad
 * buttons. Gamepad presses act on release: Update keeps the previous frame's state and fires when
 * a held A or Start, or a held Back, is let go.
 */
using UnityEngine;

public class TutorialPowerUpTypesScreen : MonoBehaviour 
{
	public UIButton continueButton;
	public UIButton exitButton;
	
	public event TutorialScreenEvent ScreenDismissed;

	#region Private members
	
	private RaceManager raceManager; 

	private bool aButtonPressed;
	private bool bButtonPressed;
	private GamepadInputs gamepadInputs = new GamepadInputs();

	#endregion

	void Start()
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;

		// Event delegates
		UIEventListener.Get(continueButton.gameObject).onClick += OnExitScreen;
		UIEventListener.Get(exitButton.gameObject).onClick += OnGoBackToMenu;
	}

	void Update() 
	{
		InputType inputType = GameSetupInfo.Instance.User.InputType;
		gamepadInputs.Update(inputType);

		// Continue is checked first, so releasing both buttons in the same frame only dismisses
		// the screen.
		if (this.aButtonPressed && !gamepadInputs.aPressed && !gamepadInputs.startPressed)
		{
			// Neither handler reads its argument, so null is passed.
			OnExitScreen(null);
		}
		else if (this.bButtonPressed && !gamepadInputs.backPressed)
		{
			OnGoBackToMenu(null);
		}
		
		this.aButtonPressed = gamepadInputs.aPressed || gamepadInputs.startPressed; 
		this.bButtonPressed = gamepadInputs.backPressed; 
	}
    
    public void OnExitScreen(GameObject obj)
    {
		// The tutorial manager is looked up on every call and told the screen was dismissed.
		InGameTutorialManager tutorialLogic = FindObjectOfType(typeof(InGameTutorialManager)) as InGameTutorialManager;
		tutorialLogic.OnTutorialScreenDismissed();
    }

    public void OnGoBackToMenu(GameObject obj)
    {
		raceManager.GoBackToMenu(RaceFinishReason.QuitThroughMenu);
    }
}	
