/*
 * Runs the pause menu. ActivatePauseScreen loads the saved volumes into the sliders, refreshes the
 * camera label, focuses a slider and starts a fade-in that also starts the pause image effect.
 * Update then fades the menu's labels and sprites, copies the slider values back to the options
 * and polls the pausing player's gamepad. Resume fades out and unpauses the RaceManager only when
 * that fade ends, while exit, restart and camera change act at once. Camera and restart controls
 * are offered only to a single local player.
 */
using UnityEngine;

public class PauseScreen : MonoBehaviour
{
	public UIButton resumeButton;
	public UIButton exitButton;
	public UISlider musicSlider;
	public UISlider soundSlider;
	public UIButton cameraButton;
	public UIButton restartButton;

	public UILabel cameraLabel;

	public PauseImageEffect imageEffect = null;
	
	private RaceManager raceManager;

	private CameraManager camManager;

	public float fadeTime = 0.5f;
	
	/// <summary>
	/// Fade timing uses Time.realtimeSinceStartup, which keeps running regardless of
	/// Time.timeScale.
	/// </summary>
	private bool fadingIn = false;
	private bool fadingOut = false;
	private float fadingInitialTime = 0.0f;
	
	private int pausePlayerIndex = 0;
	public int PausePlayerIndex
	{
		get {return pausePlayerIndex;}
		set {pausePlayerIndex = value;}
	}
	
	/// <summary>
	/// Button input is ignored until this many seconds pass after the last handled press or the
	/// start of a fade-in.
	/// </summary>
	public float timeBetweenButtonPresses = 0.2f;
	private float timeSinceLastPress = 0.0f;
	public float timeToAllowSliderChange = 0.2f;
	private float timeSinceLastSliderChange = 0.0f;

	/// <summary>
	/// 0 selects the music slider and 1 selects the sound slider.
	/// </summary>
	int focusedSlider = 0;
	
	void Start ()
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;

		camManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;

		UserInfo userInfo = GameSetupInfo.Instance.User;
		OptionsInfo options = userInfo.Options;
		musicSlider.sliderValue = options.MusicVolume;
		soundSlider.sliderValue = options.SoundVolume;
		
		DebugUtils.Assert(resumeButton != null && exitButton != null, "The buttons needs to be assigned!");
		UIEventListener.Get(resumeButton.gameObject).onClick += OnResume;
		UIEventListener.Get(exitButton.gameObject).onClick += OnExit;
		
		musicSlider.onValueChange += OnMusicVolumeChanged;
		soundSlider.onValueChange += OnSoundVolumeChanged;
		
		numLocalPlayers = GameSetupInfo.Instance.NumLocalHumanPlayers;
		// With more than one local player, the camera button, restart button and camera label are
		// hidden and get no click handlers.
		if (numLocalPlayers == 1)
		{
			UIEventListener.Get(cameraButton.gameObject).onClick += OnChangeCamera;
			UIEventListener.Get(restartButton.gameObject).onClick += OnRestart;
		}
		else
		{
			cameraButton.gameObject.SetActive(false);
			restartButton.gameObject.SetActive(false);
			cameraLabel.gameObject.SetActive(false);
		}

		if (imageEffect == null)
		{
			imageEffect = FindObjectOfType(typeof(PauseImageEffect)) as PauseImageEffect;
		}

	}

	private GamepadInputs gamepadInputs = new GamepadInputs();
	private int numLocalPlayers = 0;
	void Update()
	{			
		UpdateFading();
	
		UserInfo userInfo = GameSetupInfo.Instance.User;
		OptionsInfo options = userInfo.Options;
		// Slider values are written to the options every frame, in addition to the value-change
		// callbacks.
		options.MusicVolume = musicSlider.sliderValue;
		options.SoundVolume = soundSlider.sliderValue;

		UpdateInputs();
	}

	public void ActivatePauseScreen()
	{
		UserInfo userInfo = GameSetupInfo.Instance.User;
		OptionsInfo options = userInfo.Options;
		musicSlider.sliderValue = options.MusicVolume;
		soundSlider.sliderValue = options.SoundVolume;

		UdpateCameraTypeLabel();

		FocusSelectedSlider();

		FadeIn();
	}

	void UdpateCameraTypeLabel()
	{
		UILabel label = cameraButton.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = EnumStrings.ToLocalizedString(GameSetupInfo.Instance.User.Options.PreferredCameraType);
		}
	}

	void FadeIn()
	{	
		fadingIn = true;
		fadingInitialTime = Time.realtimeSinceStartup;

		timeSinceLastPress = 0.0f;

		if (imageEffect != null)
		{
			// The image effect fades in over twice the menu fade time, for example 1 s for the
			// default 0.5 s.
			imageEffect.StartEffect(2 * fadeTime);
		}
	}

	void FadeOut()
	{
		fadingOut = true;
		fadingInitialTime = Time.realtimeSinceStartup;

		if (imageEffect != null)
		{
			// The effect's fade-out takes 0.9 of the menu fade time, for example 0.45 s against
			// 0.5 s.
			imageEffect.FinishEffect(.9f * fadeTime);
		}
	}

	void Resume()
	{
		RaceManager rm = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		DebugUtils.Assert(rm != null, "How is it that we can't find the RaceManager?");
		rm.Paused = false;
	}

	void UpdateFading()
	{
		if (fadingIn || fadingOut)
		{			
			float secondsFading = (Time.realtimeSinceStartup - fadingInitialTime);
			
			float alpha;
			if (fadingIn)
			{
				// Alpha ramps linearly over fadeTime and is clamped to 0..1; with 0.5 s, at 0.25 s
				// it is 0.5 in either direction.
				alpha = System.Math.Min(1.0f, secondsFading/fadeTime);
			}
			else // Fading out
			{
				alpha = System.Math.Max(0.0f, 1.0f - secondsFading/fadeTime);
			}
			
			// No include-inactive flag is passed, so only labels and sprites on active objects are
			// faded.
			UILabel[] labels = GetComponentsInChildren<UILabel>();
			foreach (UILabel label in labels)
			{
				label.alpha = alpha;
			}
			
			UISprite[] sprites = GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in sprites)
			{
				sprite.alpha = alpha;
			}
			
			
			// Only a completed fade-out unpauses the race; the fade flags are cleared either way.
			if (secondsFading >= fadeTime)
			{
				if (fadingOut)
				{
					Resume();
				}
				
				fadingIn = false;
				fadingOut = false;
				fadingInitialTime = 0;
			}
		}
	}

	void UpdateInputs()
	{
		// The cooldown advances by the fixed timestep per call, not by real elapsed time, and no
		// input is read while fading or cooling down.
		float dt = Time.fixedDeltaTime;
		timeSinceLastPress += dt;
		
		if (fadingIn || fadingOut || timeSinceLastPress < timeBetweenButtonPresses)
		{
			gamepadInputs.Reset();
			return;
		}
		
		//Get the device type
		LogicPlayer logicPlayer = raceManager.GetLogicPlayer(pausePlayerIndex);
		// This falls back to the local player when no logic player has the pause index.
		if (logicPlayer == null)
		{
			logicPlayer = raceManager.GetLocalPlayer();
		}
		InputType inputType = logicPlayer.CarComponent.InputType;
		
		gamepadInputs.Update(inputType);
		
		// Checks run in priority order and at most one action fires per call: Back exits, Start or
		// B resumes, X changes camera and Y restarts, the last two only for one local player; each
		// resets the cooldown.
		if (gamepadInputs.backPressed)
		{
			timeSinceLastPress = 0.0f;
			
			OnExit(null);
			return;
		}
		else if (gamepadInputs.startPressed || gamepadInputs.bPressed)
		{
			timeSinceLastPress = 0.0f;
			
			OnResume(null);
			return;
		}
		else if (gamepadInputs.xPressed && numLocalPlayers <= 1)
		{
			timeSinceLastPress = 0.0f;
			
			OnChangeCamera(null);
			return;
		}
		else if (gamepadInputs.yPressed && numLocalPlayers <= 1)
		{
			timeSinceLastPress = 0.0f;
			
			OnRestart(null);
			return;
		}

		UpdateSlidersInputs(gamepadInputs, dt);
	}

	void UpdateSlidersInputs(GamepadInputs gamepadInputs, float dt)
	{
		timeSinceLastSliderChange += dt;
		if (timeSinceLastSliderChange < timeToAllowSliderChange)
			return;

		// Check vertical first to toggle between locked sliders
		if (gamepadInputs.vertical > 0.5f || gamepadInputs.vertical < -0.5f)
		{
			// Any strong vertical push, up or down, toggles between the two sliders.
			focusedSlider = (focusedSlider+1)%2;
			FocusSelectedSlider();
			timeSinceLastSliderChange = 0.0f;
		}

		// Check horizontal if we can change the slider values
		UISlider slider = (focusedSlider == 0 ? musicSlider : soundSlider);
		if (slider != null)
		{
			if (gamepadInputs.horizontal > 0.5f)
			{
				// Each horizontal push moves the slider by one step; for example, 9 steps gives
				// 1/8, and sliders with zero or one step use 0.125.
				float stepSize = slider.numberOfSteps > 1 ? 1.0f / ((float)slider.numberOfSteps - 1.0f) : 0.125f;
				slider.sliderValue += stepSize;
				timeSinceLastSliderChange = 0.0f;
			}
			else if (gamepadInputs.horizontal < -0.5f)
			{
				float stepSize = slider.numberOfSteps > 1 ? 1.0f / ((float)slider.numberOfSteps - 1.0f) : 0.125f;
				slider.sliderValue -= stepSize;
				timeSinceLastSliderChange = 0.0f;
			}
		}
	}

	void FocusSelectedSlider()
	{
		UISlider selectedSlider = (focusedSlider == 0 ? musicSlider : soundSlider);
		UISlider unselectedSlider = (focusedSlider == 0 ? soundSlider : musicSlider);

		// This is so that for the unselected slider, the scaling is taken off from it
		UIScalePeriodically scalePer = unselectedSlider.GetComponent<UIScalePeriodically>();
		if (scalePer != null)
			scalePer.FocusWidget(false);

		// This is so that we animate the scaling on for the selected slider
		scalePer = selectedSlider.GetComponent<UIScalePeriodically>();
		if (scalePer != null)
			scalePer.FocusWidget(true);

		// Change background sprite
		UIChangeSpriteOnFocus changeSpriteOnFocus = unselectedSlider.GetComponentInChildren<UIChangeSpriteOnFocus>();
		if (changeSpriteOnFocus != null)
			changeSpriteOnFocus.FocusWidget(false);

		changeSpriteOnFocus = selectedSlider.GetComponentInChildren<UIChangeSpriteOnFocus>();
		if (changeSpriteOnFocus != null)
			changeSpriteOnFocus.FocusWidget(true);
	}

	// Callbacks
	public void OnResume(GameObject gameObj)
	{
		FadeOut();
	}
	
	public void OnExit(GameObject gameObj)
	{
		raceManager.GoBackToMenu(RaceFinishReason.QuitThroughMenu);
	}
	
	public void OnRestart(GameObject obj)
	{		
		raceManager.RestartRace();
	}
	
	public void OnChangeCamera(GameObject gameObj)
	{
		OptionsInfo options = GameSetupInfo.Instance.User.Options;
		
		int camInt = (int)options.PreferredCameraType;
		// This cycles the camera type through its first three values, wrapping from 2 back to 0.
		camInt = (camInt + 1) % 3;
		
		options.PreferredCameraType = (CameraType)camInt;

		UdpateCameraTypeLabel();
		
		// Top-down shows power-ups on the HUD; the other types get the third-person camera with
		// its type set to the chosen value and hide them.
		if (options.PreferredCameraType == CameraType.TopDown)
		{
			// Switch Third Person Camera off
			camManager.ThirdPersonCameras[pausePlayerIndex].gameObject.SetActive(false);
			
			// Switch top down camera on
			camManager.TopDownCameras[pausePlayerIndex].gameObject.SetActive(true);	
			
			raceManager.SetPowerUpsOnHUD(true);
		}
		else
		{
			// Switch top down camera off
			camManager.TopDownCameras[pausePlayerIndex].gameObject.SetActive(false);			
			
			// Switch Third Person Camera on
			camManager.ThirdPersonCameras[pausePlayerIndex].gameObject.SetActive(true);
			camManager.ThirdPersonCameras[pausePlayerIndex].camType = options.PreferredCameraType;

			raceManager.SetPowerUpsOnHUD(false);
		}
	}
	
	/// <summary>
	/// Registered as the slider callback in Start; it writes the value straight to the shared user
	/// options.
	/// </summary>
	public void OnMusicVolumeChanged(float val)
	{
		UserInfo userInfo = GameSetupInfo.Instance.User;
		OptionsInfo options = userInfo.Options;
		options.MusicVolume = val;
	}
	
	public void OnSoundVolumeChanged(float val)
	{
		UserInfo userInfo = GameSetupInfo.Instance.User;
		OptionsInfo options = userInfo.Options;
		options.SoundVolume = val;
	}
}
