/*
 * Collects metric events in the order they are added, between a start time taken at construction
 * and an end time set by FinishSession, along with a user id hashed from the current user's name.
 * Serialize writes the user name, both timestamps, the event count and, for each event, its type
 * code followed by the event itself. Deserialize reads each type code first, so CreateMetricsEvent
 * can build the right subclass before that subclass reads its own fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This class encapsulates a session, a set of ordered metric events.
/// </summary>
public class MetricsSession : ISerializable
{
    /// <summary>
    /// Hashed from UserName in Init, so it follows whichever user is current when Init runs.
    /// </summary>
    private uint userId;
    private DateTime startTime;
    private DateTime endTime;
    private List<MetricsEvent> events = new List<MetricsEvent>();

    public MetricsSession()
    {
        startTime = DateTime.Now;
        // MinValue sorts before any start time, so SessionOpen stays true until FinishSession
        // stamps the end.
        endTime = DateTime.MinValue;
        Init();
    }

    public string UserName
    {
        get
        {
            // Either the setup singleton or its user may be missing, and the name is then empty.
            if (GameSetupInfo.Instance != null && GameSetupInfo.Instance.User != null)
            {
                return GameSetupInfo.Instance.User.Name;
            }
            return string.Empty;
        }
    }

    public uint UserId
    {
        get { return userId; }
    }

    public DateTime StartTime
    {
        get { return startTime; }
    }

    public DateTime EndTime
    {
        get { return endTime; }
    }

    public bool SessionOpen
    {
        // Open while the end stamp is still earlier than the start, which holds from construction
        // until FinishSession.
        get { return endTime < startTime; }
    }

    public bool IsEmpty
    {
        get { return events.Count == 0; }
    }

    public int NumEvents
    {
        get { return events.Count; }
    }

    internal List<MetricsEvent> Events
    {
        get { return events; }
    }

    /// <summary>
    /// This method does initialization for this instance, and doesn't mark the beginning of the
    /// recording process.
    /// </summary>
    public virtual void Init()
    {
        userId = Utils.Hash(UserName);
    }

    public void AddEvent(MetricsEvent e)
    {
        events.Add(e);
    }

    /// <summary>
    /// Ends the current session.
    /// </summary>
    public void FinishSession()
    {
        endTime = DateTime.Now;
    }
    
    #region Serialization Methods

    public virtual void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        serializer.Serialize("UserName", UserName);
        // ToBinary keeps the DateTime's Kind along with its ticks, and Deserialize restores both
        // with FromBinary.
        serializer.Serialize("startTime", startTime.ToBinary());
        serializer.Serialize("endTime", endTime.ToBinary());
        serializer.Serialize("numEvents", events.Count);
        for (int i = 0; i < events.Count; i++)
        {
            // The type code is written beside each event, outside its object, so a reader knows
            // which class to build before reading it.
            serializer.Serialize("eventType[" + i + "]", (int)events[i].Type);
            serializer.Serialize("events[" + i + "]", (ISerializable)events[i]);
        }
        serializer.EndObject(attribName);
    }

    public virtual bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = true;

        // We don't actually use this at the moment, as we don't really need
        // the session information on the demon side.
        DebugUtils.Assert(false, "Why are we deserializing a session in the game!?");

        long datetimeAsLong = 0;

        // Recovers the timestamps of the session too.
        success = deserializer.Deserialize("startTime", ref datetimeAsLong) && success;
        startTime = DateTime.FromBinary(datetimeAsLong);
        success = deserializer.Deserialize("endTime", ref datetimeAsLong) && success;
        endTime = DateTime.FromBinary(datetimeAsLong);

        // We use this to set the userId member.
        Init();

        // The archive's UserName entry is skipped on reading; userId instead comes from the
        // current user through the Init call above.
        int numEvents = 0;
        success = deserializer.Deserialize("numEvents", ref numEvents) && success;
        // Clearing first keeps events added earlier from mixing with those read from the archive.
        events.Clear();
        for (int i = 0; i < numEvents; i++)
        {
            int parsedEventType = -1;
            success = deserializer.Deserialize("eventType[" + i + "]", ref parsedEventType) && success;
            MetricsEventTypes eventType = (MetricsEventTypes)parsedEventType;
            // An Invalid or unknown type skips that index: its events entry is not read and
            // nothing is added, so the list can end up shorter than numEvents.
            if (eventType != MetricsEventTypes.Invalid)
            {
                MetricsEvent e = CreateMetricsEvent(eventType);
                if (e != null)
                {
                    success = deserializer.Deserialize("events[" + i + "]", (ISerializable)e) && success;
                    events.Add(e);
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Maps a type code to a blank instance through each class's parameterless constructor. A new
    /// event class needs a case here, or its entries are dropped on reading.
    /// </summary>
    public static MetricsEvent CreateMetricsEvent(MetricsEventTypes eventType)
    {
        switch (eventType)
        {
            case MetricsEventTypes.GameStart: return new GameStartMetrics();
            case MetricsEventTypes.GameFinished: return new GameFinishedMetrics();
            case MetricsEventTypes.LapFinished: return new LapFinishedMetrics();
            case MetricsEventTypes.PlayerRespawned: return new PlayerRespawnMetrics();
            case MetricsEventTypes.PowerUpEffect: return new PowerUpEffectMetrics();
            case MetricsEventTypes.PowerUpUsed: return new PowerUpUsedMetrics();
            case MetricsEventTypes.BoostUsed: return new BoostUsedMetrics();
            case MetricsEventTypes.PowerUpAcquired: return new PowerUpAcquiredMetrics();
            case MetricsEventTypes.CoinAcquired: return new CoinAcquiredMetrics();
            case MetricsEventTypes.CarPurchased: return new CarPurchasedMetrics();
            case MetricsEventTypes.UpgradePurchased: return new UpgradePurchasedMetrics();
            default:
                DebugUtils.Assert(false, "Invalid or unknown metrics event type: " + eventType);
                return null;
        }
    }

    #endregion
}
