/*
 * Defines three events that record a power-up's type for a player at a given moment and place:
 * acquiring one, its effect, and using one. The classes share the same shape and differ only in
 * the Type each reports, which is the code MetricsSession writes before each event and uses to
 * pick the class when reading. Each can be built from explicit values or from a LogicPlayer, which
 * supplies its total race time, index and current transform position. The power-up type is stored
 * as an int after the shared header and cast back on reading.
 */
using UnityEngine;
using System;

/// <summary>
/// This class represents a power up acquisition event of any type of race. 
/// 
/// The caller is responsible of sending the event object to the Metrics Manager.
/// </summary>
public class PowerUpAcquiredMetrics : MetricsEvent
{
    /// <summary>
    /// Starts as Invalid, so an instance that was never given a type says so.
    /// </summary>
    public PowerUpType powerUpType = PowerUpType.Invalid;

    /// <summary>
    /// Used by MetricsSession.CreateMetricsEvent to make a blank instance that Deserialize then
    /// fills.
    /// </summary>
    internal PowerUpAcquiredMetrics()
    {
    }

    public PowerUpAcquiredMetrics(int playerIdx, float gameTime, PowerUpType powerUpType, Vector3 pos)
        : base(gameTime, playerIdx, pos)
    {
        this.powerUpType = powerUpType;
    }

    /// <summary>
    /// Takes the time from the player's TotalTime and the place from its transform at the moment of
    /// the call.
    /// </summary>
    public PowerUpAcquiredMetrics(LogicPlayer player, PowerUpType powerUpType)
        : base(player.TotalTime, player.playerIndex, player.transform.position)
    {
        this.powerUpType = powerUpType;
    }

    public override MetricsEventTypes Type
    {
        get
        {
            // Must stay distinct from every other event class's code, since this value picks the
            // class on reading.
            return MetricsEventTypes.PowerUpAcquired;
        }
    }

    public PowerUpType PowerUpTypeUsed
    {
        get { return powerUpType; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);
        serializer.Serialize("powerUpType", (int)powerUpType);
        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);

        int parsedPowerUpType = 0;

        success = deserializer.Deserialize("powerUpType", ref parsedPowerUpType) && success;
        powerUpType = (PowerUpType)parsedPowerUpType;
        return success;
    }
}

/// <summary>
/// This class represents a power up effect event of any type of race. 
/// 
/// The caller is responsible of sending the event object to the Metrics Manager.
/// </summary>
public class PowerUpEffectMetrics : MetricsEvent
{
    /// <summary>
    /// Same layout as the acquired event; only the Type below differs.
    /// </summary>
    public PowerUpType powerUpType = PowerUpType.Invalid;

    internal PowerUpEffectMetrics()
    {
    }

    public PowerUpEffectMetrics(int playerIdx, float gameTime, PowerUpType powerUpType, Vector3 pos)
        : base(gameTime, playerIdx, pos)
    {
        this.powerUpType = powerUpType;
    }

    public PowerUpEffectMetrics(LogicPlayer player, PowerUpType powerUpType)
        : base(player.TotalTime, player.playerIndex, player.transform.position)
    {
        this.powerUpType = powerUpType;
    }

    public override MetricsEventTypes Type
    {
        get
        {
            // This code alone separates the event from PowerUpAcquiredMetrics and
            // PowerUpUsedMetrics in an archive, since all three write the same powerUpType key.
            return MetricsEventTypes.PowerUpEffect;
        }
    }

    public PowerUpType PowerUpTypeUsed
    {
        get { return powerUpType; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);
        serializer.Serialize("powerUpType", (int)powerUpType);
        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);

        int parsedPowerUpType = 0;

        success = deserializer.Deserialize("powerUpType", ref parsedPowerUpType) && success;
        powerUpType = (PowerUpType)parsedPowerUpType;
        return success;
    }
}

/// <summary>
/// This class represents a power up used event of any type of race. 
/// 
/// The caller is responsible of sending the event object to the Metrics Manager.
/// </summary>
public class PowerUpUsedMetrics : MetricsEvent
{
    public PowerUpType powerUpType = PowerUpType.Invalid;

    internal PowerUpUsedMetrics()
    {
    }

    public PowerUpUsedMetrics(int playerIdx, float gameTime, PowerUpType powerUpType, Vector3 pos)
        : base(gameTime, playerIdx, pos)
    {
        this.powerUpType = powerUpType;
    }

    public PowerUpUsedMetrics(LogicPlayer player, PowerUpType powerUpType)
        : base(player.TotalTime, player.playerIndex, player.transform.position)
    {
        this.powerUpType = powerUpType;
    }

    public override MetricsEventTypes Type
    {
        get
        {
            // Third of the power-up events, told apart from the other two only by this code.
            return MetricsEventTypes.PowerUpUsed;
        }
    }

    public PowerUpType PowerUpTypeUsed
    {
        get { return powerUpType; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);
        serializer.Serialize("powerUpType", (int)powerUpType);
        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);

        int parsedPowerUpType = 0;

        success = deserializer.Deserialize("powerUpType", ref parsedPowerUpType) && success;
        powerUpType = (PowerUpType)parsedPowerUpType;
        return success;
    }
}
