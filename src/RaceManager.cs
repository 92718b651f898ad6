/*
 * Runs one race scene from setup to exit as a state machine driven by Update: WaitingToStart leads
 * to CountDown, then Playing, then WaitingOnlinePlayersToFinish when online, then Finished, with
 * InTutorialScreen taking over in tutorial games. Awake builds a car for each entry in
 * GameSetupInfo and ties local players to cameras and cloned HUDs, Start wires the UI panels and
 * starts replay recording, and the first Update runs the AI race script setup. While playing, the
 * players are re-sorted every frame, elimination and time attack rules are applied, and finishing
 * fills GameSetupInfo.Results before the replay loop starts. Menu, restart and next career event
 * requests only set flags; the end of Update tears down and loads the next scene.
 */
using System.Collections.Generic;
using UnityEngine;

public delegate void RaceManagerDelegate( RaceManager raceMgr );

// The main class that controls the game logic during a race.
public class RaceManager : MonoBehaviour
{
	/// <summary>
	/// Race seconds at which the first elimination happens in Elimination and Evade games; each
	/// later one comes timeBetweenEliminations seconds after the previous scheduled one.
	/// </summary>
	public float timeForFirstElimination = 30.0f;
	public float timeBetweenEliminations = 15.0f;
	
	/// <summary>
	/// Countdown timings and sprite scales, passed unchanged to HUD.ShowCountdownSprite for the
	/// numbers and for the final "go" sprite.
	/// </summary>
	public const float CountDownNumberDuration    = 1.0f;
	public const float CountDownNumberFadeTime    = 0.5f;
	public const float CountDownGoDuration        = 1.5f;
	public const float CountDownGoFadeTime        = 1.0f;
	public const float CountDownInitialScale      = 1.1f;
	public const float CountDownFinalScale        = 0.9f;
	
	/// <summary>
	/// CanUseHorn compares hornTimer against this; hornTimer grows only while the race is playing
	/// and not paused.
	/// </summary>
	public const float MinTimeBetweenHornUses     = 10.0f;
	
	/// <summary>
	/// Once TimeUntilNextElimination drops below this many seconds, the local HUDs show a
	/// seconds-to-elimination message every frame.
	/// </summary>
	public const float timeToStartEliminationCountdown = 5.0f;
	
	public const float TimeFadingWhenRaceFinishes = 3.0f;
	public const float InitialFadeTime = 3.0f;
	/// <summary>
	/// Compared against a squared distance so SetupTimeAttack needs no square root.
	/// </summary>
	public const float MaxDistFromStartToDisableCheckpointSq = 2500.0f;	// 50 units from the start
	
	public UIPanel waitingToStartPanel;
	public UIPanel finishedPanel;
	public UIPanel pausePanel;
	public UIPanel replayPanel;
	public UIPanel tutorialPanel;
	public UIPanel photoScreenPanel;
	public UIPanel tutorialHintPanel;
	public UIPanel careerResultsPanel;
	
	public Cubemap levelCubemap;
	public bool isNightLevel = false;
	
	public event RaceManagerDelegate PauseChanged;
	
	/// <summary>
	/// Becomes true only at the end of Start, after panels, replay recording and cameras are set
	/// up.
	/// </summary>
	private bool initialized = false;
	public bool Initialized
	{
		get { return this.initialized; }
	}

	// Localization table.
	private Localization localization;
	
	/// <summary>
	/// One HUD per local human player, indexed like localPlayerIndexes: huds[0] is the HUD found in
	/// the scene and the rest are clones of it.
	/// </summary>
	private HUD[] huds;
	private PauseScreen pauseScreen;
	private FinishedScreen finishedScreen;
	private InGameTutorialScreen tutorialScreen;
	private PlayerNamesPanel playerNamesPanel;
	private CareerResultsScreen careerResultsScreen;
	/// <summary>
	/// Counts local human players; Awake also uses its running value as the camera slot for the
	/// next local player.
	/// </summary>
	private int numLocalPlayers;
	
	private RaceState state = RaceState.WaitingToStart;
	public RaceState State
	{
		get { return this.state; }
	}
	
	private bool paused = false;
	public bool Paused
	{
		get { return this.paused; }
		// Pausing only takes effect while Playing and when the value actually changes, so repeated
		// sets raise PauseChanged once. Online games keep timeScale at 1, so the world keeps
		// moving and only the race clocks and player states stop.
		set
		{
			if( state == RaceState.Playing && paused != value )
			{
				paused = value;
				
				if( PauseChanged != null )
				{
					PauseChanged( this );
				}

				if ( GameSetupInfo.Instance.GameType != GameType.Online )
				{
					Time.timeScale = paused ? 0.0f : 1.0f;
				}
			}
		}
	}
	
	private float raceTime = 0.0f;
	public float RaceTime
	{
		get { return this.raceTime; }
	}
	
	private float timeLeft;
	public float TimeLeft
	{
		get { return this.timeLeft; }
		internal set { this.timeLeft = value; }
	}
	
	/// <summary>
	/// Three numbers of CountDownNumberDuration each; UpdateWaitingToStart resets it to the same
	/// value before each countdown.
	/// </summary>
	private float countdownTimer = CountDownNumberDuration * 3.0f;
	public float CountdownTimer
	{
		get { return this.countdownTimer; }
		internal set { this.countdownTimer = value; }
	}
	
	private RespawnManager respawnManager;
	
	private LogicPlayer[] players;
	public int NumPlayers
	{
		get { return ( this.players != null ) ? this.players.Length : 0; }
	}
	
	/// <summary>
	/// Player order used for the live leaderboard while racing and, after the finish, for the
	/// results table and FillRaceResults.
	/// </summary>
	private List<LogicPlayer> playersSortedByPos;
	
	private int numPlayersEliminated = 0;
	public int NumPlayersEliminated
	{
		get { return this.numPlayersEliminated; }
	}
	
	private PickUpManager pickUpManager;
	private StartGrid startGrid;
	
	public bool InReplay
	{
		// False when no ReplayManager exists, which is the case in StatsGathering races.
		get { return ( this.replayManager != null ) ? this.replayManager.Replaying : false; }
	}
	
	public PickUpManager PickUpManager
	{
		get { return this.pickUpManager; }
	}
	
	public ReplayCameraManager ReplayCameraManager
	{
		get { return this.replayCameraManager; }
	}
	
	private EvadeObstaclesManager evadeObstaclesMgr;
	public EvadeObstaclesManager EvadeObstaclesMgr
	{
		get { return this.evadeObstaclesMgr; }
	}
	
	/// <summary>
	/// Pause button state from the previous frame, used by CheckPauseInputs to detect a release.
	/// </summary>
	private bool pressingPauseButton;

	private CameraManager cameraManager;
	public CameraManager CameraManager
	{
		get { return this.cameraManager; }
	}
	
	private TopDownCamera[] topDownCams;
	private ThirdPersonCamera[] thirdPersonCams;
	private PreRaceCamera preRaceCam;
	private PowerUpFocusCamManager powerUpFocusCamManager;
	
	/// <summary>
	/// Requests set by GoBackToMenu, RestartRace and GoToNextCareerEvent; they are acted on at the
	/// end of Update, after the state update has run.
	/// </summary>
	private bool goBackToMenu;
	private bool restartRace;
	private bool goToNextCareerEvent;
	
	public List<LogicPlayer> PlayersSortedByPos
	{
		get { return this.playersSortedByPos; }
	}
	
	public RaceType RaceType
	{
		get
		{
			return GameSetupInfo.Instance.RaceType;
		}
	}
	
	private float hornTimer = 0;
	public float HornTimer
	{
		get { return this.hornTimer; }
		internal set { this.hornTimer = value; }
	}
	
	/// <summary>
	/// With MinTimeBetweenHornUses of 10, the horn is available once 10 seconds of unpaused race
	/// time have gone by since hornTimer was last set.
	/// </summary>
	public bool CanUseHorn
	{
		get { return this.hornTimer >= MinTimeBetweenHornUses; }
	}
	
	/// <summary>
	/// PostStartInitialization runs on the first Update, after every object's Start has run.
	/// </summary>
	private bool postStartInitDone = false;
	private RaceScript raceScript;
	
	// Multiplayer.
	private OnlineLobby lobby;
	public bool IsLobbyOwner
	{
		// Offline games have no lobby, so the local machine is treated as the owner.
		get { return this.lobby != null ? lobby.IsLobbyOwner() : true; }
	}
	
	/// <summary>
	/// Set by ForcePlayerFinishRace so UpdateFinished re-sorts the players and redraws the results
	/// table on the next frame.
	/// </summary>
	private bool haveToUpdateFinishTimes = false;
	/// <summary>
	/// Set from outside through the property; online games leave WaitingToStart only when it
	/// becomes true.
	/// </summary>
	private bool allPlayersInGame = false;
	public bool AllPlayersInGame
	{
		get { return this.allPlayersInGame; }
		set { this.allPlayersInGame = value; }
	}
	
	/// <summary>
	/// Set from outside through the property; when true the race ends even if the local checks in
	/// CheckRaceFinished do not pass.
	/// </summary>
	private bool allPlayersFinished = false;
	public bool AllPlayersFinished
	{
		get { return this.allPlayersFinished; }
		set { this.allPlayersFinished = value; }
	}
	
	private RaceFinishReason finishReason = RaceFinishReason.Invalid;
	
	// Replay.
	private ReplayManager replayManager;
	/// <summary>
	/// Keeps UpdateFinished from starting a new fade every frame while the replay sits at its end.
	/// </summary>
	private bool waitingToFinishFadeToRestartReplay = false;
	private ReplayCameraManager replayCameraManager;
	
	// MiniMap
	private MiniMap miniMap;

	// Tutorial
	private InGameTutorialManager tutorialManager;
	
	// StatsGathering
	private StatsGatheringResults statsGatheringResults;
	
	/// <summary>
	/// The order matters: the start grid must work out its positions and the camera manager must be
	/// initialized before the cars are created and given cameras, and all players must exist before
	/// the cameras are configured for split screen.
	/// </summary>
	private void Awake()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		
		MetricsManager.Instance.RecordGameStart( setupInfo );
		
		Screen.showCursor = false;
		
		this.finishReason = RaceFinishReason.Invalid;
		
		// Lobby stays null offline, which makes IsLobbyOwner report true and IsRemoteAIPlayer
		// report false.
		if( setupInfo.GameType == GameType.Online )
		{
			this.lobby = OnlineManager.Instance != null ? OnlineManager.Instance.Lobby : null;
		}
		
		this.pickUpManager = FindObjectOfType( typeof(PickUpManager) ) as PickUpManager;
		DebugUtils.Assert( this.pickUpManager != null, "Unable to find the pick up manager in the scene!" );
		
		this.miniMap = FindObjectOfType( typeof(MiniMap ) ) as MiniMap;
		
		this.startGrid = FindObjectOfType( typeof(StartGrid) ) as StartGrid;
		// CreateVehicleForPlayer reads start positions from the grid, so they are calculated
		// before the players loop.
		this.startGrid.CalculatePlayersPos();
		
		this.cameraManager = FindObjectOfType( typeof(CameraManager) ) as CameraManager;
		this.cameraManager.Initialize();
		
		this.topDownCams = this.cameraManager.TopDownCameras;
		this.thirdPersonCams = this.cameraManager.ThirdPersonCameras;
		this.preRaceCam = FindObjectOfType( typeof(PreRaceCamera) ) as PreRaceCamera;
		
		if( this.preRaceCam != null )
		{
			this.preRaceCam.gameObject.SetActive( false );	// By default is off
		}
		
		// Player setup.
		if( setupInfo.User == null )
		{
			Debug.LogWarning( "The User info in the game setup info is null! This should only happen when running debug version" );
			setupInfo.User = new UserInfo( "Player", 0 );
		}
		
		// localPlayerIndexes maps a local slot (camera, HUD) to the index in players; with setup
		// players [human, AI, human] it becomes [0, 2].
		this.localPlayerIndexes = new List<int>( setupInfo.NumPlayers );
		
		this.players = new LogicPlayer[setupInfo.NumPlayers];
		Car[] playerCars = new Car[setupInfo.NumPlayers];
		
		for( int i = 0; i < setupInfo.NumPlayers; ++i )
		{
			// Create the car for the player.
			GameObject carGO = this.CreateVehicleForPlayer( setupInfo.Players[i], i );
			
			this.players[i] = carGO.GetComponent<LogicPlayer>();
			
			playerCars[i] = carGO.GetComponent<Car>();
			
			// Only local human players get a camera target; the n-th local player takes camera
			// slot n, counted by numLocalPlayers.
			if( BaseInputController.IsLocalPlayer( setupInfo.Players[i].InputType ) )
			{
				if( this.topDownCams != null &&
					this.topDownCams.Length > this.numLocalPlayers &&
					this.topDownCams[this.numLocalPlayers] != null )
				{
					this.topDownCams[this.numLocalPlayers].target = carGO.transform;
				}
				
				// Logic for the old presentation video.
				FollowFromSkyCamera oldIntroVideoCamera = FindObjectOfType( typeof(FollowFromSkyCamera) ) as FollowFromSkyCamera;
				
				if( oldIntroVideoCamera != null )
				{
					oldIntroVideoCamera.target = carGO.transform;
				}
				
				if( this.thirdPersonCams != null &&
					this.thirdPersonCams.Length > this.numLocalPlayers &&
					this.thirdPersonCams[this.numLocalPlayers] != null )
				{
					this.thirdPersonCams[this.numLocalPlayers].Target = carGO.transform;
				}
				
				DebugInfoManager debugInfoMgr = FindObjectOfType( typeof(DebugInfoManager) ) as DebugInfoManager;
				
				if( debugInfoMgr != null )
				{
					debugInfoMgr.playerVehicle = carGO.transform;
				}
				
				++this.numLocalPlayers;
				this.localPlayerIndexes.Add( i );
			}
			
			ReflectionsUpdater refsUpdater = carGO.GetComponent<ReflectionsUpdater>();
			
			if( refsUpdater != null && this.levelCubemap != null )
			{
				refsUpdater.defaultTrackCubemap = this.levelCubemap;
			}
		}
		
		// Set up the HUD for the first player.
		this.huds = new HUD[this.numLocalPlayers];
		
		this.huds[0] = FindObjectOfType( typeof(HUD) ) as HUD;
		DebugUtils.Assert( this.huds != null, "Unable to find a HUD object in the scene!" );
		this.huds[0].PlayerCar = playerCars[this.localPlayerIndexes[0]];
		
		// Instantiate a new HUD for each human player.
		for( int i = 1; i < this.numLocalPlayers; ++i )
		{
			// Clones share the scene HUD's parent and are reset to an identity local transform;
			// PrepareHUDs then moves and scales them into each player's view.
			GameObject playerHUD = Instantiate( this.huds[0].gameObject ) as GameObject;
			
			playerHUD.transform.parent = this.huds[0].transform.parent;
			playerHUD.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			playerHUD.transform.localRotation = Quaternion.identity;
			playerHUD.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
			playerHUD.name = "HUD " + i;
			
			this.huds[i] = playerHUD.GetComponent<HUD>();
			this.huds[i].PlayerCar = playerCars[this.localPlayerIndexes[i]];
		}

		this.PrepareHUDs();
		
		// Setup race stats.
		this.players[0].Stats = setupInfo.Results.RaceStats;
		
		// Setup the cameras. We need to do this here to ensure all the players are already initialized.
		for( int i = 0; i < this.numLocalPlayers; ++i )
		{
			// Indexed directly by local slot, so the scene must provide at least as many top-down
			// and third-person cameras as there are local players.
			this.topDownCams[i].ConfigureForMultiplePlayers( this.numLocalPlayers, i );
			this.thirdPersonCams[i].ConfigureForMultiplePlayers( this.numLocalPlayers, i );
		}

		this.SetupTimeAttack( setupInfo );

		// Setup the respawn manager.
		this.respawnManager = this.GetComponent<RespawnManager>();
		
		if( this.respawnManager == null )
		{
			this.respawnManager = this.gameObject.AddComponent<RespawnManager>();
			DebugUtils.Assert( this.respawnManager != null, "Error creating the respawn manager" );
		}
		
		// If there was no camera manager in the scene, create one.
		CameraManager cameraMgr = FindObjectOfType( typeof(CameraManager) ) as CameraManager;
		
		if( cameraMgr == null )
		{
			GameObject camMgrGO = new GameObject( "Camera Manager" );
			cameraMgr = camMgrGO.AddComponent<CameraManager>();
		}
		
		// Create the evade obstacles manager for evade games.
		if( setupInfo.RaceType == global::RaceType.Evade )
		{
			GameObject gameGO = new GameObject( "Evade Obstacles Manager" );
			this.evadeObstaclesMgr = gameGO.AddComponent<EvadeObstaclesManager>();
		}
		
		// Removed again in TearDown before the scene changes.
		PauseChanged += OnPauseChanged;
	}
	
	/// <summary>
	/// Runs after every Awake, so the players and HUDs it uses already exist. It looks up the UI
	/// screen components on the assigned panels and puts every panel into its pre-race state.
	/// </summary>
	private void Start()
	{
		this.localization = FindObjectOfType( typeof(Localization) ) as Localization;
		DebugUtils.Assert( this.localization != null, "Unable to find the localization object in the scene!" );

		this.powerUpFocusCamManager = FindObjectOfType( typeof(PowerUpFocusCamManager) ) as PowerUpFocusCamManager;
		DebugUtils.Assert( this.powerUpFocusCamManager != null, "Unable to find the power-up focus camera manager in the scene!" );
		
		bool singlePlayer = this.numLocalPlayers == 1;
		// The focus camera manager is told whether there is a single local player.
		this.powerUpFocusCamManager.Initialize( singlePlayer );
		
		this.pauseScreen = this.pausePanel.GetComponent<PauseScreen>();
		DebugUtils.Assert( this.pauseScreen != null, "The pause panel should have a PauseScreen component" );

		this.finishedScreen = this.finishedPanel.GetComponent<FinishedScreen>();
		DebugUtils.Assert( this.finishedScreen != null, "The finished panel should have a FinishScreen component" );
		
		this.careerResultsScreen = this.careerResultsPanel.GetComponent<CareerResultsScreen>();
		DebugUtils.Assert( this.careerResultsScreen != null, "The finished panel should have a FinishScreen component" );

		ReplayScreen replayScreen = this.replayPanel.GetComponent<ReplayScreen>();
		DebugUtils.Assert( replayScreen != null, "The replay panel should have a ReplayScreen component" );
		
		PhotoScreen[] photoScreens = this.photoScreenPanel.GetComponentsInChildren<PhotoScreen>( true );
		DebugUtils.Assert( photoScreens != null && photoScreens.Length > 0, "The photo screen panel should have a PhotoScreen component" );
		
		this.tutorialScreen = this.tutorialPanel.GetComponent<InGameTutorialScreen>();
		DebugUtils.Assert( this.tutorialScreen != null, "The tutorial panel should have a TutorialScreen component" );
		
		this.playerNamesPanel = FindObjectOfType( typeof(PlayerNamesPanel) ) as PlayerNamesPanel;
		DebugUtils.Assert( this.playerNamesPanel != null, "The player names panel need to exist in the InGameUI object" );
		
		// We don't sort the players the first time as it would result in
		// an OnFinished exception (input system not ready yet).
		this.playersSortedByPos = new List<LogicPlayer>( this.players.Length );
		
		for( int i = 0; i < this.players.Length; ++i )
		{
			this.playersSortedByPos.Add( this.players[i] );
		}
			
		// Leaves only the waiting-to-start panel visible and turns the HUDs off until the
		// countdown starts.
		this.SetupPanels();
		
		// StatsGathering races never record, so replayManager and replayCameraManager stay null
		// there and every replay path checks for null.
		if( this.RaceType != RaceType.StatsGathering )
		{
			this.replayManager = new ReplayManager( this );
			this.replayManager.StartRecording();
			this.replayCameraManager = FindObjectOfType( typeof(ReplayCameraManager) ) as ReplayCameraManager;
		}
		
		// In tutorial games this switches the state to InTutorialScreen, so the WaitingToStart
		// step is skipped.
		this.SetupTutorial();
		
		FadeEffect.Instance.StartFadeFromBlack( RaceManager.InitialFadeTime, null );
		
		// Just in case this wasn't done before.
		this.ActivateGameCameras();
		
		// Notify the listeners.
		AchievementsManager.Instance.GameStarts( this, GameSetupInfo.Instance );
		
		if( this.miniMap != null )
		{
			this.miniMap.ShowMiniMap( false );
		}

		// Start the race song
		MusicManager.PlayRaceSong();

		this.initialized = true;
	}
	
  	/// <summary>
  	/// Runs the setup step once, then the handler for the current state, and last any pending scene
  	/// change, each of which tears the race down and loads another scene.
  	/// </summary>
  	private void Update()
	{
		if( !this.postStartInitDone )
		{
			this.PostStartInitialization();
		}
		
		switch( this.state )
		{
		case RaceState.Playing:
			this.UpdatePlaying();
			break;
		case RaceState.WaitingToStart:
			this.UpdateWaitingToStart();
			break;
		case RaceState.CountDown:
			this.UpdateCountDown();
			break;
		case RaceState.Finished:
			this.UpdateFinished();
			break;
		case RaceState.WaitingOnlinePlayersToFinish:
			this.UpdateWaitingOnlinePlayersToFinish();
			break;
		case RaceState.InTutorialScreen:
			this.UpdateInTutorialScreen();
			break;
		default:
			DebugUtils.Assert( false, "Unknown state: " + this.state );
			break;
		}
		
		if( this.restartRace )
		{
			this.DoRestartRace();
		}
		
		if( this.goBackToMenu )
		{
			this.DoGoBackToMenu();
		}
		
		if( this.goToNextCareerEvent )
		{
			this.DoGoToNextCareerEvent();
		}
	}
	
	/// <summary>
	/// Only the Finished state does physics-step work, which keeps replay keyframe syncing in step
	/// with the fixed timestep.
	/// </summary>
	private void FixedUpdate()
	{
		switch( this.state )
		{
		case RaceState.Finished:
			{
				this.FixedUpdateFinished();
			}
			break;
		}
	}
	
	/// <summary>
	/// The AI component of player 0 (null when it has none) is handed to the race script, which is
	/// created on this object when the scene has none and is stored in the static
	/// AIPlayer.raceScript.
	/// </summary>
	private void PostStartInitialization()
	{
		AIPlayer localPlayerAI = this.players[0].GetComponent<AIPlayer>();
		this.raceScript = FindObjectOfType( typeof(RaceScript) ) as RaceScript;
		
		if( this.raceScript == null )
		{
			this.raceScript = this.gameObject.AddComponent<RaceScript>();
		}

        AIPlayer.raceScript = this.raceScript;
		AIPlayer.raceScript.Init( GameSetupInfo.Instance, localPlayerAI );
		
		this.postStartInitDone = true;
	}
	
	/// <summary>
	/// Undoes global state before a scene load: the static race script, the pause handler and a
	/// timeScale that pausing may have left at 0. Recording and playback are closed before the
	/// replay is saved, and the manager is dropped.
	/// </summary>
	private void TearDown()
	{
		AIPlayer.raceScript = null;
		this.PauseChanged -= OnPauseChanged;
		
		// Be sure the time scale is normal
		Time.timeScale = 1.0f;
		
		MetricsManager.Instance.FinishCurrentSession();
		
		if( this.replayManager != null )
		{
			if ( this.replayManager.Recording )
			{
				this.replayManager.FinishRecording();
			}
			
			if ( this.replayManager.Replaying )
			{
				this.replayManager.FinishReplay();
			}
			
			this.replayManager.SaveReplay();
			this.replayManager = null;
		}
	}
	
	/// <summary>
	/// Also called from PrepareForReplay. For time attack the clock starts from the setup's initial
	/// time, each checkpoint reward is scaled by the vehicle class factor, and any checkpoint
	/// within 50 units of the finish line is hidden; in every other race type all checkpoints are
	/// deactivated.
	/// </summary>
	private void SetupTimeAttack( GameSetupInfo setupInfo )
	{
		Object[] checkpoints = FindObjectsOfType( typeof(TimeAttackCheckpoint) );
		Track track = FindObjectOfType( typeof(Track) ) as Track;
		Vector3 finishLinePos = track.finishLine.transform.position;
		
		float checkpointTimeMult = this.GetCheckpointTimeVehicleClassMultiplier( setupInfo );
		
		if( setupInfo.RaceType == RaceType.TimeAttack )
		{
			this.timeLeft = setupInfo.TimeAttackInitialTime;
			
			// Apply the multiplier for checkpoint times and disable the checkpoint near
			// the start line.
			foreach( Object checkpointObj in checkpoints )
			{
				TimeAttackCheckpoint checkpoint = checkpointObj  as TimeAttackCheckpoint;
				
				if( checkpoint != null )
				{
					// Example: a factor of 0.85 turns a 10 second reward into 8.5 seconds.
					checkpoint.rewardTime *= checkpointTimeMult;
					
					float sqDist = ( checkpoint.transform.position - finishLinePos ).sqrMagnitude;
					
					if( sqDist < RaceManager.MaxDistFromStartToDisableCheckpointSq )
					{
						checkpoint.HideCheckpoint();
					}
				}
			}
		}
		else
		{
			// Disable all the checkpoint objects as this is not a time attack.
			foreach( Object checkpointObj in checkpoints )
			{
				TimeAttackCheckpoint checkpoint = checkpointObj as TimeAttackCheckpoint;
				
				if( checkpoint != null )
				{
					checkpoint.gameObject.SetActive( false );
				}
			}
		}
	}
	
	/// <summary>
	/// The factor falls by 5% for each step of the class enum value: value 0 gives 1.0, value 3
	/// gives 1.0 - 0.05 * 3 = 0.85.
	/// </summary>
	private float GetCheckpointTimeVehicleClassMultiplier( GameSetupInfo setupInfo )
	{
		VehicleClass vclass = setupInfo.CarClass;
		
		// Lower is better.
		int vclassFactor = (int)vclass;
		
		const float kMaxPercentage = 0.05f;
		
		// Multiply the final time by a factor between kMaxPercentage and 0 for F and A,
		// respectively.
		float multiplier = 1.0f - kMaxPercentage * vclassFactor;
		return multiplier;
	}
	
	/// <summary>
	/// In tutorial games the InGameTutorialManager is found or added on this object, the waiting
	/// panel is swapped for the tutorial panel and the race state becomes InTutorialScreen until
	/// GoToGameFromTutorial is called.
	/// </summary>
	private void SetupTutorial()
	{
		if ( GameSetupInfo.Instance.GameType != GameType.Tutorial )
		{
			return;
		}
		
		this.tutorialManager = this.gameObject.GetComponent<InGameTutorialManager>();
		
		if( this.tutorialManager == null )
		{
			this.tutorialManager = this.gameObject.AddComponent<InGameTutorialManager>();
		}
		
		this.state = RaceState.InTutorialScreen;
		
		this.waitingToStartPanel.gameObject.SetActive( false );
		this.tutorialPanel.gameObject.SetActive( true );
		
		this.tutorialManager.StartTutorial( this.tutorialScreen );
	}
	
	/// <summary>
	/// Lays the HUDs out in NGUI units of the UIRoot: two players split the view into top and
	/// bottom halves, three or four into quadrants, and each HUD is drawn at half scale. A single
	/// player keeps the HUD as placed in the scene.
	/// </summary>
	private void PrepareHUDs()
	{
		DebugUtils.Assert( this.numLocalPlayers <= 4, "How many players are there in this game!?" );
		
		if( this.numLocalPlayers <= 1 )
		{
			return;
		}
		
		// Place the HUD objects in each player's view.
		UIRoot root = FindObjectOfType( typeof(UIRoot) ) as UIRoot;
		
		const float kInvScaleFactor = 2.0f;
		
		int sizeY = root.manualHeight / 2;
		
		int resolutionHeight = root.manualHeight;
		// Width in UI units keeps the screen's aspect ratio: a 1920x1080 screen with manualHeight
		// 720 gives 1920 * 720 / 1080 = 1280, so sizeX is 640 and sizeY is 360.
		int resolutionWidth = Screen.width * resolutionHeight / Screen.height;
		
		int sizeX = resolutionWidth / 2;
		
		if( this.numLocalPlayers == 2 )
		{
			// Two players: HUD 0 centred at y = +180 and HUD 1 at y = -180 for a 720 high root,
			// matching the top and bottom views.
			this.huds[0].transform.localPosition = new Vector3( 0.0f, 0.5f * sizeY, 0.0f );
			this.huds[1].transform.localPosition = new Vector3( 0.0f, -0.5f * sizeY, 0.0f );
			
			this.huds[0].transform.localScale = new Vector3( 1.0f/kInvScaleFactor, 1.0f/kInvScaleFactor, 1.0f/kInvScaleFactor );
			this.huds[1].transform.localScale = new Vector3( 1.0f/kInvScaleFactor, 1.0f/kInvScaleFactor, 1.0f/kInvScaleFactor );
		}
		else // >= 3 and <= 4
		{
			for( int i = 0; i < this.numLocalPlayers; ++i )
			{
				// i = 0 top left, 1 top right, 2 bottom left, 3 bottom right; with sizeX 640 and
				// sizeY 360, HUD 3 goes to (320, -180).
				int ix = i % 2;
				int iy = 1 - i / 2;
				
				this.huds[i].transform.localPosition = new Vector3( ( ix - 0.5f ) * sizeX, ( iy - 0.5f ) * sizeY, 0.0f );
				this.huds[i].transform.localScale = new Vector3( 1.0f/kInvScaleFactor, 1.0f/kInvScaleFactor, 1.0f/kInvScaleFactor );
			}
		}
	}
	
	/// <summary>
	/// Per-frame race logic: handles the pause toggle, then, while not paused, advances the clocks,
	/// re-sorts the leaderboard, records the replay and checks for the end of the race.
	/// </summary>
	private void UpdatePlaying()
	{
		if( this.CheckPauseInputs() )
		{
			if( !this.Paused )
			{
				this.Paused = true;
			}
			else
			{
				// A second press while paused goes through the pause screen's resume path rather
				// than setting Paused directly.
				this.pauseScreen.OnResume( null );
			}
		}
		
		if( !this.Paused )
		{
			float dt = Time.deltaTime;
			
			this.raceTime += dt;
			this.hornTimer += dt;
			
			if( GameSetupInfo.Instance.RaceType == RaceType.TimeAttack )
			{
				// The time attack clock is clamped so it stops at zero, which CheckRaceFinished
				// treats as a timeout.
				this.timeLeft = Mathf.Max( 0.0f, this.timeLeft - dt );
			}
			
			this.UpdatePlayersPositions();
			
			if( this.replayManager != null )
			{
				this.replayManager.UpdateRecording();
			}
			
			// Check if the race finished, or the online lobby finished it.
			bool finished = this.CheckRaceFinished() || this.allPlayersFinished;
			
			if( finished )
			{
				// Online races do not finish locally at once: the local player waits, with a 180
				// second message, until AllPlayersFinished is set.
				if ( GameSetupInfo.Instance.GameType == GameType.Online )
				{
					string localizedStr = Localization.instance.Get( "Waiting_for_other_players_to_finish" );
					
					this.huds[0].ShowMessage( localizedStr, 180.0f );
					
					this.state = RaceState.WaitingOnlinePlayersToFinish;
				}
				else
				{
					this.FinishRace();
					
					this.state = RaceState.Finished;
				
					// Wait a bit and show the results.
					if( this.RaceType != RaceType.StatsGathering )
					{
						// The results screen and the replay start from
						// OnFadeToBlackAfterRaceFinished once the fade completes.
						FadeEffect.Instance.StartFadeToBlack( RaceManager.TimeFadingWhenRaceFinishes, this.OnFadeToBlackAfterRaceFinished );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Shows only the pre-race camera while waiting, and on the ready signal moves to the
	/// countdown: it places the cars on the grid, turns on the HUDs, game cameras and minimap, and
	/// plays the countdown sound.
	/// </summary>
	private void UpdateWaitingToStart()
	{
		// When the race is waiting to start, display only one camera: the pre-race camera.
		if( this.preRaceCam != null && !this.preRaceCam.gameObject.activeInHierarchy )
		{
			for( int i = 0; i < this.numLocalPlayers; ++i )
			{
				this.cameraManager.GetPlayerGameCameraObj( i ).SetActive( false );
			}
			
			this.preRaceCam.gameObject.SetActive( true );
		}

		bool arePlayersReady = false;
		
		if ( GameSetupInfo.Instance.GameType != GameType.Online )
		{
			if( Input.anyKeyDown )
			{
				arePlayersReady = true;
			}
		}
		else
		{
			arePlayersReady = this.allPlayersInGame;
		}
		
		// StatsGathering resets the car and the clock and starts the countdown at once, with no
		// input; UpdateFinished returns here for each new test run.
		if ( GameSetupInfo.Instance.RaceType == RaceType.StatsGathering )
		{
			this.ResetStatsGatheringGame();
			this.raceTime = 0.0f;
			arePlayersReady = true;
		}
		
		if( arePlayersReady )
		{
			this.state = RaceState.CountDown;
			this.countdownTimer = RaceManager.CountDownNumberDuration * 3.0f;
			// -1 matches no displayed number, so the first UpdateCountDown frame always shows a
			// number sprite.
			this.countdownSecond = -1;

			this.cameraManager.UsingSplitScreen = this.numLocalPlayers > 1;
			
			this.PlaceVehiclesInGrid();
			this.waitingToStartPanel.gameObject.SetActive( false );
			for( int i = 0; i < this.numLocalPlayers; ++i )
			{
				this.huds[i].gameObject.SetActive( true );
				this.huds[i].ShowPlatformSpecificHUD();
			}
			
			if( this.preRaceCam != null )
			{
				this.preRaceCam.FinishPreRaceCamera();
			}
			
			this.ActivateGameCameras();
			
			if( this.miniMap != null )
			{
				this.miniMap.ShowMiniMap( true );
			}
			
            if( DefaultSoundEffects.Instance != null && DefaultSoundEffects.Instance.countdownSound != null )
            {
                NGUITools.PlaySound( DefaultSoundEffects.Instance.countdownSound, DefaultSoundEffects.Instance.countdownVolume );
            }
		}
	}
	
	/// <summary>
	/// Last countdown number shown, so each sprite is shown only once.
	/// </summary>
	private int countdownSecond = 3;
	
	/// <summary>
	/// Counts down from 3 seconds, showing a number sprite each time the whole second changes, then
	/// shows "go", switches to Playing and lets every player drive.
	/// </summary>
	private void UpdateCountDown()
	{
		float dt = Time.deltaTime;
		
		this.countdownTimer -= dt;
		
		if( this.countdownTimer > 0.0f )
		{
			// Maps the remaining time to the number on screen: 2.7 gives 3, 1.2 gives 2, 0.3 gives
			// 1.
			int currSecond = Mathf.FloorToInt( this.countdownTimer ) + 1;
			
			if( currSecond != this.countdownSecond )
			{
				string spriteName = "TC_Cuenta_" + currSecond;
				
				for( int i = 0; i < this.huds.Length; ++i )
				{
					this.huds[i].ShowCountdownSprite( spriteName, RaceManager.CountDownNumberDuration, RaceManager.CountDownNumberFadeTime, RaceManager.CountDownInitialScale, RaceManager.CountDownFinalScale );
				}
				
				this.countdownSecond = currSecond;
			}
		}
		else
		{
			for( int i = 0; i < this.numLocalPlayers; ++i )
			{
				this.huds[i].ShowCountdownSprite( "TC_Cuenta_GO", RaceManager.CountDownGoDuration, RaceManager.CountDownGoFadeTime, RaceManager.CountDownInitialScale, RaceManager.CountDownFinalScale );
			}
			
			this.state = RaceState.Playing;
			this.countdownTimer = 0.0f;
			
			// Play the flag and hit the gong sound!
			this.startGrid.PlayStartRaceEffects();
			
			// Enable the players too
			for( int i = 0; i < this.players.Length; ++i )
			{
				this.players[i].State = LogicPlayer.PlayerState.Playing;
			}
		}
	}
	
	/// <summary>
	/// Keeps the race clock running, so the local finish screen shows a consistent time, until the
	/// online side reports every player finished; then it ends the race like UpdatePlaying does.
	/// </summary>
	private void UpdateWaitingOnlinePlayersToFinish()
	{
		// Just update the time till the other players finish.
		this.raceTime += Time.deltaTime;
		
		// If all are finished, go on.
		if( this.allPlayersFinished )
		{
			this.FinishRace();
					
			this.state = RaceState.Finished;
		
			// Wait a bit and show the results.
			if( this.RaceType != RaceType.StatsGathering )
			{
				FadeEffect.Instance.StartFadeToBlack( RaceManager.TimeFadingWhenRaceFinishes, this.OnFadeToBlackAfterRaceFinished );
			}
		}
	}
	
	/// <summary>
	/// Redraws the results when a remote finish time has arrived, loops the replay with a fade
	/// between runs, and in StatsGathering stores each run's results and either saves them and
	/// leaves or starts another run.
	/// </summary>
	private void UpdateFinished()
	{
		if( this.haveToUpdateFinishTimes )
		{
			this.playersSortedByPos = this.SortPlayersByResult();

			this.ShowFinishResultsOnScreen();
			this.haveToUpdateFinishTimes = false;
		}
		
		if( this.replayManager != null && this.replayManager.Replaying && this.RaceType != RaceType.StatsGathering )
		{
			this.replayManager.UpdateReplay();
			
			if( this.replayManager.EndOfReplay && !this.waitingToFinishFadeToRestartReplay )
			{
				FadeEffect.Instance.StartFadeToBlack( RaceManager.TimeFadingWhenRaceFinishes, this.OnFinishdFadeAfterReplayEnded );
				this.waitingToFinishFadeToRestartReplay = true;
			}
		}
		
		if ( this.RaceType == RaceType.StatsGathering )
		{
			this.FillInStatsGatheringResults();
			
			if ( this.statsGatheringResults.Finished )
			{
				this.statsGatheringResults.SaveToFile();
				
				this.GoBackToMenu( RaceFinishReason.QuitThroughMenu );
			}
			else
			{
				this.state = RaceState.WaitingToStart;
			}
		}
	}
	
	private void UpdateInTutorialScreen()
	{
	}
	
	/// <summary>
	/// Keyframe syncing runs only during replay playback.
	/// </summary>
	private void FixedUpdateFinished()
	{
		// If we are in replay, do the synching every two physics steps.
		if( this.replayManager != null && this.replayManager.Replaying )
		{
			this.replayManager.UpdateKeyframeSynching();
		}
	}

	public LogicPlayer GetLogicPlayer( int index )
	{
		DebugUtils.Assert( index >= 0 && index < this.players.Length, "Player index out of bounds!" );
		
		return this.players[index];
	}
	
	/// <summary>
	/// Filled in Awake; local slot n refers to players[localPlayerIndexes[n]].
	/// </summary>
	private List<int> localPlayerIndexes = new List<int>();
	
	public LogicPlayer GetLocalPlayer()
	{
		return this.GetLocalPlayer( 0 );
	}
	
	public LogicPlayer GetLocalPlayer( int index )
	{
		DebugUtils.Assert( index >= 0 && index < this.localPlayerIndexes.Count &&
						   this.localPlayerIndexes[index] >= 0 && this.localPlayerIndexes[index] < this.players.Length,
						   "Error! Index out of bounds!" );

		return this.players[this.localPlayerIndexes[index]];
	}
	
	/// <summary>
	/// Reverse lookup of localPlayerIndexes: returns the local slot, and so the camera, for a
	/// player index, or -1 for AI and remote players.
	/// </summary>
	public int GetCameraIndex( int playerIndex )
	{
		int index = -1;
		
		for( int i = 0; i < this.localPlayerIndexes.Count; ++i )
		{
			if( this.localPlayerIndexes[i] == playerIndex )
			{
				index = i;
				break;
			}
		}
		
		return index;
	}
	
	/// <summary>
	/// LogicPlayer and Car sit on the same car object, so matching game objects finds the HUD;
	/// returns null for players without a HUD.
	/// </summary>
	public HUD GetPlayerHUD( LogicPlayer player )
	{
		HUD hud = null;
		
		for( int i = 0; i < this.huds.Length; ++i )
		{
			if( this.huds[i].PlayerCar.gameObject == player.gameObject )
			{
				hud = this.huds[i];
				break;
			}
		}
		
		return hud;
	}
	
	public HUD GetPlayerHUD( Car car )
	{
		HUD hud = null;
		
		for( int i = 0; i < this.huds.Length; ++i )
		{
			if( this.huds[i].PlayerCar == car )
			{
				hud = this.huds[i];
				break;
			}
		}
		
		return hud;
	}
	
	/// <summary>
	/// Returns the scene to the race's starting conditions for playback: pickups get the recorded
	/// random seed so the same items appear, effects and dynamic objects are reset, and every car
	/// is driven by a ReplayController from its interpolated recorded start state.
	/// </summary>
	public void PrepareForReplay()
	{
		this.respawnManager.InReplay = true;
		this.waitingToFinishFadeToRestartReplay = false;
		
		if( this.miniMap != null )
		{
			this.miniMap.ShowMiniMap( false );
		}
		
		// Set the same random events that previously occurred in the race.
		if( this.pickUpManager != null )
		{
			this.pickUpManager.PrepareForRace( this.replayManager.Data.EventInfo.pickUpInitialRandomSeed );
		}
		
		// Reset the skid mark manager.
		SkidmarkManager skidMarkMgr = FindObjectOfType( typeof(SkidmarkManager) ) as SkidmarkManager;
		
		if( skidMarkMgr != null )
		{
			skidMarkMgr.Reset();
		}
		
		// Restart the start-grid effect.
		this.startGrid.Reset();
		
		this.SetupTimeAttack( GameSetupInfo.Instance );
		
		for( int i = 0; i < this.players.Length; ++i )
		{
			// Reset to initial transform, velocities, etc.
			Vector3 interpolatedPos;
			Quaternion interpolatedRot;
			Vector3 interpolatedVelocity;
			
			this.replayManager.GetInterpolatedVehicleState( i, out interpolatedPos, out interpolatedRot, out interpolatedVelocity );
			
			Car car = this.players[i].GetComponent<Car>();
			
			car.inputController = new ReplayController( car, this.replayManager );
			// The car is reset before its transform and velocity are set from the replay, so those
			// values are not overwritten.
			car.ResetCar();
			
			this.players[i].transform.position = interpolatedPos;
			this.players[i].transform.rotation = interpolatedRot;
			this.players[i].rigidbody.velocity = interpolatedVelocity;
			
			this.players[i].PrepareForReplay();
			
			AIPlayer aiPlayer = this.players[i].GetComponent<AIPlayer>();
			
			if( aiPlayer != null )
			{
				aiPlayer.Reset();
			}
		}
		
		// Destroy power up objects left on the scene.
		Object[] powerUps = FindObjectsOfType( typeof(BasePowerUpObject) );
		
		foreach( Object powerUp in powerUps )
		{
			BasePowerUpObject powerUpObj = powerUp as BasePowerUpObject;
			
			if( powerUpObj != null )
			{
				UnityEngine.Object.Destroy( powerUpObj.gameObject );
			}
		}
		
		// Show the player names again.
		this.playerNamesPanel.Reset();
		
		// Reset all the dynamic objects.
		DynamicObject[] dynamicObjs = FindObjectsOfType( typeof(DynamicObject) ) as DynamicObject[];
		
		foreach( DynamicObject dynamicObj in dynamicObjs )
		{
			dynamicObj.Reset();
		}
		
		// Stop any vibration on the controllers.
		for( int i = 0; i < 4; ++i )
		{
			XInputDotNetPure.GamePad.SetVibration( (XInputDotNetPure.PlayerIndex)i, 0.0f, 0.0f );
		}
	}
	
	/// <summary>
	/// Only changes timeScale; the Paused flag and the players' states are left as they are.
	/// </summary>
	public void PauseReplay( bool pause )
	{
		Time.timeScale = pause ? 0.0f : 1.0f;
	}
	
	public void ShowHUDMessage( int hudIndex, string text, float duration )
	{
		// Out-of-range indices are ignored, so callers may pass a slot with no HUD.
		if( hudIndex < 0 || hudIndex >= this.huds.Length )
		{
			return;
		}
		
		this.huds[hudIndex].ShowMessage( text, duration );
	}
	
	public void SetHUDMessageLabelText( string text )
	{
		for( int i = 0; i < this.huds.Length; ++i )
		{
			this.huds[i].messageLabel.text = text;
		}
	}
	
	public void UpdateTutorialProgressHUD( float progress )
	{
		for( int i = 0; i < this.huds.Length; ++i )
		{
			this.huds[i].UpdateTutorialProgress( progress );
		}
	}
	
	/// <summary>
	/// Builds one player's car at its grid slot: picks the model from the vehicle database, applies
	/// the paintjob, upgrades and colors, links it to the track and sets up its input and sound.
	/// The car prefab must carry LogicPlayer, Car and CarSoundController components.
	/// </summary>
	private GameObject CreateVehicleForPlayer( PlayerSetupInfo player, int index )
	{
		string modelPath = player.VehicleInfo.VehiclePrefab;
		
		VehiclesTable.VehicleEntry vehicleEntry = GameDatabase.Instance.Vehicles[player.VehicleInfo.VehicleName];
		
		// The database model replaces the prefab path from the setup when the vehicle name is
		// found.
		if( vehicleEntry != null )
		{
			modelPath = vehicleEntry.model;
		}
		
		Vector3 startPos = new Vector3( 0.0f, 0.0f, 0.0f );
		Quaternion startRot = Quaternion.identity;
		
		if( this.startGrid != null )
		{
			// Players fill the last slots of the grid: with 4 players, index 0 takes slot 4 and
			// index 3 takes slot 7. PlaceVehiclesInGrid uses the same formula so cars return to
			// the same slot.
			int posIndex = 8 - GameSetupInfo.Instance.NumPlayers + index;

			startPos = this.startGrid.GetPlayerPosition( posIndex );
			startPos = LogicPlayer.FindGroundPos( startPos );

			startRot = this.startGrid.transform.rotation;
		}
		
		GameObject carObj = Instantiate( CarPreloader.LoadCar( modelPath ), startPos, startRot ) as GameObject;
		DebugUtils.Assert( carObj != null, "Error instantiating object from prefab " + modelPath );
		
		// Change the paintjob if needed
		if( player.VehicleInfo.Paintjob != null )
		{
			PaintjobsTable.PaintjobEntry paintJobEntry = GameDatabase.Instance.Paintjobs.GetPaintjob( player.VehicleInfo.VehicleName, player.VehicleInfo.Paintjob );
			
			if( paintJobEntry != null )
			{
				Paintjob.SwapPaintjobTextureToCar( carObj, paintJobEntry );
			}
		}
		
		LogicPlayer playerLogic = carObj.GetComponent<LogicPlayer>();
		Car playerCar = carObj.GetComponent<Car>();
		
		DebugUtils.Assert( player != null && playerCar != null,
			"The prefab should contain a LogicPlayer and a Car scripts" );
		
		// Set the upgrades to the car.
		this.ApplyCarUpgrades( playerCar, player.VehicleInfo );
		
		// Set up components.
		Track track = FindObjectOfType( typeof(Track) ) as Track;
		
		playerLogic.playerIndex = index;
		playerLogic.track = track;
		
		track.EnableEditorElems( false );
		
		// Set the input to both playerCar and playerLogic.
		playerCar.SetupInputs( player );
		
		bool isLocal = BaseInputController.IsLocalPlayer( player.InputType );
		CarSoundController carSounds = carObj.GetComponent<CarSoundController>();
		carSounds.IsHuman = isLocal;
		
		Color mainColor = player.VehicleInfo.VehicleColor;
		Color secondClor = player.VehicleInfo.SecondaryColor;
		
		Paintjob.SetColorToCar( carObj, mainColor, secondClor );
		Paintjob.AdjustCarShadersForInGame( carObj );
		
		return carObj;
	}
	
	/// <summary>
	/// Upgrade levels are cumulative: a level of 2 applies table entries 0 and 1 for that upgrade
	/// type, and a level of 0 applies none.
	/// </summary>
	private void ApplyCarUpgrades( Car car, VehicleSetupInfo vehicleInfo )
	{
		UpgradesTable upgradesTable = GameDatabase.Instance.Upgrades;
		
		for( int i = 0; i < (int)UpgradeType.Count; ++i )
		{
			UpgradeType upgradeType = (UpgradeType)i;
			
			for( int j = 0; j < vehicleInfo.UpgradeLevels[i]; ++j )
			{
				UpgradesTable.UpgradeEntry upgrade = upgradesTable.Get( vehicleInfo.VehicleName, upgradeType, j );
				
				// Apply this upgrade to the car.
				this.ApplyUpgradeToCar( car, upgrade );
			}
		}
	}
	
	/// <summary>
	/// Puts every car back on its grid slot, 0.1 units above the ground under it, facing along the
	/// grid, with an empty boost bar.
	/// </summary>
	private void PlaceVehiclesInGrid()
	{
		for( int i = 0; i < this.players.Length; ++i )
		{
			int posIndex = 8 - GameSetupInfo.Instance.NumPlayers + i;
			Vector3 startPos = this.startGrid.GetPlayerPosition( posIndex );
			Quaternion startRot = this.startGrid.transform.rotation;
			
			startPos = LogicPlayer.FindGroundPos( startPos ) + new Vector3( 0.0f, 0.1f, 0.0f );	// Y is updated after model is loaded
			
			this.players[i].transform.position = startPos;
			this.players[i].transform.rotation = startRot;
			
			this.players[i].CarComponent.BoostBar = 0.0f;
		}
	}
	
	/// <summary>
	/// Each upgrade entry scales some car values and adds to others, so applying levels in order
	/// stacks them. Tyre friction extras reach the peak values in full and the other curve points
	/// in part: an extra sideways friction of 0.2 adds 0.2 to the maximum extremum, 0.1 to the
	/// minimum extremum and the maximum asymptote, and 0.05 to the minimum asymptote.
	/// </summary>
	private void ApplyUpgradeToCar( Car car, UpgradesTable.UpgradeEntry upgrade )
	{
		car.gearbox.gearChangeTime *= upgrade.changeGearTimeMultiplier;
		car.gearbox.differentialRatio *= upgrade.gearRatioMultiplier;
		
		car.engine.torqueMultiplier += upgrade.extraTorque;
		car.dragMultiplier.z *= upgrade.dragMultiplier;
		car.brakeTorque += upgrade.extraBrakeTorque;
		
		car.mass += upgrade.extraWeight;
		
		car.boostDuration += upgrade.extraBoostDuration;
		car.boostExtraForce *= upgrade.boostForceMultiplier;
		
		car.tyreConfig.forwardFrictionExtremumValue += upgrade.extraTyreForwardFriction;
		car.tyreConfig.forwardFrictionAsymptoteValue += 0.5f * upgrade.extraTyreForwardFriction;
		
		car.tyreConfig.sidewaysFrictionExtremumMaxValue += upgrade.extraTyreSidewaysFriction;
		car.tyreConfig.sidewaysFrictionExtremumMinValue += 0.5f * upgrade.extraTyreSidewaysFriction;
		
		car.tyreConfig.sidewaysFrictionAsymptoteMaxValue += 0.5f * upgrade.extraTyreSidewaysFriction;
		car.tyreConfig.sidewaysFrictionAsymptoteMinValue += 0.25f * upgrade.extraTyreSidewaysFriction;
	}
	
	private void SetupPanels()
	{
		this.waitingToStartPanel.gameObject.SetActive( true );
		this.finishedPanel.gameObject.SetActive( false );
		
		this.careerResultsPanel.gameObject.SetActive( false );
		
		this.pausePanel.gameObject.SetActive( false );
		this.replayPanel.gameObject.SetActive( false );
		this.tutorialPanel.gameObject.SetActive( false );
		this.photoScreenPanel.gameObject.SetActive( false );
		
		// HUD should be off, it gets activated when the countdown is starting.
		for( int i = 0; i < this.huds.Length; ++i )
		{
			this.huds[i].gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Shuts down all cameras, then turns on one game camera per local human player according to
	/// the user's preferred camera type. Power-up icons go on the HUD for the top-down camera and
	/// over the player names panel otherwise.
	/// </summary>
	private void ActivateGameCameras()
	{
		DebugUtils.Assert( this.cameraManager != null, "In the levels there should always be a camera manager!" );
		
		if( this.cameraManager == null )
		{
			return;
		}
		
		this.cameraManager.ShutDownAllCameras( false );
		
		DebugUtils.Assert( this.thirdPersonCams[0].gameObject != this.topDownCams[0].gameObject,
						   "Different cameras should live in different objects!" );
		   
	    UserInfo user = GameSetupInfo.Instance.User;
		int nLocalPlayers = GameSetupInfo.Instance.NumLocalHumanPlayers;
		
		bool topDownCam = ( user.Options.PreferredCameraType == CameraType.TopDown );
		
		for( int i = 0; i < nLocalPlayers; ++i )
		{
			if( topDownCam )
			{
				this.thirdPersonCams[i].gameObject.SetActive( false );
				this.topDownCams[i].gameObject.SetActive( true );
				
				// We need to display the power up icons on screen.
				this.huds[i].PowerUpsOnHUD = true;
			}
			else
			{
				this.topDownCams[i].gameObject.SetActive( false );
				this.thirdPersonCams[i].gameObject.SetActive( true );
				
				// We need to display the power up icons on screen.
				this.huds[i].PowerUpsOnHUD = false;
			}
		}
		
		this.playerNamesPanel.DisplayPowerUpIcons = !topDownCam;
	}
	
	/// <summary>
	/// HUD icons and player-name icons are kept opposite, so power-ups are shown in exactly one of
	/// the two places.
	/// </summary>
	public void SetPowerUpsOnHUD( bool enable )
	{
		for( int i = 0; i < this.huds.Length; ++i )
		{
			this.huds[i].PowerUpsOnHUD = enable;
		}
		
		this.playerNamesPanel.DisplayPowerUpIcons = !enable;
	}
	
	public void FocusPowerUp( BasePowerUpObject powerUp )
	{
		if( this.powerUpFocusCamManager != null && this.powerUpFocusCamManager.FocusCamEnabled )
		{
			this.powerUpFocusCamManager.FocusOnPowerUp( powerUp );
		}
	}
	
	/// <summary>
	/// Reports a pause on the frame the button state goes from pressed to not pressed. For the
	/// keyboard GetKeyUp is true for one frame, so pause fires the frame after Escape is released;
	/// gamepads read the Start button of the pad given by the user's input type minus one. Mobile
	/// platforms never report a pause here.
	/// </summary>
	private bool CheckPauseInputs()
	{
		bool pauseDown = false;
		
		if( Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android )
		{
			bool curButtonState = false;
		
			if( GameSetupInfo.Instance.User.InputType == InputType.Keyboard )
			{
				curButtonState = Input.GetKeyUp( KeyCode.Escape );
			}
			else
			{
				int curButtonIndex = (int)GameSetupInfo.Instance.User.InputType - 1;
				curButtonState = XInputDotNetPure.GamePad.GetState( (XInputDotNetPure.PlayerIndex)curButtonIndex ).Buttons.Start == XInputDotNetPure.ButtonState.Pressed;
			}
			
			pauseDown = !curButtonState && this.pressingPauseButton;
			
			this.pressingPauseButton = curButtonState;
		}
		
		return pauseDown;
	}
	
	/// <summary>
	/// Force-finishes anyone still racing, then builds the results table, which also re-sorts
	/// playersSortedByPos; FillRaceResults reads that order, so the call order matters.
	/// </summary>
	public void FinishRace()
	{
		// Force the players that didn't finish to finish the rase.
		foreach( LogicPlayer player in this.players )
		{
			if( !player.RaceFinished() )
			{
				player.ForceFinishRace();
			}
		}
		
		// Ordered results.
		this.ShowFinishResultsOnScreen();
		
		// We record the final part of the race, so in case the player wants to
		// watch the end of the race, it's filmed.
		if( this.replayManager != null )
		{
			this.replayManager.FinishRecording();
		}
		
		this.finishReason = RaceFinishReason.EventFinished;
		this.FillRaceResults( this.finishReason, GameSetupInfo.Instance.Results );
		
		AchievementsManager.Instance.GameFinished( this, GameSetupInfo.Instance );
		MetricsManager.Instance.RecordGameFinished( this );
	}
	
	/// <summary>
	/// Fills the results table for the race type and returns the row of player 0 as the highlighted
	/// band, which career mode uses to fill the career results. Online games hide the finished
	/// screen's buttons.
	/// </summary>
	private void ShowFinishResultsOnScreen()
	{
		int bandPosition = 0;
		
		this.finishedScreen.ResetPlayerLines();
		
		if( this.RaceType == RaceType.Race || 
		    this.RaceType == RaceType.Elimination ||
			this.RaceType == RaceType.Evade )
		{
			// Show the results with 1st to 4th positions, indicating the
			// race time or the elimination time.
			this.playersSortedByPos = this.SortPlayersByResult();
			
			for( int i = 0; i < this.playersSortedByPos.Count; ++i )
			{
				LogicPlayer player = this.playersSortedByPos[i];
				
				// 1st, show name. 2nd, show time. 3rd, show points. 4th, show car.
				this.finishedScreen.SetPlayerLine( i, this.GetPlayerName( player ), this.GetRaceTimeResult( player ), this.GetExtraInfoResult( i ), this.GetCarNameLocalized( player ) );
				
				// playerIndex 0 is the player whose row is highlighted.
				if( player.playerIndex == 0 )
				{
					this.finishedScreen.SetBandIndex( i );
					bandPosition = i;
				}
			}
		}
		else if( this.RaceType == RaceType.TimeAttack )
		{
			// Just show the player's time.
			LogicPlayer player = this.players[0];
			// Time attack has a single row; the band index is 1 when the clock ran out, which
			// gives the points of second place.
			bandPosition = this.timeLeft > 0.0f ? 0 : 1;
			
			this.finishedScreen.SetPlayerLine( 0, this.GetPlayerName( player ), this.GetRaceTimeResult( player ), this.GetExtraInfoResult( bandPosition ), this.GetCarNameLocalized( player ) );
			this.finishedScreen.SetBandIndex( 0 );
		}
		else // Time Trial
		{
			// Show the elapsed time and the one of the competing car.
			LogicPlayer player = this.players[0];
			
			RaceTargetsInfo raceTargets = GameSetupInfo.Instance.RaceTargets;
			
			if( raceTargets.opponentNames == null || raceTargets.targetTimes == null )
			{
				this.finishedScreen.SetPlayerLine( 0, this.GetPlayerName( player ), this.GetRaceTimeResult( player ), this.GetExtraInfoResult( 0 ), this.GetCarNameLocalized( player ) );
				this.finishedScreen.SetBandIndex( 0 );
			}
			else
			{
				// Builds the table with the player inserted among the target times: with targets
				// [60, 70, 80] and a player time of 65, the rows are 60, player, 70, 80 and the
				// band is 1.
				int numTargetsToLose = (int)Mathf.Min( raceTargets.opponentNames.Length, raceTargets.targetTimes.Length );
				
				List<string> names = new List<string>( numTargetsToLose + 1 );
				List<float> times = new List<float>( numTargetsToLose + 1 );
				
				int currPlace = 0;
				float playerTotalTime = this.players[0].TotalTime;
				
				for( ; currPlace < numTargetsToLose && playerTotalTime > raceTargets.targetTimes[currPlace]; ++currPlace )
				{
					names.Add( raceTargets.opponentNames[currPlace] );
					times.Add( raceTargets.targetTimes[currPlace] );
				}
				
				names.Add( this.GetPlayerName( player ) );
				times.Add( playerTotalTime );
				
				bandPosition = currPlace;
				this.finishedScreen.SetBandIndex( currPlace );
				
				for( ; currPlace < numTargetsToLose; ++currPlace )
				{
					names.Add( raceTargets.opponentNames[currPlace] );
					times.Add( raceTargets.targetTimes[currPlace] );
				}
				
				// Finally show it on the screen.
				for( currPlace = 0; currPlace < names.Count; ++currPlace )
				{
					this.finishedScreen.SetPlayerLine( currPlace, names[currPlace], this.GetFormattedTime( times[currPlace] ), this.GetExtraInfoResult( currPlace ), this.GetCarNameLocalized( player ) );
				}
			}
		}
		
		if( GameSetupInfo.Instance.GameType == GameType.Career )
		{
			// In career mode we need to update the career values too. We do this here and not
			// when the race is completed to use the random champions positions as we already
			// put on the screen.
			this.careerResultsScreen.FillScreenLabels( bandPosition );
		}
		else if( GameSetupInfo.Instance.GameType == GameType.Online )
		{
			this.finishedScreen.HideButtons();
		}
	}
	
	public void ShowReplayScreen()
	{
		this.finishedPanel.gameObject.SetActive( false );
		this.photoScreenPanel.gameObject.SetActive( false );
		this.replayPanel.gameObject.SetActive( true );
	}
	
	public void ShowPhotoScreen()
	{
		this.replayPanel.gameObject.SetActive( false );
		this.photoScreenPanel.gameObject.SetActive( true );
	}
	
	public void ShowResultsScreen()
	{
		this.replayPanel.gameObject.SetActive( false );
		this.finishedPanel.gameObject.SetActive( true );
	}
	
	public void ShowCareerResultsScreen()
	{
		this.finishedPanel.gameObject.SetActive( false );
		this.careerResultsPanel.gameObject.SetActive( true );
	}
	
	private string GetPlayerName( LogicPlayer p )
	{
		return GameSetupInfo.Instance.Players[p.playerIndex].Name;
	}
	
	private string GetCarNameLocalized( LogicPlayer p )
	{
		Localization locTable = Localization.instance;
		
		// Return the name of the car.
		string carModel = GameSetupInfo.Instance.Players[p.playerIndex].VehicleInfo.VehicleName;
		return locTable.Get( carModel );
	}
	
	/// <summary>
	/// Formats the finish time for each race type except time attack, which shows the remaining
	/// time, or the localized "Eliminated" text when the clock reached zero.
	/// </summary>
	private string GetRaceTimeResult( LogicPlayer p )
	{
		string result;
		
		if( GameSetupInfo.Instance.RaceType == RaceType.Race )
		{
			result = this.GetFormattedTime( p.FinishTime );
		}
		else if( GameSetupInfo.Instance.RaceType == RaceType.TimeTrial )
		{
			result = this.GetFormattedTime( p.FinishTime );
		}
		else if( GameSetupInfo.Instance.RaceType == RaceType.Elimination )
		{
			result = this.GetFormattedTime( p.FinishTime );
		}
		else if( GameSetupInfo.Instance.RaceType == RaceType.Evade )
		{
			result = this.GetFormattedTime( p.FinishTime );
		}
		else if( GameSetupInfo.Instance.RaceType == RaceType.TimeAttack )
		{
			if( this.timeLeft > 0.0f )
			{
				result = this.GetFormattedTime( this.timeLeft );
			}
			else
			{
				result = (string)Localization.instance.Get( "Eliminated" );
			}
		}
		else if ( GameSetupInfo.Instance.RaceType == RaceType.StatsGathering ) 
		{
			result = this.GetFormattedTime( p.FinishTime );
		}
		else
		{
			DebugUtils.Assert( false, "Unknown race type: " + GameSetupInfo.Instance.RaceType );
			result = string.Empty;
		}

		return result;
	}
	
	/// <summary>
	/// Points come from GameConstants for the position and race type; a count of exactly 1 uses the
	/// singular word.
	/// </summary>
	private string GetExtraInfoResult(int finishPosition)
	{
		string result;
		RaceType raceType = GameSetupInfo.Instance.RaceType;
		int numPoints = GameConstants.GetPointsForFinishingPos( finishPosition, raceType );
		
		if( numPoints == 1 )
		{
			result = "1 " + Localization.instance.Get( "Point" );
		}
		else
		{
			result = numPoints + " " + Localization.instance.Get( "Points" );
		}
		
		return result;
	}
	
	private string GetFormattedTime(float time)
	{
		return Utils.TimeToString( time );
	}
	
	/// <summary>
	/// For finished events, writes each player's place into an array indexed by player index, then
	/// replaces player 0's place for time attack and time trial before working out the score. Other
	/// reasons only record the reason.
	/// </summary>
	public void FillRaceResults(RaceFinishReason reason, RaceResultsInfo results)
	{
		results.FinishReason = reason;
		
		if( reason == RaceFinishReason.EventFinished )
		{
			int[] finishingPositions = new int[this.playersSortedByPos.Count];
			
			for( int i = 0; i < this.playersSortedByPos.Count; ++i )
			{
				LogicPlayer player = this.playersSortedByPos[i];
				finishingPositions[player.playerIndex] = i;
			}
			
			RaceType raceType = GameSetupInfo.Instance.RaceType;
			
			switch( raceType )
			{
			case RaceType.TimeAttack:
				{
					results.PlayerTime = this.timeLeft;
					bool raceFinished = this.timeLeft > 0.0f;
					finishingPositions[0] = raceFinished ? 0 : 1;	// forced position
				}
				break;
			
			case RaceType.TimeTrial:
				{
					results.PlayerTime = this.players[0].TotalTime;
					
					RaceTargetsInfo raceTargets = GameSetupInfo.Instance.RaceTargets;
					
					// The place defaults to one past the last target: the first target time
					// greater than the player's time sets it, so a time of 65 against [60, 70, 80]
					// gives place 1 and 85 gives place 3.
					int place = raceTargets.targetTimes.Length;
					
					for( int i = 0; i < raceTargets.targetTimes.Length; ++i )
					{
						if( results.PlayerTime < raceTargets.targetTimes[i] )
						{
							place = i;	// We lost but we saved place 'i'
							break;		// Early out
						}
						// else we're keep looking
					}
					
					finishingPositions[0] = place;
				}
				break;
			
			default:
				{
					results.PlayerTime = this.players[0].FinishTime;
				}
				break;
			}
			
			results.FinishingPositions = finishingPositions;
			results.PlayerScore = GameConstants.GetPointsForFinishingPos( finishingPositions[0], raceType );
			
			// Update player's stats.
			GameSetupInfo.Instance.User.UpdateInfoAfterRace();
		}
	}
	
	/// <summary>
	/// Insertion sort by CompareResults: each player goes in front of the first already sorted
	/// player it does not rank behind, so players with equal results end up in reverse index order.
	/// </summary>
	private List<LogicPlayer> SortPlayersByResult()
	{
		List<LogicPlayer> sortedPlayers = new List<LogicPlayer>( this.players.Length );
		
		for( int i = 0; i < this.players.Length; ++i )
		{
			LogicPlayer player = this.players[i];
			int j = 0;
			
			for( ; j < sortedPlayers.Count && !this.CompareResults( player, sortedPlayers[j] ); ++j )
			{
				// Wait till we find it
			}
			
			if( j >= sortedPlayers.Count )
			{
				sortedPlayers.Add( player );
			}
			else
			{
				sortedPlayers.Insert( j, player );
			}
		}
		
		return sortedPlayers;
	}
	
	// Given player 'a' and 'b', return true if the race position of 'a' is before 'b'.
	private bool CompareResults( LogicPlayer a, LogicPlayer b )
	{
		// Race and time trial rank the lowest finish time first; elimination, evade and time
		// attack rank the highest first, so in elimination the last player eliminated ranks best.
		bool beforeThan = false;
		
		switch( GameSetupInfo.Instance.RaceType )
		{
		case RaceType.Race:
			beforeThan = a.FinishTime <= b.FinishTime;
			break;
		case RaceType.TimeTrial:
			beforeThan = a.FinishTime <= b.FinishTime;
			break;
		case RaceType.Elimination:
			beforeThan = a.FinishTime >= b.FinishTime;
			break;
		case RaceType.Evade:
			beforeThan = a.FinishTime >= b.FinishTime;
			break;
		case RaceType.TimeAttack:
			beforeThan = a.FinishTime >= b.FinishTime;
			break;
		case RaceType.StatsGathering:
			beforeThan = false;		// Won't matter as this game mode doesn't display results
			break;
		default:
			DebugUtils.Assert( false, "Unknown race type: " + GameSetupInfo.Instance.RaceType );
			break;
		}
		
		return beforeThan;
	}
	
	// Update the players in the current race based on they race progress.
	private void UpdatePlayersPositions()
	{
		// Update the current players ordering. We assume that the order changes
		// after just one iteration, enough for almost any race.
		this.UpdateListSortedPlayers( ref this.playersSortedByPos );
		
		for( int i = 0; i < this.playersSortedByPos.Count; ++i )
		{
			this.playersSortedByPos[i].LeaderboardPos = i;
		}
	}
	
	/// <summary>
	/// For each position i, compares its holder with every later player and swaps whenever
	/// ComparePartialResults says the holder is not ahead, leaving the best of the remaining
	/// players at i.
	/// </summary>
	private void UpdateListSortedPlayers( ref List<LogicPlayer> sortedPlayers )
	{
		for( int i = 0; i < sortedPlayers.Count; ++i )
		{
			LogicPlayer firstPlayer = sortedPlayers[i];
			
			for( int j = i + 1; j < sortedPlayers.Count; ++j )
			{
				if( !this.ComparePartialResults( firstPlayer, sortedPlayers[j] ) )
				{
					sortedPlayers[i] = sortedPlayers[j];
					sortedPlayers[j] = firstPlayer;
					
					firstPlayer = sortedPlayers[i];
				}
				// else wait for the next iteration
			}
		}
	}
	
	/// <summary>
	/// Live ordering before everyone finishes: finish time 0 marks a player still racing. In race
	/// mode finishers rank ahead of those still racing; in elimination and evade eliminated players
	/// rank behind those still racing; time based modes use the finish time or, while racing, the
	/// running total time.
	/// </summary>
	private bool ComparePartialResults( LogicPlayer a, LogicPlayer b )
	{
		bool beforeThan = false;
		
		switch( GameSetupInfo.Instance.RaceType )
		{
		case RaceType.Race:
			{
				float aDist = a.RaceProgress;
				float bDist = b.RaceProgress;
				
				if( a.FinishTime == 0.0f && b.FinishTime == 0.0f ) // None finished.
				{
					beforeThan = aDist >= bDist;
				}
				else if( a.FinishTime != 0.0f && b.FinishTime == 0.0f ) // First in finished.
				{
					beforeThan = true;
				}
				else if( a.FinishTime == 0.0f && b.FinishTime != 0.0f ) // Second just finished. Show it 2nd after this frame.
				{
					beforeThan = false;	// in the next frame the second will go first and this will go second
				}
				else  // Both finished, compare finish times.
				{
					beforeThan = a.FinishTime <= b.FinishTime;
				}
			}
			break;
			
		case RaceType.TimeTrial:
			{
				float aTime = a.FinishTime == 0.0f ? a.TotalTime : a.FinishTime;
				float bTime = b.FinishTime == 0.0f ? b.TotalTime : b.FinishTime;
				
				beforeThan = aTime <= bTime;
			}
			break;
			
		case RaceType.Elimination:
			{
				if( ( a.Finished && b.Finished ) || ( !a.Finished && !b.Finished ) )
				{
					beforeThan = a.RaceProgress > b.RaceProgress;
				}
				else if( ( a.Finished && !b.Finished ) )
				{
					beforeThan = false;
				}
				else
				{
					beforeThan = true;
				}
			}
			break;
			
		case RaceType.Evade:
			{
				if( ( a.Finished && b.Finished ) || ( !a.Finished && !b.Finished ) )
				{
					beforeThan = a.RaceProgress > b.RaceProgress;
				}
				else if( ( a.Finished && !b.Finished ) )
				{
					beforeThan = false;
				}
				else
				{
					beforeThan = true;
				}
			}
			break;
			
		case RaceType.TimeAttack:
			{
				float aTime = a.FinishTime == 0.0f ? a.TotalTime : a.FinishTime;
				float bTime = b.FinishTime == 0.0f ? b.TotalTime : b.FinishTime;
				
				beforeThan = aTime <= bTime;
			}
			break;
			
		case RaceType.StatsGathering:
			beforeThan = false;		// Won't matter as this game mode doesn't display results
			break;
		default:
			DebugUtils.Assert( false, "Unknown race type: " + GameSetupInfo.Instance.RaceType );
			break;
		}
		
		return beforeThan;
	}
	
	/// <summary>
	/// The race ends when every local player has finished, when all but one player have been
	/// eliminated in elimination or evade, or when the time attack clock is at zero.
	/// </summary>
	private bool CheckRaceFinished()
	{
		// Check game mode rules.
		this.UpdateGameModeRules();

		// First check if the local players finished the race. The one that finishes first should
		// notify the others. First-try approach.
		bool raceFinished = true;
		
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		
		for( int i = 0; i < this.localPlayerIndexes.Count && raceFinished; ++i )
		{
			int playerIndex = this.localPlayerIndexes[i];
			raceFinished = this.players[playerIndex].RaceFinished();
		}
		
		// Special case for elimination mode.
		if( setupInfo.RaceType == RaceType.Elimination || setupInfo.RaceType == RaceType.Evade )
		{
			if( this.numPlayersEliminated == setupInfo.NumPlayers - 1 )
			{
				raceFinished = true;	// All the players were eliminated
			}
		}
		
		if( setupInfo.RaceType == RaceType.TimeAttack && this.timeLeft <= 0.0f )
		{
			raceFinished = true;	// Timeout
		}
		
		return raceFinished;
	}
	
	/// <summary>
	/// Eliminates at most one player per frame, the last not yet eliminated in the sorted order,
	/// and stamps their finish time with the scheduled elimination time so the final ranking
	/// follows elimination order. Otherwise, near the next elimination, shows the rounded-up
	/// seconds left.
	/// </summary>
	private void UpdateGameModeRules()
	{
		// Only for elimination and evade games.
		if( GameSetupInfo.Instance.RaceType == RaceType.Elimination || GameSetupInfo.Instance.RaceType == RaceType.Evade )
		{
			if( this.NumPlayersShouldBeEliminated() > this.numPlayersEliminated )
			{
				GameSetupInfo setupInfo = GameSetupInfo.Instance;
				
				// With 4 players and none eliminated, the player in sorted position 3 goes first,
				// with finish time 30; the next goes from position 2 with finish time 45.
				int sortedPlayerIndex = setupInfo.NumPlayers - 1 - this.numPlayersEliminated;
				
				this.playersSortedByPos[sortedPlayerIndex].NotifyPlayerEliminated();
				this.playersSortedByPos[sortedPlayerIndex].FinishTime = this.timeForFirstElimination + this.numPlayersEliminated * this.timeBetweenEliminations;
				++this.numPlayersEliminated;
				
				// Print in the screen that a player was just eliminated.
				string playerName = setupInfo.Players[this.playersSortedByPos[sortedPlayerIndex].playerIndex].Name;
				string eliminatedStr = playerName + " " + this.localization.Get( "Has_Been_Eliminated" );
				
				for( int i = 0; i < this.numLocalPlayers; ++i )
				{
					this.huds[i].ShowMessage( eliminatedStr, 3.0f );
				}
			}
			else 
			{
				float timeToElim = this.TimeUntilNextElimination();
				
				if( timeToElim < RaceManager.timeToStartEliminationCountdown )
				{
					// Rounded up, so 4.2 seconds left is shown as 5.
					int timeToElimInt = Mathf.CeilToInt( timeToElim );
					string elimMessage = timeToElimInt + " " + this.localization.Get( "Secs_To_Elimination" );
					
					for( int i = 0; i < this.numLocalPlayers; ++i )
					{
						if( this.players[i].State == LogicPlayer.PlayerState.Playing )
						{
							this.huds[i].ShowMessage( elimMessage, 1.0f );
						}
					}
				}
				// else nothing to do
			}
		}
	}
	
	/// <summary>
	/// Count of eliminations that should have happened by now: with the defaults, a race time of 50
	/// gives 1 + floor((50 - 30) / 15) = 2.
	/// </summary>
	private int NumPlayersShouldBeEliminated()
	{
		if( this.raceTime < this.timeForFirstElimination )
		{
			return 0;
		}
		
		float eliminationPeriods = (this.raceTime - this.timeForFirstElimination) / this.timeBetweenEliminations;
		int shouldHaveBeenEliminated = 1 + Mathf.FloorToInt( eliminationPeriods );

		return shouldHaveBeenEliminated;
	}
	
	/// <summary>
	/// Scheduled time of the next elimination from the eliminations done so far: after one
	/// elimination it is 30 + 1 * 15 = 45. Returns -1 in other race types.
	/// </summary>
	public float TimeOfNextElimination()
	{
		if( GameSetupInfo.Instance.RaceType == RaceType.Elimination || GameSetupInfo.Instance.RaceType == RaceType.Evade )
		{
			return this.timeForFirstElimination + this.numPlayersEliminated * this.timeBetweenEliminations;
		}
		
		return -1.0f;
	}
	
	public float TimeUntilNextElimination()
	{
		if( GameSetupInfo.Instance.RaceType == RaceType.Elimination || GameSetupInfo.Instance.RaceType == RaceType.Evade )
		{
			return this.TimeOfNextElimination() - this.raceTime;
		}
		
		return -1.0f;
	}
	
	/// <summary>
	/// Bad input fails the assertions and is then ignored. A valid call sets the player's finish
	/// time and asks UpdateFinished to redraw the results.
	/// </summary>
	public void ForcePlayerFinishRace( int index, float finishTime )
	{
		DebugUtils.Assert( index >= 0 && index < this.players.Length, "Invalid index!" );
		DebugUtils.Assert( finishTime > 0.0f, "The finish time should be positive!" );
		
		if( index < 0 || index >= this.players.Length || finishTime <= 0.0f )
		{
			return;
		}
		
		LogicPlayer forcedPlayer = this.players[index];
		
		forcedPlayer.ForceFinishRace( finishTime );
		
		this.haveToUpdateFinishTimes = true;
	}
	
	/// <summary>
	/// Only players with online input can be remote AI, and the lobby's player state decides;
	/// without a lobby the answer is false.
	/// </summary>
	public bool IsRemoteAIPlayer( int index )
	{
		LogicPlayer player = this.players[index];
		
		if( player.InputType != InputType.Online )
		{
			return false;
		}
		
		if( this.lobby != null )
		{
			return this.lobby.GetPlayerState( index ).IsAI;
		}
		
		return false;	// Maybe case when evaluating a replay
	}
	
	/// <summary>
	/// Only records the request; the scene change happens at the end of the current Update.
	/// </summary>
	public void GoBackToMenu( RaceFinishReason reason )
	{
		this.goBackToMenu = true;
		this.finishReason = reason;
	}
	
	public void RestartRace()
	{
		this.restartRace = true;
	}
	
	/// <summary>
	/// Keeps the finish reason already stored in the results, which DoGoBackToMenu writes back if
	/// the career cannot go on.
	/// </summary>
	public void GoToNextCareerEvent()
	{
		this.goToNextCareerEvent = true;
		this.finishReason = GameSetupInfo.Instance.Results.FinishReason;
	}
	
	/// <summary>
	/// Leaves the tutorial screen and starts the race at once, with no countdown; timeScale is
	/// reset because the tutorial flow may have left it changed.
	/// </summary>
	public void GoToGameFromTutorial()
	{
		this.tutorialPanel.gameObject.SetActive( false );
		
		// HUD should be on.
		for( int i = 0; i < this.huds.Length; ++i )
		{
			this.huds[i].gameObject.SetActive( true );
			this.huds[i].ShowPlatformSpecificHUD();
			
			this.huds[i].messageLabel.text = string.Empty;
			this.huds[i].UpdateTutorialProgress( 0.0f );
		}
		
		// Enable the players too
		for( int i = 0; i < this.players.Length; ++i )
		{
			this.players[i].State = LogicPlayer.PlayerState.Playing;
		}
		
		this.state = RaceState.Playing;
		Time.timeScale = 1.0f;
	}
	
	/// <summary>
	/// Stops the players and hides the HUDs without changing timeScale; GoToGameFromTutorial is the
	/// way back.
	/// </summary>
	public void ForceTutorialScreen()
	{
		this.tutorialPanel.gameObject.SetActive( true );
		
		// HUD should be off.
		for( int i = 0; i < this.huds.Length; ++i )
		{
			this.huds[i].gameObject.SetActive( false );
		}
		
		// Disable the players too
		for( int i = 0; i < this.players.Length; ++i )
		{
			this.players[i].State = LogicPlayer.PlayerState.Paused;
		}
		
		this.state = RaceState.InTutorialScreen;
	}
	
	/// <summary>
	/// The finish reason is written to the results before TearDown, and LoadMenuScene is set before
	/// the "loading" scene is loaded.
	/// </summary>
	private void DoGoBackToMenu()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		setupInfo.Results.FinishReason = this.finishReason;
		
		this.TearDown();
		
		setupInfo.LoadMenuScene = true;
		Application.LoadLevel( "loading" );
	}
	
	private void DoRestartRace()
	{
		this.TearDown();
		Application.LoadLevel( GameSetupInfo.Instance.LevelName );
	}
	
	/// <summary>
	/// Goes to the menu outside career mode or once the event index is 5 or more; otherwise moves
	/// to the next event, fills the setup from the career table and reloads through the "loading"
	/// scene. From index 4 the next event is index 5.
	/// </summary>
	private void DoGoToNextCareerEvent()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		
		if( setupInfo.GameType != GameType.Career || setupInfo.CareerEventIndex >= 5 )
		{
			// Just go to the menu
			this.DoGoBackToMenu();
			return;
		}
		
		++setupInfo.CareerEventIndex;
		
		CareerProgressTable.CareerRaceEntry nextEvent = GameDatabase.Instance.Career[setupInfo.CareerEpisode, setupInfo.CareerEventIndex];
		
		setupInfo.FillRaceInfo( nextEvent );
		
		this.TearDown();
		Application.LoadLevel( "loading" );
	}

	/// <summary>
	/// Each StatsGathering run puts player 0 on grid slot 0 facing along the grid, resets the car,
	/// its boost and its stats, then applies the test values for the current run. The results
	/// object is created on the first run only and kept for the whole session.
	/// </summary>
	private void ResetStatsGatheringGame()
	{
		if ( this.statsGatheringResults == null )
		{
			this.statsGatheringResults = new StatsGatheringResults( GameSetupInfo.Instance.StatsGatheringSetupInfo );
		}
		
		StartGrid startGrid = FindObjectOfType( typeof(StartGrid) ) as StartGrid;
		
		// Reset the players
		LogicPlayer playerLogic = this.players[0];
		Car playerCar = playerLogic.GetComponent<Car>();
		
		Vector3 startPos = startGrid.GetPlayerPosition( 0 );
		Vector3 startDir = startGrid.transform.forward;
		
		playerLogic.transform.position = startPos;
		playerLogic.transform.LookAt( startPos + startDir, Vector3.up );
		playerLogic.Reset();
		playerCar.ResetCar();
		
		playerCar.ResetBoost();	// Don't have empty boost for different sliders
		playerCar.ResetStats();
		this.statsGatheringResults.ApplyVariableValues( playerCar );
	}
	
	/// <summary>
	/// Stores the car's first three acceleration times as the result of the current run.
	/// </summary>
	private void FillInStatsGatheringResults()
	{
		Car playerCar = this.players[0].GetComponent<Car>();
		
		float[] times = new float[3];
		times[0] = playerCar.accelTimes[0];
		times[1] = playerCar.accelTimes[1];
		times[2] = playerCar.accelTimes[2];
		
		this.statsGatheringResults.SetResultsForCurrentIndex( times );
	}
	
	/// <summary>
	/// Paused shows the pause panel and hides the HUDs; unpaused does the reverse. Every player's
	/// state follows the pause, so players stop even online, where timeScale keeps running.
	/// </summary>
	public void OnPauseChanged( RaceManager raceMgr )
	{
		if( this.paused )
		{
			// Show the pause screen.
			this.pausePanel.gameObject.SetActive( true );
			
			// Hide the HUDs.
			for( int i = 0; i < this.numLocalPlayers; ++i )
			{
				this.huds[i].gameObject.SetActive( false );
			}
			
			// Update focus.
			this.pauseScreen.ActivatePauseScreen();
		}
		else
		{
			// Hide pause screen.
			this.pausePanel.gameObject.SetActive( false );
			
			// Show HUD.
			for( int i = 0; i < this.numLocalPlayers; ++i )
			{
				this.huds[i].gameObject.SetActive( true );
				this.huds[i].ShowPlatformSpecificHUD();
			}
		}
		
		LogicPlayer.PlayerState newState = this.paused ? LogicPlayer.PlayerState.Paused : LogicPlayer.PlayerState.Playing;
		for( int i = 0; i < this.players.Length; ++i )
		{
			this.players[i].State = newState;
		}
	}
	
	/// <summary>
	/// Called when the end-of-race fade to black completes: fades back in on the results panel,
	/// hides the HUDs, starts the replay with replay cameras and returns to a single full-screen
	/// view.
	/// </summary>
	public void OnFadeToBlackAfterRaceFinished( bool fadeToBlack )
	{
		// Instead turn back up the lights.
		FadeEffect.Instance.StartFadeFromBlack( RaceManager.TimeFadingWhenRaceFinishes, null );
		
		// Show results screen after finishing the race.
		// Hide all the player HUDs.
		for( int i = 0; i < this.numLocalPlayers; ++i )
		{
			this.huds[i].gameObject.SetActive( false );
		}
	
		this.finishedPanel.gameObject.SetActive( true );
		
		if( this.replayManager != null )
		{
			// Unfocus power ups when the replay starts.
			this.powerUpFocusCamManager.FocusCamEnabled = false;
			
			this.replayManager.StartReplay();
			this.replayCameraManager.EnableReplayCameras();
		}
		
		this.cameraManager.UsingSplitScreen = false;
	}
	
	/// <summary>
	/// Called after the end-of-replay fade: clears the flag so the next end can fade again,
	/// restarts playback and fades back in.
	/// </summary>
	public void OnFinishdFadeAfterReplayEnded( bool fadeToBlack )
	{
		this.waitingToFinishFadeToRestartReplay = false;
		this.replayManager.RestartReplay();
		
		// Instead turn back up the lights.
		FadeEffect.Instance.StartFadeFromBlack( RaceManager.TimeFadingWhenRaceFinishes, null );
	}
}
