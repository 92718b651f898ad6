using UnityEngine;
using System;

/// <summary>
/// This class represents a player respawn event of any type of race. 
/// 
/// The caller is responsible of sending the event object to the Metrics Manager.
/// </summary>
public class PlayerRespawnMetrics : MetricsEvent
{
    /// <summary>
    /// The base position holds the respawn point; this field holds where the crash happened.
    /// </summary>
    public Vector3 crashPos;

    internal PlayerRespawnMetrics() { }

    public PlayerRespawnMetrics(int playerIdx, float gameTime, Vector3 pos, Vector3 crashPos)
        : base(gameTime, playerIdx, pos)
    {
        this.crashPos = crashPos;
    }

    /// <summary>
    /// The event time is the player's total race time at the moment of respawn.
    /// </summary>
    public PlayerRespawnMetrics(LogicPlayer player, Vector3 respawnPos, Vector3 crashPos)
        : base(player.TotalTime, player.playerIndex, respawnPos)
    {
        this.crashPos = crashPos;
    }

    public override MetricsEventTypes Type
    {
        get
        {
            return MetricsEventTypes.PlayerRespawned;
        }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);
        serializer.Serialize("crashPos", crashPos);
        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);
        success = deserializer.Deserialize("crashPos", ref crashPos) && success;
        return success;
    }
}
