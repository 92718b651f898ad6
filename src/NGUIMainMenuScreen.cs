/*
 * Main menu that maps the seven entries of its option control to career, quick race, online, track
 * editor, options, extras and exit. It sets GameSetupInfo.GameType where a game mode starts. Start
 * locks the online entry when no Steam user ID is available. Update runs fading, handles menu
 * input only while not fading out, and starts a stats-gathering race on Ctrl+F12.
 */
using System;
using UnityEngine;

public class NGUIMainMenuScreen : NGUIBaseScreen
{
    public const int SceneIndexForMainMenu = 0;

    public UISelectMainMenuOption mainMenuControl;
    public UILabel fpsLabel;
    private FPSCalculator fpsCalc;

    public override ScreenType Type
    {
        get { return ScreenType.MainMenu; }
    }

    private void Start()
    {
        Init();
        mainMenuControl.onElementSelected += OnElementSelected;
        if (fpsLabel != null)
        {
            // FPSCalculator is added only when an FPS label is assigned, and the label starts
            // hidden.
            fpsCalc = gameObject.AddComponent<FPSCalculator>();
            fpsLabel.enabled = false;
        }

        // A SteamId of 0 counts as not connected, which locks the online entry at index 2.
        bool steamConnected = (SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.SteamId != 0);
        
        if (!steamConnected)
        {
            mainMenuControl.locked[2] = true;
        }
    }

    private void Update()
    {
        UpdateFading();

        if (!fadingOut)
        {
            UpdateInputs();
        }

        // Held keys are read every frame, so F12 together with either Ctrl key starts the stats
        // run.
        if (Input.GetKey(KeyCode.F12))
        {
            if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                RunStatsGathering();
            }
        }
    }

    public override void PostActivation()
    {
        SetCareerBackground(false);
        menuManager.SceneController.LoadUserCar();
    }

    // we always return to the same scene
    public override bool ChangeSceneIndex(ref int sceneIndex)
    {
        sceneIndex = SceneIndexForMainMenu;
        return true;
    }

    private void RunStatsGathering()
    {
        // The stats-gathering setup is generated into GameSetupInfo before the race is started.
        GameSetupInfo.Instance.GenerateStatsGatheringSetupInfo();
        menuManager.StartRace();
    }

    public void OnElementSelected(GameObject obj)
    {
        if (fadingOut)
        {
            return;
        }

        // The index follows the control's order, 0 to 6 as listed below; any other index only
        // raises an assert.
        int selected = mainMenuControl.SelectedItem;
        switch (selected)
        {
            case 0: OnCareer(null); break;
            case 1: OnQuickRace(null); break;
            case 2: OnOnline(null); break;
            case 3: OnTrackEditor(null); break;
            case 4: OnOptions(null); break;
            case 5: OnExtras(null); break;
            case 6: OnExitGame(null); break;
            default:
                DebugUtils.Assert(false, "Invalid item index! " + selected + " (" + mainMenuControl.SelectedElemName + ")");
                break;
        }
    }

    private void OnCareer(GameObject go)
    {
        var setup = GameSetupInfo.Instance;
        setup.GameType = GameType.Career;

       // Until the in-game tutorial is marked as played, career first shows the tutorial question,
       // passing the screen to continue to.
       if (!setup.User.CareerProgress.InGameTutorialPlayed)
       {
           menuManager.ShowPlayTutorialQuestion(ScreenType.CareerMain);
       }
       else
       {
           menuManager.ChangeScreen(ScreenType.CareerMain);
       }
    }

    private void OnQuickRace(GameObject go)
    {
        var setup = GameSetupInfo.Instance;
        setup.GameType = GameType.QuickRace;

        // Quick race uses the same tutorial check as career, but continues to track selection.
        if (!setup.User.CareerProgress.InGameTutorialPlayed)
        {
          menuManager.ShowPlayTutorialQuestion(ScreenType.SelectTrack);
        }
       else
       {
          menuManager.ChangeScreen(ScreenType.SelectTrack);
       }
    }

    private void OnOnline(GameObject go)
    {
        var setup = GameSetupInfo.Instance;
        setup.GameType = GameType.Online;
        // Online always sets a plain race type before showing the online message screen.
        setup.RaceType = RaceType.Race;

        menuManager.ChangeScreen(ScreenType.OnlineMessage);
    }

    private void OnTrackEditor(GameObject go)
    {
        var setup = GameSetupInfo.Instance;
        setup.GameType = GameType.TrackEditor;

        menuManager.ChangeScreen(ScreenType.TrackEditorMain);
    }

    private void OnOptions(GameObject go)
    {
        menuManager.ChangeScreen(ScreenType.Options);
    }

    private void OnExtras(GameObject go)
    {
        menuManager.ChangeScreen(ScreenType.Extras);
    }

    private void OnExitGame(GameObject go)
    {
        menuManager.ChangeScreen(ScreenType.ConfirmExit);
    }
}
