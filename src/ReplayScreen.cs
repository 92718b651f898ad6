using UnityEngine;

/// <summary>
/// Replay playback screen. Gamepad back or B returns to results, and Y enters photo mode.
/// </summary>
public class ReplayScreen : MonoBehaviour
{
	/// <summary>
	/// Time, in seconds, to wait for the 'back' or 'B' buttons on the gamepad to be clicked before actually triggering them.
	/// This is to avoid a pressed-down press registering.
	/// </summary>
	public const float MinTimeToConsiderButtonPress = 0.2f;	

	public UIButton backButton;
	public UIButton photoModeButton;
	public UILabel fpsLabel;
	
	private RaceManager raceManager;
	private FPSCalculator fpsCalc;
	
	private float buttonTimer = 0;
	private bool goBackToFinishScreenPressed = false;
	private GamepadInputs gamepadInputs = new GamepadInputs();
	
	
	void Start ()
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		DebugUtils.Assert(raceManager != null, "There must be a race manager for this screen to work!");
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBackToResults;
		UIEventListener.Get(photoModeButton.gameObject).onClick += OnGoToPhotoMode;
		
		if (fpsLabel != null)
		{
			fpsLabel.gameObject.SetActive(false);
			fpsLabel = null;
		}
	}
	
	void Update ()
	{
        // This happens in the loading screen, before the race manager is set.
        if (raceManager.NumPlayers == 0)
        {
            return;
        }

		UpdateInputs();
	}	
	
	private void UpdateInputs()
	{
		// Fixed-timestep debounce, the same as on the photo screen. Each press resets it, so the
		// next action waits another 0.2 seconds of fixed steps.
		buttonTimer += Time.fixedDeltaTime;
		if (buttonTimer < MinTimeToConsiderButtonPress)
			return;
		
		bool backOrStartPressed = false;
		InputType inputType = raceManager.GetLocalPlayer().CarComponent.InputType;
		
		gamepadInputs.Update(inputType);
		backOrStartPressed = gamepadInputs.backPressed || gamepadInputs.bPressed;
		
		// Acts on the release of back or B. If the replay camera manager reports photo mode, the
		// release opens photo mode instead of returning to results.
		if (goBackToFinishScreenPressed && !backOrStartPressed)
		{	
			// back or B button on gamepad released
			if (!raceManager.ReplayCameraManager.InPhotoMode)
			{
				raceManager.ShowResultsScreen();
				buttonTimer = 0;
			}
			else
			{
				OnGoToPhotoMode(null);
				buttonTimer = 0;
			}
		}
		else if (gamepadInputs.yPressed)
		{
			OnGoToPhotoMode(null);
			buttonTimer = 0;
		}
		
		goBackToFinishScreenPressed = backOrStartPressed;
	}
	
	public void OnGoBackToResults(GameObject obj)
	{
		raceManager.ShowResultsScreen();
	}

	/// <summary>
	/// Pauses the replay before switching cameras, so the photo is framed on a frozen moment.
	/// PhotoScreen.OnGoBackToResults reverses these steps.
	/// </summary>
	public void OnGoToPhotoMode(GameObject obj)
	{
		raceManager.PauseReplay(true);
		raceManager.ReplayCameraManager.EnablePhotoCamera();
		raceManager.ShowPhotoScreen();
	}
}
