using UnityEngine;

/// <summary>
/// This class is responsible of pretty much everything regarding our metrics
/// collection system. This design is likely to change, but its main aim is to
/// serve until we get proper feedback from the user studies.
/// 
/// The usage of the class revolves around two steps:
/// 
/// 1. When the application or game is started, the StartRecording stub should be called.
/// 
/// 2. If the previous function was called, the data collection is now activated. 
///    Events can be sent using the RecordMetricsEvent() method.
/// </summary>
public class MetricsManager : MonoBehaviour
{
    #region Singleton

    static MetricsManager instance = null;
    public static MetricsManager Instance
    {
        get
        {
            // Lazy creation adds a new GameObject on first access; Start later removes any
            // duplicate copy.
            if (instance == null)
            {
                GameObject managerGO = new GameObject("Metrics Manager");
                instance = managerGO.AddComponent<MetricsManager>();
            }
            return instance;
        }
    }

    #endregion

    #region Constants

    /// <summary>
    /// Temporary method to turn on and off the metric collection.
    /// </summary>
    public const bool MetricsEnabled = false;

    #endregion

    private MetricsSession session;

    #region Metrics Manager Life Cycle

    public bool Recording
    {
        get { return session != null; }
    }

    void Start()
    {
        // A second manager, for example from a reloaded scene, destroys itself so only one
        // survives.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Keeps the manager and its session alive across scene loads.
        DontDestroyOnLoad(gameObject);

        LoadServerIP();
    }

    public void StartRecording()
    {
        // With MetricsEnabled a const false, recording never starts.
        if (!MetricsEnabled)
        {
            return;
        }
        session = new MetricsSession();
    }

    public void FinishCurrentSession()
    {
        if (!Recording)
        {
            return;
        }
        session.FinishSession();
        MetricsSessionSender.SendSessionToServer(session);
        session = null;
    }

    // The server's address can be set in the player preferences; the built-in one is the default.
    private void LoadServerIP()
    {
        MetricsSessionSender.HostServerName = PlayerPrefs.GetString("MetricsServerIP", MetricsSessionSender.HostServerName);
        MetricsSessionSender.HostServerPort = PlayerPrefs.GetInt("MetricsServerPort", MetricsSessionSender.HostServerPort);
    }

    #endregion
    #region User Methods

    public void RecordMetricsEvent(MetricsEvent e)
    {
        if (Recording)
        {
            session.AddEvent(e);
        }
    }

    /// <summary>
    /// Should be called at the beginning of any game event and passed the
    /// game setup info that was used to configure the game.
    /// </summary>
    public void RecordGameStart(GameSetupInfo setupInfo)
    {
        if (Recording)
        {
            session.AddEvent(new GameStartMetrics(setupInfo));
        }
    }

    /// <summary>
    /// Should be called at the end of a race to record the race results.
    /// </summary>
    public void RecordGameFinished(RaceManager raceManager)
    {
        if (Recording)
        {
            session.AddEvent(new GameFinishedMetrics(raceManager));
        }
    }

    /// <summary>
    /// Should be called when any player (human or AI) finishes a lap
    /// </summary>
    public void RecordLapFinished(int playerIndex, float time, int lapNum, float lapTime)
    {
        if (Recording)
        {
            session.AddEvent(new LapFinishedMetrics(playerIndex, time, lapNum, lapTime));
        }
    }
    
    #endregion
}
