/*
 * Defines the identifiers for the menu, store, editor and online screens, and the delegate used to
 * hand a screen to listeners.
 */
using UnityEngine;

public enum ScreenType
{
    /// <summary>
    /// Invalid is -1, so the real screens start at zero and ScreenCount equals how many there are.
    /// </summary>
    Invalid = -1,
    MainMenu,
    SelectTrack,
    SelectCar,
    Options,
    GraphicsSettings,
    ConfirmExit,
    InitialScreen,
    PlayTutorial,
    Extras,
    CareerMain,
    SelectEpisode,
    SelectCareerRace,
    UpgradesStore,
    CarStore,
    ConfirmPurchase,
    ConfirmPurchaseUpgrade,
    RaceResults,
    Notification,
    UserStats,
    Achievements,
    TrackLeaderboard,
    Credits,
    ConfirmWipeProgress,
    TrackEditorMain,
    TrackEditorLoad,
    LoadCustomTrack,
    OnlineMessage,
    LobbyScreen,

    ScreenCount
}

public delegate void BaseScreenDelegate(BaseScreen screen);
