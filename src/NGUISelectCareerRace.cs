/*
 * Runs the career event-selection screen for the episode chosen earlier. It lists each event's
 * race type, track, points and unlock requirement, and lets the player pick one by mouse or
 * gamepad. The option buttons double as the gamepad-navigable widgets, laid out as rows of three.
 * Each event has an info overlay, made of the button's first label and sliced sprite, whose alpha
 * is faded by a per-event interpolator advanced in Update. Choosing an event writes its table
 * entry into GameSetupInfo and starts the race.
 */
using UnityEngine;

public class NGUISelectCareerRace : NGUIBaseScreen
{
	public float infoShowingTime = 0.5f;
	public float changeRaceSoundVolume = 1.0f;
	
	public UIButton backButton;
	public UIButton nextButton;
	public UIButton infoButton;
	public GameObject[] optionButtons;
	public UILabel[] pointsLabels;
	public AudioClip changeRaceSound;
	
	private UISlicedSprite[] buttonBackgrounds;
	private UILabel[] buttonLabels;
	private float[] eventInfoAlpha;
	private TimedFloatInterpolator[] eventInfoAlphaInterps;
	
	public override ScreenType Type
	{
		get
		{
			return ScreenType.SelectCareerRace;
		}
	}

	void Start() 
	{
		UIEventListener.Get( backButton.gameObject ).onClick += OnGoBack;
		UIEventListener.Get( nextButton.gameObject ).onClick += OnRaceSelected;
		UIEventListener.Get( infoButton.gameObject ).onClick += OnShowEventInfo;
		for ( int i = 0; i < optionButtons.Length; ++i )
		{
			UIEventListener.Get( optionButtons[i] ).onClick += OnRaceSelected;
		}
		
		// iterativeWidgets is filled before Init runs, so gamepad focus order matches the
		// optionButtons order.
		iterativeWidgets = new GameObject[optionButtons.Length];
		for ( int i = 0; i < optionButtons.Length; ++i )
		{
			iterativeWidgets[i] = optionButtons[i];
		}
		
		Init();
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateFading();
		
		if ( !fadingOut )
		{
			UpdateInputs();
		}
		
		UpdateEventInfoAlphas( Time.deltaTime );
	}
	
	protected override void Init()
	{
		base.Init();
		
		int numEvents = optionButtons.Length;
		buttonBackgrounds= new UISlicedSprite[numEvents];
		buttonLabels = new UILabel[numEvents];
		eventInfoAlpha = new float[numEvents];
		eventInfoAlphaInterps = new TimedFloatInterpolator[numEvents];
		
		for ( int i = 0; i < numEvents; ++i )
		{
			UISlicedSprite[] sprites = optionButtons[i].GetComponentsInChildren<UISlicedSprite>( true );
			UILabel[] labels = optionButtons[i].GetComponentsInChildren<UILabel>( true );
			// Only the first sprite and label under each button are used as the overlay.
			DebugUtils.Assert( sprites.Length > 0 && labels.Length > 0, "Couldn't find the label or the sprite for button " + i );
			
			buttonBackgrounds[i] = ( sprites.Length > 0 ) ? sprites[0] : null;
			buttonLabels[i] = ( labels.Length > 0 ) ? labels[0] : null;
			
			eventInfoAlpha[i] = 0.0f;
			// Each interpolator exists from the start, so UpdateEventInfoAlphas can check Active
			// before any overlay has been shown.
			eventInfoAlphaInterps[i] = new TimedFloatInterpolator( InterpolationType.Sine ); // Just random interpolators so we don't hit an assert.
		}
	}
	
	public override void PostActivation()
	{
		if ( !Initialized )
		{
			Init();
		}
		
		Localization localization = Localization.instance;
		CareerProgressTable careerProgressTable = GameDatabase.Instance.Career;
		TracksTable tracksTable = GameDatabase.Instance.Tracks;
		CareerInfo careerInfo = GameSetupInfo.Instance.User.CareerProgress;
		int currentEpisode = menuManager.EpisodesManager.CurrentEpisode;
		
		// Focus resets to the first event each time, and the episodes manager is told so its
		// highlight matches.
		focusedWidget = 0;
		menuManager.EpisodesManager.FocusEventInCurrentEpisode( focusedWidget );
		
		for ( int i = 0; i < buttonLabels.Length; ++i )
		{
			// Disabled here, but UpdateEventInfoAlphas re-enables it each frame whenever that
			// event's alpha is nonzero.
			buttonBackgrounds[i].enabled = false;
			
			CareerProgressTable.CareerRaceEntry entry = careerProgressTable[currentEpisode, i];
			TracksTable.TrackEntry trackEntry = tracksTable[entry.track];
			string trackName;
			if ( trackEntry != null )
			{
				trackName = localization.Get( trackEntry.localizedName );
			}
			else
			{
				// When the tracks table has no entry, the raw track key is localized instead.
				trackName = localization.Get( entry.track );
			}
			string raceType = EnumStrings.ToLocalizedString( entry.raceType );
			int points = careerInfo.GetPointsInEvent( currentEpisode, i );
			int maxPoints = 10;
			
			string starsToUnlockText = string.Empty;
			if ( !entry.unlocked )
			{
				int starsToUnlock = GameConstants.StarsToUnlockEventsInEpisode[i];
				int totalPoints = careerInfo.GetTotalPointsInEpisode( currentEpisode );
				string unlockText = localization.Get( "_Points_Needed_To_Unlock" );
				// Shows the remaining shortfall: a requirement of 20 with 12 points earned in the
				// episode gives 8.
				starsToUnlockText = string.Format( unlockText, starsToUnlock - totalPoints );
			}
			
			string infoText = localization.Get( "Event_Info_Career" );
			string buttonText = string.Format( infoText, raceType, trackName, points, maxPoints );
			buttonText = buttonText + "\n\n" + starsToUnlockText;
			buttonLabels[i].text = buttonText;
			
			string pointsText = localization.Get( "_Slash_Points" );
			string pointsLabelText = string.Format( pointsText, points, maxPoints );
			pointsLabels[i].text = pointsLabelText;
		}
		
		SetCareerBackground( true, false);
	}
	
	public override void DeactivateScreen()
	{
		base.DeactivateScreen();
		HideEventInfo();
	}

	protected override void UpdateInputs()
	{
		// Both timers advance every frame, before inputs are gathered, so the cooldown checks
		// below compare against current values.
		timeSinceLastMove += Time.deltaTime;
		timeSinceLastPress += Time.deltaTime;
		GatherInputs();
		UpdateScreenInputs();
	}
	
	protected override void UpdateScreenInputs()
	{
		// We want it to be a bit bigger than 0.1.
		if ( timeSinceLastPress < 0.2f )
		{
			return;
		}
		
		// Actions

		if ( aPressed )
		{
			OnRaceSelected( iterativeWidgets[focusedWidget] );
			timeSinceLastPress = 0.0f;
			
			// Play/activate next button.
			UIButtonSound sound = nextButton.GetComponent<UIButtonSound>();
			if ( sound != null && sound.audioClip != null )
			{
				NGUITools.PlaySound( sound.audioClip, sound.volume );
			}
		}
		
		if ( bPressed )
		{
			OnGoBack( null );
			timeSinceLastPress = 0.0f;
		}
		
		if ( xPressed )
		{
			ShowEventInfo();
			timeSinceLastPress = 0.0f;
		}
		
		// Navigation
		
		if ( timeSinceLastMove < timeToChangeControl )
		{
			return;
		}
		
		EpisodesEventsManager eventsManager = menuManager.EpisodesManager;

		if ( horizontalAxis < -0.5f ) // Left
		{
			FocusControl( iterativeWidgets[focusedWidget], false );
			// Wraps around: moving left from 0 goes to the last widget.
			focusedWidget = ( focusedWidget > 0 ) ? ( focusedWidget - 1 ) : iterativeWidgets.Length - 1;
			FocusControl( iterativeWidgets[focusedWidget], true );
			eventsManager.FocusEventInCurrentEpisode( focusedWidget );
			HideEventInfo();
			
			if ( changeRaceSound != null )
			{
				NGUITools.PlaySound( changeRaceSound, changeRaceSoundVolume );
			}
			timeSinceLastMove = 0.0f;
		}
		
		else if ( horizontalAxis > 0.5f ) // Right
		{
			FocusControl( iterativeWidgets[focusedWidget], false );
			focusedWidget = ( focusedWidget + 1 ) % iterativeWidgets.Length;
			FocusControl( iterativeWidgets[focusedWidget], true );
			eventsManager.FocusEventInCurrentEpisode( focusedWidget );
			HideEventInfo();
			
			if ( changeRaceSound != null )
			{
				NGUITools.PlaySound( changeRaceSound, changeRaceSoundVolume );
			}
			timeSinceLastMove = 0.0f;
		}

		// This check is separate from the horizontal one, so a diagonal input can move along both
		// axes in the same frame.
		if ( verticalAxis < -0.5f ) // Up
		{
			FocusControl( iterativeWidgets[focusedWidget], false );
			// Moves one row of three. With six widgets, 1 - 3 = -2 wraps to 4, and moving down
			// from 4 gives 7 % 6 = 1.
			focusedWidget -= 3;
			if ( focusedWidget < 0 )
			{
				focusedWidget += iterativeWidgets.Length;
			}
			FocusControl( iterativeWidgets[focusedWidget], true );
			eventsManager.FocusEventInCurrentEpisode( focusedWidget );
			HideEventInfo();
			
			if ( changeRaceSound != null )
			{
				NGUITools.PlaySound( changeRaceSound, changeRaceSoundVolume );
			}
			timeSinceLastMove = 0.0f;
		}
		
		else if ( verticalAxis > 0.5f ) // Down
		{
			FocusControl( iterativeWidgets[focusedWidget], false );
			focusedWidget = ( focusedWidget + 3 ) % iterativeWidgets.Length;
			FocusControl( iterativeWidgets[focusedWidget], true );
			eventsManager.FocusEventInCurrentEpisode( focusedWidget );
			HideEventInfo();
			
			if ( changeRaceSound != null )
			{
				NGUITools.PlaySound( changeRaceSound, changeRaceSoundVolume );
			}
			timeSinceLastMove = 0.0f;
		}
	}

	void ShowEventInfo()
	{
		int index = focusedWidget;
		
		// Toggles the overlay. A hidden overlay fades from 0 to 1 and its event is hidden on
		// screen; otherwise it fades out from its current alpha and the event is shown again.
		if ( eventInfoAlpha[index] == 0.0f )
		{
			eventInfoAlphaInterps[index].Init( 0.0f, 1.0f, infoShowingTime );
			menuManager.EpisodesManager.HideEventInScreen( index, true );
		}
		else
		{
			eventInfoAlphaInterps[index].Init( eventInfoAlpha[index], 0.0f, infoShowingTime );
			menuManager.EpisodesManager.HideEventInScreen( index, false );
		}
	}
	
	void HideEventInfo()
	{
		for ( int i = 0; i < eventInfoAlpha.Length; ++i )
		{
			// Only overlays that are at least partly visible are faded out, so hidden ones don't
			// restart their interpolators.
			if ( eventInfoAlpha[i] != 0.0f )
			{
				eventInfoAlphaInterps[i].Init( eventInfoAlpha[i], 0.0f, infoShowingTime );
				menuManager.EpisodesManager.HideEventInScreen( i, false );
			}
		}
	}
	
	void UpdateEventInfoAlphas( float dt )
	{
		for ( int i = 0; i < eventInfoAlpha.Length; ++i )
		{
			if ( eventInfoAlphaInterps[i].Active )
			{
				// The interpolated value is clamped to [0, 1]. An alpha of exactly 0 disables both
				// widgets rather than drawing them invisibly.
				eventInfoAlpha[i] = Mathf.Clamp01( eventInfoAlphaInterps[i].Update( dt ) );
			}
			
			bool enabled = ( eventInfoAlpha[i] != 0.0f );
			buttonLabels[i].enabled = enabled;
			buttonBackgrounds[i].enabled = enabled;
			
			if ( enabled )
			{
				buttonLabels[i].alpha = eventInfoAlpha[i];
				buttonBackgrounds[i].alpha = eventInfoAlpha[i];
			}
		}
	}

	public void OnRaceSelected( GameObject obj )
	{
		// The event index comes from the final character of the GameObject name, read as a
		// one-based digit. A name ending in '3' gives 2. The assert expects 0 to 5.
		char letter = obj.name[obj.name.Length-1];
		int index = (int)letter - (int)'0' - 1;
		
		DebugUtils.Assert( index >= 0 && index < 6, "Option selected out of bounds?!" );

		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		gameInfo.CareerEventIndex = index;
		// The episode comes from GameSetupInfo.CareerEpisode, which the episode screen sets before
		// opening this one.
		int episodeIndex = GameSetupInfo.Instance.CareerEpisode;
		
		CareerProgressTable.CareerRaceEntry entry = GameDatabase.Instance.Career[episodeIndex, index];
		gameInfo.FillRaceInfo( entry );
		
		menuManager.StartRace();
	}
	
	public void OnGoBack( GameObject go )
	{	
		// Along with the screen change, the episode is closed and the episodes view is moved back
		// into view for the episode list.
		menuManager.ChangeScreen( ScreenType.SelectEpisode );
		menuManager.EpisodesManager.CloseCurrentEpisode();
		menuManager.EpisodesManager.MoveToVisiblePosition();
	}
	
	public void OnShowEventInfo( GameObject go )
	{
		ShowEventInfo();
	}
}
