/*
 * Runs the in-game driving tutorial as a state machine over InGameTutorialState: a welcome screen,
 * then throttle/brake, steering, two drift phases, a drift type choice, boost, power-up pickup,
 * power-up use and power-up info, and finally a goodbye screen that returns to the menu. Each
 * Activate…State method sets the screen text and pictures, may move the player, and usually lowers
 * audio and asks for a time freeze; it also resets the shared state, timer and playing fields.
 * When the screen is dismissed, OnTutorialScreenDismissed runs the matching …ScreenDismissed
 * handler, which resumes play. Update then runs the state's Update… method, which advances timers
 * and picks the next Activate call. StartTutorial must run first, because it is the only place
 * that sets tutorialScreen and localization.
 */
using UnityEngine;


public class InGameTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Values named Time… are compared against timers that add Time.deltaTime, so they are in
    /// seconds. TimeToStopGame is also used in Init as the factor for the muted audio volume.
    /// </summary>
    public const float TimeNotDrivingToRestartWelcomeState = 15f;
    public const float DistanceDrivenToGoToDrift = 250f;
    public const float TimeDriftingToGoToNextState = 1.25f;
    public const float TimeNotBoostinToResetBoostInfo = 10f;
    public const float TimeAfterBoostToChangeState = 3f;
    public const float TimeWithNoPowerUpToReset = 8f;
    public const float TimeAfterPowerUpAcquisitionToChangeState = 0.5f;
    public const float TimeWithNoPowerUpUsedToReset = 6f;
    public const float TimeAfterPowerUpUseToChangeState = 0.5f;
    public const float TimeToStopGame = 0.1f;

    /// <summary>
    /// Drives both the per-frame dispatch in Update and the dismissal dispatch in
    /// OnTutorialScreenDismissed, so an Activate method must set it before its screen can be
    /// dismissed.
    /// </summary>
    InGameTutorialState state;

    RaceManager raceManager;
    SkidmarkManager skidmarkManager;

    /// <summary>
    /// Its meaning depends on the state. It holds slow-driving time in ThrottleBrake and Steer,
    /// non-drifting time in the drift states, and time since entry or since the goal was reached in
    /// the boost and power-up states.
    /// </summary>
    float timer;
    Track track;
    /// <summary>
    /// False while a tutorial screen is showing. It is set true only by the …ScreenDismissed
    /// handlers, and the active Update… methods return early until then.
    /// </summary>
    bool playing = false;
    CameraManager camManager;
    PickUpManager pickUpManager;
    StartGrid startGrid;

    bool initialized = false;
    InGameTutorialScreen tutorialScreen;
    TutorialHintScreen tutorialHintScreen;
    TutorialDriftTypeSelectionScreen driftSelectionScreen;
    TutorialPowerUpTypesScreen powerUpsInfoScreen;

    Localization localization;

    /// <summary>
    /// Drifting time adds up across separate drifts and is never reset when a drift ends. It is
    /// cleared only when a drift state is activated.
    /// </summary>
    float driftingTimer = 0f;
    bool boostUsed = false;
    bool powerUpAcquired = false;
    bool powerUpUsed = false;

    /// <summary>
    /// Set by PlayerReachedCheckpoint and read by the next Update of ThrottleBrake or Steer.
    /// </summary>
    bool stateFinished = false;

    /// <summary>
    /// Both defaults are overwritten in Init. audioOnVolume takes the user's SoundVolume, and
    /// audioOffVolume becomes TimeToStopGame times that value.
    /// </summary>
    float audioOnVolume = 1f;
    float audioOffVolume = 0.1f;

    /// <summary>
    /// StopTime sets these fields, and FixedUpdate reads them to freeze the game a short moment
    /// later instead of at once.
    /// </summary>
    bool stopping = false;
    float stoppingTimer = 0f;

    /// <summary>
    /// Written from outside through PlayerInTurn. Only the drift hint logic reads it.
    /// </summary>
    bool playerInTurn;


    public InGameTutorialState State {
        get { return state; }
    }

    public bool PlayerInTurn {
        get { return playerInTurn; }
        set { playerInTurn = value; }
    }

    private void Awake() {
        Init();
    }

    /// <summary>
    /// Time.deltaTime is scaled by Time.timeScale, so no state timer advances while the game is
    /// frozen behind a screen. Welcome, DriftTypeSelection, BoostBar, PowerUpsInfo and GoodBye have
    /// empty handlers and advance only through dismissals or UseHoldToDrift.
    /// </summary>
    private void Update() {
        float dt = Time.deltaTime;

        switch (state) {
        case InGameTutorialState.Welcome:
            UpdateWelcome(dt);
            break;
        case InGameTutorialState.ThrottleBrake:
            UpdateThrottleBrake(dt);
            break;
        case InGameTutorialState.Steer:
            UpdateSteer(dt);
            break;
        case InGameTutorialState.Drift:
            UpdateDrift(dt);
            break;
        case InGameTutorialState.Drift2:
            UpdateDrift2(dt);
            break;
        case InGameTutorialState.DriftTypeSelection:
            UpdateDriftTypeSelection(dt);
            break;
        case InGameTutorialState.BoostBar:
            UpdateBoostBar(dt);
            break;
        case InGameTutorialState.Boost:
            UpdateBoost(dt);
            break;
        case InGameTutorialState.PowerUpsAcquire:
            UpdatePowerUpsAqcuire(dt);
            break;
        case InGameTutorialState.PowerUpsInfo:
            UpdatePowerUpsInfo(dt);
            break;
        case InGameTutorialState.PowerUpsUse:
            UpdatePowerUpsUse(dt);
            break;
        case InGameTutorialState.GoodBye:
            UpdateGoodBye(dt);
            break;
        default:
            DebugUtils.Assert(false, "Invalid state! " + state);
            break;
        }
    }

    /// <summary>
    /// Finishes the freeze requested by StopTime. For example, with 0.02-second fixed steps,
    /// stoppingTimer reaches 0.1 after five steps; t falls to 0, which passes the 0.01 threshold,
    /// and timeScale is set to 0.
    /// </summary>
    private void FixedUpdate() {
        if (stopping) {
            stoppingTimer += Time.fixedDeltaTime;
            float t = 1f - Mathf.Clamp01(stoppingTimer / TimeToStopGame);
            if (t <= 0.01f) {
                // Cleared before timeScale goes to 0, because FixedUpdate is not called while time
                // is stopped.
                stopping = false;
                Time.timeScale = 0f;
                raceManager.ForceTutorialScreen();

                // These two states show their own dedicated screen in place of the generic
                // tutorial screen. The swap happens here, once the freeze is complete.
                if (state == InGameTutorialState.DriftTypeSelection) {
                    tutorialScreen.gameObject.SetActive(false);
                    driftSelectionScreen.gameObject.SetActive(true);
                }
                else if (state == InGameTutorialState.PowerUpsInfo) {
                    tutorialScreen.gameObject.SetActive(false);
                    powerUpsInfoScreen.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Checkpoints tagged with another state are ignored. Only ThrottleBrake and Steer treat a
    /// checkpoint as completion, and the move to the next state happens in the following Update.
    /// </summary>
    public void PlayerReachedCheckpoint(TutorialCheckpoint checkpoint) {
        if (checkpoint.tutorialState != state) { return; }

        switch (state) {
        case InGameTutorialState.ThrottleBrake:
            stateFinished = true;
            break;
        case InGameTutorialState.Steer:
            stateFinished = true;
            break;
        default: break;
        }
    }

    /// <summary>
    /// If time is already stopped, no new freeze starts, so FixedUpdate does not reach its screen
    /// swap for that call.
    /// </summary>
    private void StopTime() {
        if (Time.timeScale <= 0f) {
            return;
        }

        stopping = true;
        stoppingTimer = 0f;
    }

    /// <summary>
    /// Only the welcome state shows the screen without StopTime, and it places the player at the
    /// start grid standing still.
    /// </summary>
    private void ActivateWelcomeState() {
        string title = localization.Get("Tutorial_Welcome_Title");
        string text  = localization.Get("Tutorial_Welcome_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        raceManager.ForceTutorialScreen();

        ResetPlayerToInitialPosition(0f);
        tutorialScreen.HideAllLabelsAndPics();
        raceManager.GetPlayerHUD(raceManager.GetLocalPlayer()).ShowTutorialProgressBar(false);

        AudioListener.volume = audioOffVolume;

        state = InGameTutorialState.Welcome;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    /// <summary>
    /// The welcome screen does not resume play. It goes straight on to the ThrottleBrake screen.
    /// </summary>
    private void WelcomeScreenDismissed() {
        ActivateThrottleBrakeState();
    }

    private void UpdateWelcome(float dt) {
    }

    /// <summary>
    /// Reached from the welcome dismissal and again from UpdateThrottleBrake when the player drives
    /// too slowly for too long. In that case the instructions are shown again without moving the
    /// player.
    /// </summary>
    private void ActivateThrottleBrakeState() {
        string title = localization.Get("Tutorial_ThrottleBrake_Title");
        string text  = localization.Get("Tutorial_ThrottleBrake_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.arrowsPic.enabled = true;
        tutorialScreen.leftTriggerPic.enabled = true;
        tutorialScreen.rightTriggerPic.enabled = true;

        tutorialHintScreen.gameObject.SetActive(false);

        StopTime();

        state = InGameTutorialState.ThrottleBrake;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    /// <summary>
    /// Same resume pattern as the other …ScreenDismissed handlers: return to the game, set playing,
    /// restore the volume, then show the HUD message and the hint.
    /// </summary>
    private void ThrottleBrakeScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;

        string hudMsg = localization.Get("Tutorial_ThrottleBrake_HUD_Message");
        raceManager.SetHUDMessageLabelText(hudMsg);

        tutorialHintScreen.ShowThorttleBrakeHint();
    }

    /// <summary>
    /// The state ends only by reaching the ThrottleBrake checkpoint. Time spent below 50 km/h adds
    /// up without resetting when the player speeds up, and after 15 seconds in total the state
    /// restarts.
    /// </summary>
    private void UpdateThrottleBrake(float dt) {
        if (!playing) { return; }

        if (stateFinished) {
            ActivateSteerState();
        }

        LogicPlayer player = raceManager.GetLocalPlayer();
        if (player.CarComponent.groundSpeed < Utils.KmhToMs(50f)) {
            timer += dt;
        }

        if (timer >= TimeNotDrivingToRestartWelcomeState) {
            ActivateThrottleBrakeState();
        }
    }

    /// <summary>
    /// Moves arrowsPic to a fixed x of -320 while keeping its y and z, so the arrows sit beside the
    /// stick picture.
    /// </summary>
    private void ActivateSteerState() {
        string title = localization.Get("Tutorial_Steer_Title");
        string text  = localization.Get("Tutorial_Steer_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.arrowsPic.enabled = true;
        tutorialScreen.arrowsPic.transform.localPosition = new Vector3(
            -320f, tutorialScreen.arrowsPic.transform.localPosition.y, tutorialScreen.arrowsPic.transform.localPosition.z
        );
        tutorialScreen.leftStickPic.enabled = true;

        tutorialHintScreen.gameObject.SetActive(false);

        StopTime();

        state = InGameTutorialState.Steer;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    private void SteerScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;

        string hudMsg = localization.Get("Tutorial_Steer_HUD_Message");
        raceManager.SetHUDMessageLabelText(hudMsg);

        tutorialHintScreen.ShowSteerHint();
    }

    /// <summary>
    /// Same rule as UpdateThrottleBrake: the Steer checkpoint ends the state, and 15 seconds in
    /// total below 50 km/h restarts it.
    /// </summary>
    private void UpdateSteer(float dt) {
        if (!playing) { return; }

        if (stateFinished) {
            ActivateDriftState();
        }

        LogicPlayer player = raceManager.GetLocalPlayer();
        if (player.CarComponent.groundSpeed < Utils.KmhToMs(50f)) {
            timer += dt;
        }

        if (timer >= TimeNotDrivingToRestartWelcomeState) {
            ActivateSteerState();
        }
    }

    /// <summary>
    /// Places the player 550 units along the track at zero speed and turns on the tutorial progress
    /// bar. It also sets UseHoldToDriftMechanic to true for this first drift phase.
    /// </summary>
    private void ActivateDriftState() {
        string title = localization.Get("Tutorial_Drift_Title");
        string text  = localization.Get("Tutorial_Drift_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.buttonBPic.enabled = true;
        tutorialScreen.controlPic.enabled = true;

        AudioListener.volume = audioOffVolume;

        ResetPlayerToAheadPosition(0f, 550f);
        StopTime();

        tutorialHintScreen.gameObject.SetActive(false);
        raceManager.ForceTutorialScreen();
        raceManager.GetPlayerHUD(raceManager.GetLocalPlayer()).ShowTutorialProgressBar(true);

        state = InGameTutorialState.Drift;
        stateFinished = false;
        playing = false;
        timer = 0f;
        driftingTimer = 0f;

        GameSetupInfo.Instance.User.Options.UseHoldToDriftMechanic = true;
    }

    /// <summary>
    /// The drift HUD message is a format string; {0} is filled with TimeDriftingToGoToNextState
    /// (1.25).
    /// </summary>
    private void DriftScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;


        string hudMsg = localization.Get("Tutorial_Drift_HUD_Message");
        string hudMsgFormated = string.Format(hudMsg, TimeDriftingToGoToNextState);
        raceManager.SetHUDMessageLabelText(hudMsgFormated);

        tutorialHintScreen.ShowDriftHint();
    }

    /// <summary>
    /// Moves on once the total drifting time reaches 1.25 seconds. Non-drifting time adds up, and
    /// after 45 seconds the Drift state restarts, which puts the player back at the 550-unit point.
    /// Progress is driftingTimer / 1.25; for example, 0.5 seconds of drifting shows 0.4.
    /// </summary>
    private void UpdateDrift(float dt) {
        if (!playing) { return; }

        LogicPlayer player = raceManager.GetLocalPlayer();

        if (player.CarComponent.drifting) {
            driftingTimer += dt;
        }
        else {
            timer += dt;
        }
        
        if (driftingTimer >= TimeDriftingToGoToNextState) {
            ActivateDrift2State();
        }
        else {
            float t = driftingTimer / TimeDriftingToGoToNextState;
            raceManager.UpdateTutorialProgressHUD(t);
        }

        if (timer >= 45f) {
            ActivateDriftState();
        }

        // The hint is picked each frame in a fixed order. Below 125 km/h the hint asks for more
        // speed. Otherwise, in a turn every icon is shown at full alpha. Outside a turn only the
        // throttle-related icons stay at full alpha and the rest are dimmed to 0.5.
        Localization loc = Localization.instance;

        if (player.CarComponent.groundSpeed < Utils.KmhToMs(125f)) {
            tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Faster");

            tutorialHintScreen.arrowUpPic.alpha = 1f;
            tutorialHintScreen.controlPic.alpha = 0.5f;
            tutorialHintScreen.arrowRightPic.alpha = 0.5f;
            tutorialHintScreen.rightTriggerPic.alpha = 1f;
            tutorialHintScreen.leftStickPic.alpha = 0.5f;
            tutorialHintScreen.buttonBPic.alpha = 0.5f;
            tutorialHintScreen.wiiUZR.alpha = 1f;
            tutorialHintScreen.wiiULStick.alpha = 0.5f;
            tutorialHintScreen.wiiUA.alpha = 0.5f;
        }

        else if (playerInTurn) {
            tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Turn_And_Drift");

            tutorialHintScreen.arrowUpPic.alpha = 1f;
            tutorialHintScreen.controlPic.alpha = 1f;
            tutorialHintScreen.arrowRightPic.alpha = 1f;
            tutorialHintScreen.rightTriggerPic.alpha = 1f;
            tutorialHintScreen.leftStickPic.alpha = 1f;
            tutorialHintScreen.buttonBPic.alpha = 1f;
            tutorialHintScreen.wiiUZR.alpha = 1f;
            tutorialHintScreen.wiiULStick.alpha = 1f;
            tutorialHintScreen.wiiUA.alpha = 1f;
        }

        else {
            tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Curve");

            tutorialHintScreen.arrowUpPic.alpha = 1f;
            tutorialHintScreen.controlPic.alpha = 0.5f;
            tutorialHintScreen.arrowRightPic.alpha = 0.5f;
            tutorialHintScreen.rightTriggerPic.alpha = 1f;
            tutorialHintScreen.leftStickPic.alpha = 0.5f;
            tutorialHintScreen.buttonBPic.alpha = 0.5f;
            tutorialHintScreen.wiiUZR.alpha = 1f;
            tutorialHintScreen.wiiULStick.alpha = 0.5f;
            tutorialHintScreen.wiiUA.alpha = 0.5f;
        }
    }

    /// <summary>
    /// Second drift phase with UseHoldToDriftMechanic set to false, so the player tries both
    /// settings before choosing. Skid marks are cleared along with the position reset.
    /// </summary>
    private void ActivateDrift2State() {
        string title = localization.Get("Tutorial_Drift2_Title");
        string text  = localization.Get("Tutorial_Drift2_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.buttonBPic.enabled = true;
        tutorialScreen.controlPic.enabled = true;

        AudioListener.volume = audioOffVolume;

        ResetPlayerToAheadPosition(0f, 550f);
        skidmarkManager.Reset();
        StopTime();

        tutorialHintScreen.gameObject.SetActive(false);
        raceManager.ForceTutorialScreen();

        state = InGameTutorialState.Drift2;
        stateFinished = false;
        playing = false;
        timer = 0f;
        driftingTimer = 0f;

        GameSetupInfo.Instance.User.Options.UseHoldToDriftMechanic = false;
    }

    /// <summary>
    /// Turns the progress bar on again, because that bar stays off until this dismissal.
    /// </summary>
    private void Drift2ScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;

        string hudMsg = localization.Get("Tutorial_Drift_HUD_Message");
        string hudMsgFormated = string.Format(hudMsg, TimeDriftingToGoToNextState);
        raceManager.SetHUDMessageLabelText(hudMsgFormated);

        raceManager.GetPlayerHUD(raceManager.GetLocalPlayer()).ShowTutorialProgressBar(true);

        tutorialHintScreen.ShowDriftHint();
    }

    /// <summary>
    /// Same counting as UpdateDrift, except that the 45-second non-drifting timeout also moves on
    /// to DriftTypeSelection instead of restarting.
    /// </summary>
    private void UpdateDrift2(float dt) {
        if (!playing) { return; }

        LogicPlayer player = raceManager.GetLocalPlayer();

        if (player.CarComponent.drifting) {
            driftingTimer += dt;
        }
        else {
            timer += dt;
        }
        
        if (driftingTimer >= TimeDriftingToGoToNextState) {
            ActivateDriftTypeSelectionState();
        }
        else {
            float t = driftingTimer / TimeDriftingToGoToNextState;
            raceManager.UpdateTutorialProgressHUD(t);
        }

        if (timer >= 45f) {
            ActivateDriftTypeSelectionState();
        }

        Localization loc = Localization.instance;

        if (player.CarComponent.groundSpeed < Utils.KmhToMs(125f)) {
            tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Faster");

            tutorialHintScreen.arrowUpPic.alpha = 1f;
            tutorialHintScreen.controlPic.alpha = 0.5f;
            tutorialHintScreen.arrowRightPic.alpha = 0.5f;
            tutorialHintScreen.rightTriggerPic.alpha = 1f;
            tutorialHintScreen.leftStickPic.alpha = 0.5f;
            tutorialHintScreen.buttonBPic.alpha = 0.5f;
            tutorialHintScreen.wiiUZR.alpha = 1f;
            tutorialHintScreen.wiiULStick.alpha = 0.5f;
            tutorialHintScreen.wiiUA.alpha = 0.5f;
        }

        else if (playerInTurn) {
            if (!player.CarComponent.drifting) {
                tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Turn_And_Drift");

                tutorialHintScreen.arrowUpPic.alpha = 1f;
                tutorialHintScreen.controlPic.alpha = 1f;
                tutorialHintScreen.arrowRightPic.alpha = 1f;
                tutorialHintScreen.rightTriggerPic.alpha = 1f;
                tutorialHintScreen.leftStickPic.alpha = 1f;
                tutorialHintScreen.buttonBPic.alpha = 1f;
                tutorialHintScreen.wiiUZR.alpha = 1f;
                tutorialHintScreen.wiiULStick.alpha = 1f;
                tutorialHintScreen.wiiUA.alpha = 1f;
            }
            else {
                tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Release_Drift");

                tutorialHintScreen.arrowUpPic.alpha = 1f;
                tutorialHintScreen.controlPic.alpha = 0.5f;
                tutorialHintScreen.arrowRightPic.alpha = 1f;
                tutorialHintScreen.rightTriggerPic.alpha = 1f;
                tutorialHintScreen.leftStickPic.alpha = 1f;
                tutorialHintScreen.buttonBPic.alpha = 0.5f;
                tutorialHintScreen.wiiUZR.alpha = 1f;
                tutorialHintScreen.wiiULStick.alpha = 1f;
                tutorialHintScreen.wiiUA.alpha = 0.5f;
            }
        }

        else {
            tutorialHintScreen.HintText = loc.Get("Tutorial_Drift_Hint_Curve");

            tutorialHintScreen.arrowUpPic.alpha = 1f;
            tutorialHintScreen.controlPic.alpha = 0.5f;
            tutorialHintScreen.arrowRightPic.alpha = 0.5f;
            tutorialHintScreen.rightTriggerPic.alpha = 1f;
            tutorialHintScreen.leftStickPic.alpha = 0.5f;
            tutorialHintScreen.buttonBPic.alpha = 0.5f;
            tutorialHintScreen.wiiUZR.alpha = 1f;
            tutorialHintScreen.wiiULStick.alpha = 0.5f;
            tutorialHintScreen.wiiUA.alpha = 0.5f;
        }
    }

    /// <summary>
    /// Leaves the generic screen text untouched. After the freeze completes, FixedUpdate replaces
    /// the tutorial screen with the drift selection screen, and the state ends only through
    /// UseHoldToDrift.
    /// </summary>
    private void ActivateDriftTypeSelectionState() {
        tutorialHintScreen.gameObject.SetActive(false);
        StopTime();

        raceManager.GetPlayerHUD(raceManager.GetLocalPlayer()).ShowTutorialProgressBar(false);

        AudioListener.volume = audioOffVolume;

        state = InGameTutorialState.DriftTypeSelection;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    /// <summary>
    /// Public entry used by the drift selection screen. It hides that screen, stores the chosen
    /// option in the user settings, saves them, and then starts the boost bar explanation.
    /// </summary>
    public void UseHoldToDrift(bool useHoldToDrift) {
        driftSelectionScreen.gameObject.SetActive(false);
        GameSetupInfo.Instance.User.Options.UseHoldToDriftMechanic = useHoldToDrift;
        GameSetupInfo.Instance.User.Save();

        ActivateBoostBarState();
    }

    void UpdateDriftTypeSelection(float dt) {
    }

    /// <summary>
    /// Places the player 0 units along the track moving at 50 km/h and clears the skid marks. The
    /// same method runs again from UpdateBoost when no boost is used in time.
    /// </summary>
    private void ActivateBoostBarState() {
        string title = localization.Get("Tutorial_BoostBar_Title");
        string text  = localization.Get("Tutorial_BoostBar_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.boostBarPic.enabled = true;

        AudioListener.volume = audioOffVolume;

        StopTime();

        tutorialHintScreen.gameObject.SetActive(false);
        raceManager.GetPlayerHUD(raceManager.GetLocalPlayer()).ShowTutorialProgressBar(false);
        raceManager.ForceTutorialScreen();
        ResetPlayerToAheadPosition(50f, 0f);
        skidmarkManager.Reset();

        state = InGameTutorialState.BoostBar;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    /// <summary>
    /// Goes straight to the Boost screen without resuming play.
    /// </summary>
    private void BoostBarScreenDismissed() {
        ActivateBoostState();
    }

    private void UpdateBoostBar(float dt) {
    }

    /// <summary>
    /// Fills the boost bar so the player can boost as soon as play resumes. It does not call
    /// StopTime, because it follows the BoostBar screen with no resume in between.
    /// </summary>
    private void ActivateBoostState() {
        string title = localization.Get("Tutorial_Boost_Title");
        string text  = localization.Get("Tutorial_Boost_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.buttonAPic.enabled = true;
        tutorialScreen.shiftPic.enabled = true;

        tutorialHintScreen.gameObject.SetActive(false);
        raceManager.ForceTutorialScreen();

        LogicPlayer player = raceManager.GetLocalPlayer();
        player.CarComponent.BoostBar = 1f;

        state = InGameTutorialState.Boost;
        playing = false;
        stateFinished = false;
        timer = 0f;
        boostUsed = false;
    }

    private void BoostScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;

        string hudMsg = localization.Get("Tutorial_Boost_HUD_Message");
        raceManager.SetHUDMessageLabelText(hudMsg);

        tutorialHintScreen.ShowBoostHint();
    }

    /// <summary>
    /// The timer counts from resume until the first boosting frame, then restarts from zero. With
    /// no boost after 10 seconds the BoostBar state runs again. After a boost, progress is timer /
    /// 3; for example, 1.5 seconds shows 0.5, and at 3 seconds the power-up pickup state starts.
    /// </summary>
    private void UpdateBoost(float dt) {
        if (!playing) { return; }

        timer += dt;

        LogicPlayer player = raceManager.GetLocalPlayer();

        if (!boostUsed && player.CarComponent.boosting) {
            boostUsed = true;
            timer = 0f;
        }

        if (boostUsed) {
            float t = timer / TimeAfterBoostToChangeState;
            raceManager.UpdateTutorialProgressHUD(t);
        }

        if (!boostUsed && timer >= TimeNotBoostinToResetBoostInfo) {
            ActivateBoostBarState();
        }
        else if (boostUsed && timer >= TimeAfterBoostToChangeState) {
            ActivatePowerUpsAqcuireState();
        }
    }

    /// <summary>
    /// Enables and respawns pickups, which StartTutorial disabled, and places the player 50 units
    /// along the track at rest. The same method runs again on timeout, which also respawns the
    /// pickups.
    /// </summary>
    private void ActivatePowerUpsAqcuireState() {
        string title = localization.Get("Tutorial_PowerUpsAqcuire_Title");
        string text = localization.Get("Tutorial_PowerUpsAqcuire_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.pickUpPic.enabled = true;
        raceManager.ForceTutorialScreen();

        tutorialHintScreen.gameObject.SetActive(false);

        pickUpManager.EnablePickUps(true);
        pickUpManager.RespawnPickUps();
        ResetPlayerToAheadPosition(0f, 50f);
        StopTime();
        AudioListener.volume = audioOffVolume;

        state = InGameTutorialState.PowerUpsAcquire;
        stateFinished = false;
        playing = false;
        timer = 0f;
        powerUpAcquired = false;
    }

    /// <summary>
    /// Shows the hint screen with no pictures and only the text message.
    /// </summary>
    private void PowerUpsAqcuireScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;

        tutorialHintScreen.HideAllPics();
        tutorialHintScreen.gameObject.SetActive(true);
        string hint = localization.Get("Tutorial_PowerUpsAqcuire_HUD_Message");
        tutorialHintScreen.HintText = hint;
    }

    /// <summary>
    /// Any power-up type other than Invalid counts as picked up, and the progress bar jumps
    /// straight to full. The state restarts after 8 seconds without one. After pickup, it waits 0.5
    /// seconds before asking the player to use the power-up.
    /// </summary>
    private void UpdatePowerUpsAqcuire(float dt) {
        if (!playing) { return; }

        timer += dt;
        
        LogicPlayer player = raceManager.GetLocalPlayer();
        if (!powerUpAcquired && player.CurrentPowerUpType != PowerUpType.Invalid) {
            powerUpAcquired = true;
            timer = 0f;

            raceManager.UpdateTutorialProgressHUD(1f);
        }

        if (!powerUpAcquired && timer >= TimeWithNoPowerUpToReset) {
            ActivatePowerUpsAqcuireState();
        }
        else if (powerUpAcquired && timer >= TimeAfterPowerUpAcquisitionToChangeState) {
            ActivatePowerUpsUseState();
        }
    }

    /// <summary>
    /// Does not move the player or respawn pickups, so a restart from timeout keeps the power-up
    /// the player is already holding.
    /// </summary>
    private void ActivatePowerUpsUseState() {
        string title = localization.Get("Tutorial_PowerUpsUse_Title");
        string text = localization.Get("Tutorial_PowerUpsUse_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.buttonXPic.enabled = true;
        tutorialScreen.spacebarPic.enabled = true;

        StopTime();
        tutorialHintScreen.gameObject.SetActive(false);

        state = InGameTutorialState.PowerUpsUse;
        stateFinished = false;
        playing = false;
        timer = 0f;
        powerUpUsed = false;
    }

    private void PowerUpsUseScreenDismissed() {
        raceManager.GoToGameFromTutorial();
        playing = true;
        AudioListener.volume = audioOnVolume;

        tutorialHintScreen.ShowUsePowerUpHint();
        string hint = localization.Get("Tutorial_PowerUpsUse_HUD_Message");
        tutorialHintScreen.HintText = hint;
    }

    /// <summary>
    /// TriggerPowerUp on the car marks the power-up as used. Without it, the use screen returns
    /// after 6 seconds. After use, it waits 0.5 seconds before showing the power-up info.
    /// </summary>
    private void UpdatePowerUpsUse(float dt) {
        if (!playing) { return; }

        timer += dt;

        LogicPlayer player = raceManager.GetLocalPlayer();
        if (!powerUpUsed && player.CarComponent.TriggerPowerUp) {
            powerUpUsed = true;
            timer = 0f;

            raceManager.UpdateTutorialProgressHUD(1f);
        }

        if (!powerUpUsed && timer >= TimeWithNoPowerUpUsedToReset) {
            ActivatePowerUpsUseState();
        }
        else if (powerUpUsed && timer >= TimeAfterPowerUpUseToChangeState) {
            ActivatePowerUpsInfoState();
        }
    }

    /// <summary>
    /// Like DriftTypeSelection, this state relies on the FixedUpdate swap, which hides the tutorial
    /// screen and shows powerUpsInfoScreen once time has stopped.
    /// </summary>
    private void ActivatePowerUpsInfoState() {
        string title = localization.Get("Tutorial_PowerUpsInfo_Title");
        string text = localization.Get("Tutorial_PowerUpsInfo_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();
        tutorialScreen.powerUpBoostPic.enabled = true;
        tutorialScreen.powerUpGluePic.enabled = true;
        tutorialScreen.powerUpOilPic.enabled = true;

        AudioListener.volume = audioOffVolume;

        tutorialHintScreen.gameObject.SetActive(false);
        StopTime();

        state = InGameTutorialState.PowerUpsInfo;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    /// <summary>
    /// Hides the info screen itself before the goodbye text appears on the generic tutorial screen.
    /// </summary>
    private void PowerUpsInfoScreenDismissed() {
        powerUpsInfoScreen.gameObject.SetActive(false);
        ActivateGoodByeState();
    }

    private void UpdatePowerUpsInfo(float dt) {
    }

    /// <summary>
    /// Re-centres the background and title and shifts the text label to x = -200, keeping their y
    /// and z. It does not call StopTime.
    /// </summary>
    private void ActivateGoodByeState() {
        string title = localization.Get("Tutorial_GoodBye_Title");
        string text = localization.Get("Tutorial_GoodBye_Text_PC");

        tutorialScreen.TitleText = title;
        tutorialScreen.MainText = text;
        tutorialScreen.HideAllLabelsAndPics();

        tutorialScreen.background.localPosition = new Vector3(
            0f, tutorialScreen.background.localPosition.y, tutorialScreen.background.localPosition.z
        );
        tutorialScreen.textLabel.transform.localPosition = new Vector3(
            -200f, tutorialScreen.textLabel.transform.localPosition.y, tutorialScreen.textLabel.transform.localPosition.z
        );
        tutorialScreen.titleLabel.transform.localPosition = new Vector3(
            0, tutorialScreen.titleLabel.transform.localPosition.y, tutorialScreen.titleLabel.transform.localPosition.z
        );

        raceManager.ForceTutorialScreen();
        AudioListener.volume = audioOffVolume;

        tutorialHintScreen.gameObject.SetActive(false);

        state = InGameTutorialState.GoodBye;
        stateFinished = false;
        playing = false;
        timer = 0f;
    }

    /// <summary>
    /// Marks the tutorial as played and saves the user before leaving. It sets volume to 1 instead
    /// of audioOnVolume, reports the session to the achievements manager, and returns to the menu.
    /// </summary>
    private void GoodByeScreenDismissed() {
        UserInfo user = GameSetupInfo.Instance.User;
        user.CareerProgress.InGameTutorialPlayed = true;
        user.Save();
        
        AudioListener.volume = 1f;

        AchievementsManager.Instance.GameFinished(raceManager, GameSetupInfo.Instance);
        raceManager.GoBackToMenu(RaceFinishReason.QuitThroughMenu);
    }

    private void UpdateGoodBye(float dt) {
    }

    /// <summary>
    /// Runs once from Awake or from StartTutorial, whichever comes first. Scene managers are found
    /// with FindObjectOfType, which gives null when none exists. The three child screens are
    /// searched with inactive objects included, and indexing [0] throws if one is missing.
    /// </summary>
    private void Init() {
        if (initialized) { return; }

        raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
        skidmarkManager = FindObjectOfType(typeof(SkidmarkManager)) as SkidmarkManager;
        track = FindObjectOfType(typeof(Track)) as Track;
        camManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
        pickUpManager = FindObjectOfType(typeof(PickUpManager)) as PickUpManager;
        startGrid = FindObjectOfType(typeof(StartGrid)) as StartGrid;

        audioOnVolume = GameSetupInfo.Instance.User.Options.SoundVolume;
        audioOffVolume = TimeToStopGame * audioOnVolume;

        tutorialHintScreen = this.GetComponentsInChildren<TutorialHintScreen>(true)[0];
        driftSelectionScreen = this.GetComponentsInChildren<TutorialDriftTypeSelectionScreen>(true)[0];
        powerUpsInfoScreen = this.GetComponentsInChildren<TutorialPowerUpTypesScreen>(true)[0];

        initialized = true;
    }

    /// <summary>
    /// Sets up the screen that the rest of the class depends on and subscribes to its
    /// ScreenDismissed event. Pickups stay disabled until the power-up pickup state.
    /// </summary>
    public void StartTutorial(InGameTutorialScreen screen) {
        if (!initialized) {
            Init();
        }

        tutorialScreen = screen;
        tutorialScreen.ScreenDismissed += OnTutorialScreenDismissed;
        localization = Localization.instance;

        pickUpManager.EnablePickUps(false);

        state = InGameTutorialState.Welcome;
        ActivateWelcomeState();
    }
    
    /// <summary>
    /// Uses grid slot 0 and the grid's rotation.
    /// </summary>
    private void ResetPlayerToInitialPosition(float speed) {
        Vector3 position = startGrid.GetPlayerPosition(0);
        ResetPlayerToPosition(position, startGrid.transform.rotation, speed);
    }

    /// <summary>
    /// Turns a distance along the track into a fraction of TrackLength, clamped to 0–1; for
    /// example, 550 on a track 2200 long gives 0.25. It then looks up the track point for (0.5,
    /// fraction), drops it onto the ground, and faces the player along that link's direction.
    /// </summary>
    private void ResetPlayerToAheadPosition(float speed, float distAhead) {
        float distFraction = Mathf.Clamp01(distAhead / track.TrackLength);

        TrackLink link;
        Vector2 uv;
        track.GetLinkAndLocalUV(new Vector2(0.5f, distFraction), out link, out uv);
        Vector3 position = link.GetPoint(uv);
        position = LogicPlayer.FindGroundPos(position);

        ResetPlayerToPosition(position, link.NormalizedDir, speed);
    }

    /// <summary>
    /// Rotates the +Z axis by the orientation to get a facing direction for the overload below.
    /// </summary>
    private void ResetPlayerToPosition(Vector3 position, Quaternion orientation, float speed) {
        Vector3 direction = new Vector3(0f, 0f, 1f);
        direction = orientation * direction;

        ResetPlayerToPosition(position, direction, speed);
    }

    /// <summary>
    /// Points the player along the direction with world up, resets the player, boost and car when a
    /// car component exists, and then sets the rigidbody velocity along the new forward from the
    /// speed given in km/h.
    /// </summary>
    private void ResetPlayerToPosition(Vector3 position, Vector3 direction, float speed) {
        LogicPlayer player = raceManager.GetLocalPlayer();

        player.transform.position = position;
        player.transform.LookAt(player.transform.position + direction, Vector3.up);

        if (player.CarComponent != null) {
            player.Reset();
            player.CarComponent.ResetBoost();
            player.CarComponent.ResetCar();
        }

        if (player.rigidbody != null) {
            Vector3 v = Utils.KmhToMs(speed) * player.transform.forward;
            player.rigidbody.velocity = v;
        }
    }

    /// <summary>
    /// Called through the ScreenDismissed event subscribed in StartTutorial. The state at the time
    /// of dismissal picks the handler, so Activate methods must have set state before the screen
    /// can be closed.
    /// </summary>
    public void OnTutorialScreenDismissed() {
        switch (state) {
        case InGameTutorialState.Welcome:
            WelcomeScreenDismissed();
            break;
        case InGameTutorialState.ThrottleBrake:
            ThrottleBrakeScreenDismissed();
            break;
        case InGameTutorialState.Steer:
            SteerScreenDismissed();
            break;
        case InGameTutorialState.Drift:
            DriftScreenDismissed();
            break;
        case InGameTutorialState.Drift2:
            Drift2ScreenDismissed();
            break;
        case InGameTutorialState.DriftTypeSelection:
            // This is not for a screen but for the drift selection info
            break;
        case InGameTutorialState.BoostBar:
            BoostBarScreenDismissed();
            break;
        case InGameTutorialState.Boost:
            BoostScreenDismissed();
            break;
        case InGameTutorialState.PowerUpsAcquire:
            PowerUpsAqcuireScreenDismissed();
            break;
        case InGameTutorialState.PowerUpsInfo:
            PowerUpsInfoScreenDismissed();
            break;
        case InGameTutorialState.PowerUpsUse:
            PowerUpsUseScreenDismissed();
            break;
        case InGameTutorialState.GoodBye:
            GoodByeScreenDismissed();
            break;
        default:
            DebugUtils.Assert(false, "Invalid state: " + state);
            break;
        }
    }
}
