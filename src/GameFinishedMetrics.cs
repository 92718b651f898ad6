using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This class represents a game finish event. 
/// It should be raised at the end of any type of race.
/// </summary>
public class GameFinishedMetrics : MetricsEvent
{
    // We're going to ensure the integrity of the data by counting the number of
    // players everywhere.
    public int numPlayers;
    // Contains the finish positions per player. Index 0 is the highest, 8 is the
    // lowest. We use -1 as a marker for an unused finish position.
    public int[] finishPositions;

    // This array contains the times at which the players finished the race.
    public float[] finishTimes;

    internal GameFinishedMetrics()
    {
    }

    /// <summary>
    /// Constructor taking the race manager. The time is assumed to be the end of the race,
    /// so that will be read from the race manager.
    /// </summary>
    /// <param name="raceManager">The race manager instance.</param>
    public GameFinishedMetrics(RaceManager raceManager)
    {
        // The array sizes come from NumPlayers, so every player index and every sorted position
        // must stay below it or the writes below throw.
        numPlayers = raceManager.NumPlayers;

        finishPositions = new int[numPlayers];
        finishTimes = new float[numPlayers];
        // Every slot starts at -1 so a player missing from the sorted list still reads as having
        // no finish position or time.
        for (int i = 0; i < numPlayers; i++)
        {
            finishPositions[i] = -1;
            finishTimes[i] = -1.0f;
        }

        List<LogicPlayer> playersSortedByPos = raceManager.PlayersSortedByPos;
        for (int i = 0; i < playersSortedByPos.Count; i++)
        {
            int playerIdx = playersSortedByPos[i].playerIndex;
            if (playerIdx >= 0)
            {
                // Positions are stored per player index, so finishPositions[2] == 0 means player 2
                // came first; a negative index is skipped and keeps -1.
                finishPositions[playerIdx] = i;
            }
            // Unlike the line above, this is indexed by sort order i, and the time is read through
            // GetLogicPlayer(i) rather than the sorted player.
            finishTimes[i] = raceManager.GetLogicPlayer(i).FinishTime;
        }
    }

    public override MetricsEventTypes Type
    {
        get
        {
            return MetricsEventTypes.GameFinished;
        }
    }

    /// <summary>
    /// Exposes the int count as a float.
    /// </summary>
    public float NumPlayers
    {
        get { return numPlayers; }
    }

    public int[] FinishPositions
    {
        get { return finishPositions; }
    }

    public float[] FinishTimes
    {
        get { return finishTimes; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);

        serializer.Serialize("numPlayers", numPlayers);
        // Each array entry is written under its own indexed key, so the reader must rebuild the
        // same keys from numPlayers.
        for (int i = 0; i < numPlayers; i++)
        {
            serializer.Serialize("finishPositions[" + i + "]", finishPositions[i]);
            serializer.Serialize("finishTimes[" + i + "]", finishTimes[i]);
        }

        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);

        // numPlayers must be read before the arrays are sized; if it is missing the arrays keep
        // the field's current count.
        success = deserializer.Deserialize("numPlayers", ref numPlayers) && success;
        finishPositions = new int[numPlayers];
        finishTimes = new float[numPlayers];
        for (int i = 0; i < numPlayers; i++)
        {
            // The -1 defaults stay in place when a key is absent, and these two reads do not
            // affect the returned success flag.
            finishPositions[i] = -1;
            finishTimes[i] = -1.0f;

            deserializer.Deserialize("finishPositions[" + i + "]", ref finishPositions[i]);
            deserializer.Deserialize("finishTimes[" + i + "]", ref finishTimes[i]);
        }

        return success;
    }
}
