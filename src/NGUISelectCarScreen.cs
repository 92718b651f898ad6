/*
 * Runs the car-selection screen where up to four local players join a race. Slot 0 always belongs
 * to the signed-in user and is set up on activation. The Enter key or a gamepad's A or Start
 * button claims the first free slot 1 to 3, and cancelling releases it. Start subscribes to each
 * config's cancel and lock events to keep the ready labels, prompt buttons, enter-race buttons and
 * placeholder cars in step. Once every active slot is locked, Update copies all human choices into
 * GameSetupInfo and starts the race.
 */
using System.Collections.Generic;
using UnityEngine;

public class NGUISelectCarScreen : NGUIBaseScreen
{
	/// <summary>
	/// Start, the input checks and the lock timing index slots 0 to 3 directly, so this array needs
	/// at least four entries.
	/// </summary>
	public UICarConfigControl[] carConfigs;
	public UIKeyButton[] toSelectCarButtonLabels; // The buttons to change from selecting track to selecting cars.
	public UIKeyButton[] enterRaceButtons; // The buttons to instantiate new cars.
	public UILabel[] readyLabels; // The labels to indicate when a player is ready.
	/// <summary>
	/// Indexed from slot 1, like enterRaceButtons: entry index-1 belongs to slot index, because
	/// slot 0 has neither.
	/// </summary>
	public GameObject[] fakeCars;
	
	public UIButton prevButton;
	public UIButton numLapsButton;
	
	private UILabel numLapsLabel;
	private string numLapsTextTemplate = string.Empty;
	private int numLaps = 3;
	
    public override ScreenType Type
	{
		get
		{
			return ScreenType.SelectCar;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		Init();
		
		// Start runs Init before these subscriptions, so numLapsLabel is cached before any lap
		// click can use it.
		UIEventListener.Get( prevButton.gameObject ).onClick += OnPrev;
		UIEventListener.Get( numLapsButton.gameObject ).onClick += OnChangeNumLaps;
		FinishedFadingOut += OnFinishedFadingOut;
		FinishedFadingIn += OnFinishedFadingIn;
		
		for ( int i = 0; i < 4; ++i )
		{
			carConfigs[i].CancelParticipation += OnCancelParticipation;
			carConfigs[i].CarSelectionLockChanged += OnCarSelectionLockChanged;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateFading();
		
		if ( !fadingOut )
		{
			UpdateInputs();
		}
		
		// The value is above zero only when every active slot is locked. It then goes straight to
		// the race.
		if ( TimeWithAllPlayersLocked() > 0.0f )
		{
			OnNext( null );
		}
		
		// Cancelling slot 0 deactivates it, which sends the screen back to track selection on the
		// next frame unless a fade-out is already running.
		if ( !carConfigs[0].gameObject.activeSelf && !fadingOut )
		{
			OnPrev( null );
		}
	}
	
	protected override void Init()
	{
		base.Init();
		
		// We'll just use the first UILabel.
		numLapsLabel = numLapsButton.GetComponentsInChildren<UILabel>( true )[0];
	}
	
	public override void ActivateScreen()
	{
		base.ActivateScreen();
		
		carConfigs[0].gameObject.SetActive( true );
		carConfigs[0].ResetInputs();
		
		// The localized template gets the lap count through string.Format, both here and in
		// OnChangeNumLaps, which keeps using the stored template.
		numLapsTextTemplate = Localization.instance.Get( "Laps_Num" );
		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		numLaps = GameSetupInfo.NumLapsForRaceType( gameInfo.RaceType, gameInfo.LevelName );
		
		string numLapsText = string.Format( numLapsTextTemplate, numLaps );
		numLapsLabel.text = numLapsText;
	}

	public override void PostActivation()
	{
		base.PostActivation();
		
		// Also set the first car information info.
		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		// Slot 0 takes the user's name and input type. The three zeros are passed as given; the
		// third one is the slot index, matching AddNewCarConfig.
		carConfigs[0].FillInitialInfo( gameInfo.User.Name, 0, 0, 0, GameSetupInfo.Instance.User.InputType );
		
		// Resets slots 1 to 3 to free, so each activation starts with only the first player
		// joined.
		for ( int i = 1; i < carConfigs.Length; ++i )
		{
			if ( carConfigs[i] != null )
			{
				carConfigs[i].gameObject.SetActive( false );
			}
		}
		
		for ( int i = 0; i < readyLabels.Length; ++i )
		{
			readyLabels[i].enabled = false;
		}
		
		for ( int i = 0; i < fakeCars.Length; ++i )
		{
			fakeCars[i].gameObject.SetActive( true );
		}
		
		// Ajust the buttons.
		toSelectCarButtonLabels[0].gameObject.SetActive( true );
		toSelectCarButtonLabels[0].forceInputType = carConfigs[0].PlayerInputType;
		toSelectCarButtonLabels[0].UpdateKeySprite();
		
		// Only slot 0 shows its select-car prompt. Every other slot instead shows the enter-race
		// button at index i-1, so enterRaceButtons needs at least Length-1 entries.
		for ( int i = 1; i < toSelectCarButtonLabels.Length; ++i )
		{
			toSelectCarButtonLabels[i].gameObject.SetActive( false );
			enterRaceButtons[i-1].gameObject.SetActive( true );
		}
		
		// Disable UI background because it has its own one.
		SetCareerBackground( false );
	}

	public override void DeactivateScreen()
	{
		base.DeactivateScreen();

		if ( menuManager != null )
		{
			menuManager.SceneController.MoveCameraToInitialPosition();
		}
	}
	
	protected override void UpdateScreenInputs()
	{
		// The keyboard joins only if no active slot already uses it, so one device cannot claim
		// two slots.
		if ( !InputMethodUsed( InputType.Keyboard ) && Input.GetKeyUp( KeyCode.Return ) )
		{
			AddNewCarConfig( InputType.Keyboard );
		}
		
		// Check for each joystick.
		for ( int i = 1; i < 4; ++i )
		{
			// Loop values 1 to 3 are cast to input types and read gamepads 0 to 2. For example, i
			// = 2 checks gamepad 1 and joins with (InputType)2.
			InputType type = (InputType)i;
			if ( !InputMethodUsed( type ) )
			{
				string number = ( i - 1 + 1 ).ToString();
				string controlBoost = "Boost" + number;
				string controlStart = "Start" + number;
				
				int gamePad = i - 1;
				XInputDotNetPure.GamePadState state = XInputDotNetPure.GamePad.GetState( (XInputDotNetPure.PlayerIndex)gamePad );
				bool pressed = state.Buttons.A == XInputDotNetPure.ButtonState.Pressed ||
				               state.Buttons.Start == XInputDotNetPure.ButtonState.Pressed;
				if ( pressed )
				{
					AddNewCarConfig( type );
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the shortest lock time among active slots. Any active unlocked slot counts as 0, so
	/// the result is 0 until everyone is locked. Example: slot 0 locked 1.2 s, slot 2 locked 0.4 s
	/// gives 0.4; an unlocked slot 1 would make it 0.
	/// </summary>
	float TimeWithAllPlayersLocked()
	{
		float minTime = carConfigs[0].CarSelectionLocked ? carConfigs[0].TimeInLockedState : 0.0f;
		for ( int i = 1; i < 4; ++i )
		{
			if ( carConfigs[i].gameObject.activeInHierarchy )
			{
				float tempTime = carConfigs[i].CarSelectionLocked ? carConfigs[i].TimeInLockedState : 0.0f;
				minTime = Mathf.Min( minTime, tempTime );
			}
		}
		
		return minTime;
	}
	
	bool InputMethodUsed( InputType inputType )
	{
		bool ret = false;
		for ( int i = 0; i < 4; ++i )
		{
			if ( carConfigs[i].gameObject.activeSelf && carConfigs[i].PlayerInputType == inputType )
			{
				ret = true;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Starts at 1 because slot 0 is never free. Returns -1 when slots 1 to 3 are all active, and
	/// AddNewCarConfig then does nothing.
	/// </summary>
	int GetFirstFreeCarConfig()
	{
		for ( int i = 1; i < 4; ++i )
		{
			if ( !carConfigs[i].gameObject.activeSelf )
			{
				return i;
			}
		}
		
		return -1;
	}
	
	void AddNewCarConfig( InputType inputType )
	{
		int index = GetFirstFreeCarConfig();
		if ( index > 0 )
		{
			// The label is one-based: slot 2 becomes "Player 3".
			string name = string.Format( "Player {0}", index + 1 );
			carConfigs[index].gameObject.SetActive( true );
			carConfigs[index].FillInitialInfo( name, 0, 0, index, inputType );
			enterRaceButtons[index - 1].gameObject.SetActive( false );
			fakeCars[index - 1].gameObject.SetActive( false );
			
			// Also change the button to player to select car.
			toSelectCarButtonLabels[index].gameObject.SetActive( true );
			toSelectCarButtonLabels[index].forceInputType = inputType;
			toSelectCarButtonLabels[index].UpdateKeySprite();
		}
	}

	void FillInPlayersInfo()
	{		
		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		int totalPlayers = GameSetupInfo.NumPlayersForEventType( gameInfo.RaceType );
		// Players is cleared and then rebuilt with the humans before FillQuickRaceInfo runs, so
		// that call sees the human entries.
		gameInfo.NumPlayers = totalPlayers;
		gameInfo.Players.Clear();

		FillHumanPlayersInfo( gameInfo );
		gameInfo.FillQuickRaceInfo();
	}
	
	void FillHumanPlayersInfo( GameSetupInfo setupInfo )
	{
		// First add the local player.
		setupInfo.Players.Add( GetPlayerInfo( 0, setupInfo.User.Name ) );
		
		// Add possible other local players.
		// Store all the active player indexes.
		List<int> playerIndexes = new List<int>();
		for ( int i = 1; i < 4; ++i )
		{
			if ( carConfigs[i].gameObject.activeSelf )
			{
				playerIndexes.Add( i );
			}
		}
		
		for ( int i = 0; i < playerIndexes.Count; ++i )
		{
			// Active slots are added in ascending order after slot 0. Slot 0's name comes from the
			// user, the others from their config labels.
			PlayerSetupInfo playerInfo = GetPlayerInfo( playerIndexes[i], carConfigs[playerIndexes[i]].playerNameLabel.text );
			setupInfo.Players.Add( playerInfo );
		}
		
		// Set the correct class to one player.
		setupInfo.CarClass = GameDatabase.Instance.Vehicles.GetVehicleClass( setupInfo.Players[0].VehicleInfo.VehicleName );
		
		// Get the total human players.
		setupInfo.NumPlayers = Mathf.Max( setupInfo.NumPlayers, setupInfo.Players.Count );
	}
	
	PlayerSetupInfo GetPlayerInfo( int index, string name )
	{
		return new PlayerSetupInfo
		{
			Name = name,
			InputType = carConfigs[index].PlayerInputType,
			VehicleInfo =
			{
				VehicleName = carConfigs[index].CarName,
				Paintjob = carConfigs[index].PaintjobName,
				VehicleColor = carConfigs[index].CarColor,
				SecondaryColor = carConfigs[index].SecondaryColor
			}
		};
	}
	
	public void OnNext( GameObject go )
	{
		FillInPlayersInfo();
		menuManager.StartRace();
	}
	
	public void OnPrev( GameObject go )
	{
		menuManager.ChangeScreen( ScreenType.SelectTrack );
	}
	
	public void OnChangeNumLaps( GameObject go )
	{
		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		if ( gameInfo.RaceType == RaceType.Race )
		{
			// Cycles 1 to 5 and never reaches 0. For example, 3 becomes 4, and 5 becomes 6 % 6 =
			// 0, which is reset to 1. Other race types leave the count unchanged.
			numLaps = ( numLaps + 1 ) % 6;
			if ( numLaps == 0 )
			{
				numLaps = 1;
			}
			
			gameInfo.NumLaps = numLaps;
			string numLapsText = string.Format( numLapsTextTemplate, numLaps );
			numLapsLabel.text = numLapsText;
		}
	}
	
	public void OnCancelParticipation( UICarConfigControl control )
	{
		int index = 0;
		// Linear search for the sender's slot; an index of 4 means the control is not in the first
		// four slots.
		for ( ; index < 4; ++index )
		{
			if ( carConfigs[index] == control )
			{
				break;
			}
		}
		
		if ( index == 4 )
		{
			Debug.LogError( "Wrong index for the control!" );
			return;
		}
		
		control.gameObject.SetActive( false );
		// Only slots 1 to 3 get their enter-race button and placeholder car back.
		if ( index > 0 )
		{
			enterRaceButtons[index - 1].gameObject.SetActive( true );
			fakeCars[index - 1].gameObject.SetActive( true );
		}
		
		toSelectCarButtonLabels[index].gameObject.SetActive( false );
	}
	
	public void OnCarSelectionLockChanged( UICarConfigControl control )
	{
		int index = 0;
		for ( ; index < 4; ++index )
		{
			if ( carConfigs[index] == control )
			{
				break;
			}
		}
		
		if ( index == 4 )
		{
			Debug.LogError( "Wrong index for the control!" );
			return;
		}
		
		bool isLocked = carConfigs[index].CarSelectionLocked;
		// While a slot is locked its ready label shows and its select-car prompt is disabled.
		readyLabels[index].enabled = isLocked;
		toSelectCarButtonLabels[index].enabled = !isLocked;
	}
	
	public void OnFinishedFadingIn( BaseScreen screen )
	{
		for ( int i = 0; i < carConfigs.Length; ++i )
		{
			carConfigs[i].UpdateSkinsButtonAvailability();
		}
		
		// The laps button is enabled only for Race, the same condition OnChangeNumLaps checks.
		numLapsButton.isEnabled = ( GameSetupInfo.Instance.RaceType == RaceType.Race );
	}
	
	public void OnFinishedFadingOut( BaseScreen screen )
	{
		for ( int i = 0; i < carConfigs.Length; ++i )
		{
			carConfigs[i].gameObject.SetActive( false );
		}
		
		for ( int i = 0; i < fakeCars.Length; ++i )
		{
			fakeCars[i].gameObject.SetActive( false );
		}
	}
}
