using UnityEngine;
using System;

/// <summary>
/// This class represents a player's lap finish event of any type of race.
/// 
/// The caller is responsible of sending the event object to the Metrics Manager.
/// </summary>
public class LapFinishedMetrics : MetricsEvent
{
    public int lapNum;
    /// <summary>
    /// -1 marks a lap time that was never set, matching the base class defaults.
    /// </summary>
    public float lapTime = -1.0f;

    internal LapFinishedMetrics() { }

    /// <summary>
    /// Note the argument order differs from the base: player first, then game time.
    /// </summary>
    public LapFinishedMetrics(int playerIdx, float gameTime, int lapNum, float lapTime)
        : base(gameTime, playerIdx)
    {
        this.lapNum = lapNum;
        this.lapTime = lapTime;
    }

    public override MetricsEventTypes Type
    {
        get
        {
            return MetricsEventTypes.LapFinished;
        }
    }

    public int LapNum
    {
        get { return lapNum; }
    }

    public float LapTime
    {
        get { return lapTime; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);
        // Keys must match those read back in Deserialize, in the same order.
        serializer.Serialize("lapNum", lapNum);
        serializer.Serialize("lapTime", lapTime);
        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);
        success = deserializer.Deserialize("lapNum", ref lapNum) && success;
        success = deserializer.Deserialize("lapTime", ref lapTime) && success;
        return success;
    }
}
