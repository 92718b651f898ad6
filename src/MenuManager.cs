using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manager of the main menus scene, controls the screens as well as what is shown between screens.
/// </summary>
public class MenuManager : MonoBehaviour 
{
    // Constants that defines how much time to wait to be able to iterate 
    // in the option's menu after being "in" it.
    public const float TimeToIterateInControl = 0.2f; 

    // Reference to current screens in the scene we don't destroy them
    // once they are "inactive" otherwise we would lost easily track of 
    // the entire flow of the game.
    private ScreenType currentScreen = ScreenType.Invalid;

    // Reference to the car that might be shown throughout the menu
    private NGUICareerBackgroundScreen careerBackground;
    // List of all the screens in the game, these are stored here in the menu scene
    private NGUIBaseScreen[] screens;
    
    // Only one screen should be active at a time while the other should be "inactive"
    private NGUIBaseScreen activeScreen;
    // The screen to activate next
    private NGUIBaseScreen nextScreen;

    // any notification screens must be inserted here before showing
    private NGUINotificationScreen notificationScreen;

    // The game doesn't support stencils which Notification screen needs to lock
    // interactions until there is an answer from the user so it is drawn before
    // the next screen which in term takes a couple frames to be shown
    private bool startRaceNextUpdate = false;

    public ScreenType CurrentScreenType
    {
        get 
        {
            return currentScreen;
        }
    }

    private MenusSceneController sceneController;
    public MenusSceneController SceneController
    {
        get
        {
            return sceneController;
        }
    }

    private EpisodesEventsManager episodesManager;
    public EpisodesEventsManager EpisodesManager
    {
        get
        {
            return episodesManager;
        }
    }

    internal NGUICareerBackgroundScreen CareerBackground 
    {
        get 
        {
            return careerBackground;
        }
    }

    // flag to force the loading of the user only once when the
    // game is just starting
    static bool userLoaded = false;

	// Use this for initialization
	void Start () 
    {
        Screen.showCursor = true;

        sceneController = FindObjectOfType(typeof(MenusSceneController)) as MenusSceneController;
        episodesManager = FindObjectOfType(typeof(EpisodesEventsManager)) as EpisodesEventsManager;
        GameDatabase.CreateSingleton();

        Time.timeScale = 1.0f;

        GameSetupInfo gameInfo = GameSetupInfo.Instance;
        if(!userLoaded)
        {
            userLoaded = true;
            // Load user if it's not already loaded.
            // MUST be done before LoadCar because the user contains the last car used
            gameInfo.User = UserInfo.Load(0);
            MetricsManager.Instance.StartRecording();
            sceneController.LoadCar();
        }

        careerBackground = GetComponentInChildren<NGUICareerBackgroundScreen>();
        DebugUtils.Assert(careerBackground != null, "The career background is necessary!");

        // Find all the screens in the scene next we 
        // use the enum type to identify it, having to call
        // sometimes FindChild from one screen to another.
        // WARNING: Requires that this monobehaviour is the parent
        // of all the screens of the scene, otherwise it will not find 
        // them. A possible optimization would be to "hardcode" the search
        // for the screens in the Scene. (Not generic enough).
        screens = GetComponentsInChildren<NGUIBaseScreen>(true);

        DebugUtils.Assert(screens != null && screens.Length > 0, "The Menu Manager needs to be located in an object that's parent to all the screens!");
        
        // Also deactivate all screens and activate which ever one sets as default
        for (int i = 0; i < screens.Length; ++i)
        {
            screens[i].gameObject.SetActive(false);
            if (screens[i].Type == ScreenType.Notification)
            {
                // Only one notification screen is kept. If several have that type, the last one
                // found wins.
                notificationScreen = screens[i] as NGUINotificationScreen;
            }
        }

        ScreenType firstScreen = SelectFirstScreen();
        
        //  Set first screen as the current screen.
        ChangeScreen(firstScreen);

        // we will show the start menus, music is only played while not in the main menus
        if (firstScreen != ScreenType.InitialScreen)
        {
            // The menu song is played only when returning from a race or the editor, not on a
            // fresh start at the initial screen.
            MusicManager.PlayMenuSong();
        }

        // wallet should be set from the player's wallet
        careerBackground.Money = gameInfo.User.CareerProgress.MainCurrency;

        // See if we need to show (based on rules) and mark as "shown"
        // "BackToMenuAfterRace" situation
        AchievementsManager.Instance.BackToMenuAfterRace(gameInfo);

        // ensure that all controllers stopped vibrating
        for (int playerIndex = 0; playerIndex < 4; ++playerIndex)
        {
            XInputDotNetPure.GamePad.SetVibration((XInputDotNetPure.PlayerIndex)playerIndex, 0.0f, 0.0f);
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // In case all the "drawing" from the previous screen have
        // stroped take the new screen and activate it (disabling the old screen)
        // REMARK: Take more than 1 update to disable and enable the screen objects
        // in the scene. This will allow effects to be shown to the user. 
        // Also the screen transitions are now done inside the screen itself as a FadingTransitionOut instead
        // of this class dictating the transitions to show.
        if (activeScreen != null && !activeScreen.Active)
        {
            // Swap screens and activate
            SwapScreens();
        }

        if (startRaceNextUpdate)
        {
            // Starting a race is deferred by one frame so the notification screen can be drawn
            // before the scene load.
            DoStartRace();
        }
	}
    
    /// <summary>
    /// Event from the UI  to switch screens in the menu scene to the new received
    /// parameter.
    /// </summary>
    /// <param name="newScreen">The Type of screen that should be activated.</param>
    public void ChangeScreen(ScreenType newScreen)
    {
        if (activeScreen != null)
        {
            // Deactivation only starts the exit. Update performs the swap once the screen reports
            // that it is inactive.
            activeScreen.DeactivateScreen();
        }

        // any pending notification is shown before the requested screen
        if (NotificationSystem.Instance.AnyNotificationScreenPending)
        {
            notificationScreen.NextScreen = newScreen;
            newScreen = ScreenType.Notification;
        }

        // Switch screens
        nextScreen = GetScreen(newScreen);


        // With no screen showing, as on the first call from Start, the swap happens at once
        // instead of waiting for Update.
        if (activeScreen == null)
        {
            SwapScreens();  
        }
    }

    public void ShowPlayTutorialQuestion(ScreenType nextScreen)
    {
        NGUITutorialQuestionScreen playQuestion = GetScreen(ScreenType.PlayTutorial) as NGUITutorialQuestionScreen;
        if (playQuestion != null)
        {
            playQuestion.NextScreen = nextScreen;
            ChangeScreen(ScreenType.PlayTutorial);
        }
        // else we might be reaching this from an OnlineEvent
        else
        {
            ChangeScreen(nextScreen);
        }
    }

    public void ShowLeaderboardScreen(string trackName)
    {
        NGUITrackLeaderboardScreen leaderboard = GetScreen(ScreenType.TrackLeaderboard) as NGUITrackLeaderboardScreen;
        // here we could use the name of the track to draw the name as well
        leaderboard.TrackName = trackName;
        ChangeScreen(ScreenType.TrackLeaderboard);
    }
    
    /// <summary>
    /// Returns the NGUIBaseScreen that corresponds to the ScreenType requested, if 
    /// not found returns null.
    /// </summary>
    /// <param name="type">Type of the screen</param>
    /// <returns></returns>
    private NGUIBaseScreen GetScreen(ScreenType type)
    {
        foreach (NGUIBaseScreen screen in screens)
        {
            if (screen.Type == type)
            {
                return screen;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Switch the screen update the reference and change the camera if needed.
    /// </summary>
    private void SwapScreens()
    {
        if (activeScreen != null)
        {
            activeScreen.gameObject.SetActive(false);
        }

        activeScreen = nextScreen;
        nextScreen = null;

        // If Activating the new screen make sure to update the camera
        if (activeScreen != null)
        {
            int cameraIndex = 0;
            // The camera moves only when the screen asks for a scene index. cameraIndex is an out
            // value filled by the screen.
            if (activeScreen.ChangeSceneIndex(ref cameraIndex))
            {
                sceneController.SetSceneIndex(cameraIndex);
            }

            // The order is: ActivateScreen, then making the object active, then PostActivation.
            // PostActivation runs with the object already active.
            activeScreen.ActivateScreen();
            activeScreen.gameObject.SetActive(true);
            activeScreen.PostActivation();
        }
    }

    /// <summary>
    /// Select the first screen according to the game state
    /// </summary>
    /// <returns></returns>
    private ScreenType SelectFirstScreen()
    {
        ScreenType firstScreen;
        GameSetupInfo gameInfo = GameSetupInfo.Instance;
        // Invalid means no race has been run yet. BackFromEditor is handled separately and always
        // goes to the main menu.
        if (gameInfo.Results.FinishReason != RaceFinishReason.Invalid
            && gameInfo.Results.FinishReason != RaceFinishReason.BackFromEditor)
        {
            switch (gameInfo.GameType)
            {
                case GameType.Career:
                    firstScreen = ScreenType.CareerMain;
                    break;
                case GameType.QuickRace:
                    firstScreen = ScreenType.SelectTrack;
                    break;
                case GameType.Tutorial:
                    // tutorial always goes back to the main menu
                    firstScreen = ScreenType.MainMenu;
                    break;
                case GameType.Online:
                    firstScreen = ScreenType.LobbyScreen;
                    break;
                default:
                    DebugUtils.Assert(false, "Unknown game type! " + gameInfo.GameType);
                    firstScreen = ScreenType.MainMenu;
                    break;
            }
        }
        // special level to return to main menu
        else if (gameInfo.Results.FinishReason == RaceFinishReason.BackFromEditor)
        {
            firstScreen = ScreenType.MainMenu;
        }
        else
        {
            firstScreen = ScreenType.InitialScreen;
        }

        return firstScreen;
    }

    public void StartRace()
    {
        startRaceNextUpdate = true;
    }

    public void StartTrackEditor()
    {
        GameSetupInfo gameInfo = GameSetupInfo.Instance;
        gameInfo.GameType = GameType.TrackEditor;
        startRaceNextUpdate = true;
    }

    private void DoStartRace()
    {
        // Save user
        GameSetupInfo.Instance.User.Save();

        startRaceNextUpdate = false;
        // Load scene setup from the multiplayerscreen and start the race
        GameSetupInfo gameInfo = GameSetupInfo.Instance;

        // for the track editor load the track editor level
        if (gameInfo.GameType == GameType.TrackEditor)
        {
            // The track editor always loads this fixed scene and overrides any level name chosen
            // earlier.
            gameInfo.LevelName = "EditorEmptyScene";
            gameInfo.LoadMenuScene = false;
        }
        
		Application.LoadLevel("loading");
    }

    public void ExitGame()
    {
        // From the main screen with the Exit option
        Debug.Log("Exit the game!");
        // The Steam SDK is shut down before quitting, and only when an instance exists.
        if (SteamSDK.Instance != null)
        {
            SteamSDK.Instance.ShutDown();
        }

        Application.Quit();
    }
}
