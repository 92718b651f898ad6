/*
 * Captures the configuration of a race as it begins: mode, race type, vehicle class, level, lap
 * count, difficulty, and one name, vehicle and player type per player, all copied from a
 * GameSetupInfo. Serialize writes the shared event header from MetricsEvent first, then each field
 * under a fixed key, with enums as ints and per-player values under indexed keys. Deserialize
 * reads the same keys back in the same order. The player count is written before the per-player
 * entries so the reader can size its arrays before filling them.
 */
using UnityEngine;
using System;

/// <summary>
/// This class represents a game start metrics event. It should be raised at the start of any type of race,
/// whether the game is privately hosted, public, locally hosted LAN  or private client. The caller is responsible
/// of sending this event to the Metrics Manager.
/// 
/// The time for this event will always be -1;
/// </summary>
public class GameStartMetrics : MetricsEvent
{
    public GameType gameType;
    public RaceType raceType;
    public VehicleClass vehClass;
    public string levelName = string.Empty;
    public int numLaps;
    public float difficulty;

    // We're going to ensure the integrity of the data by counting the number of
    // players everywhere.
    public int numPlayers;
    /// <summary>
    /// Comes from the setup's count of local human players, so it counts only the humans on this
    /// machine.
    /// </summary>
    public int numHumanPlayers;
    public string[] playerNames;
    public string[] playerVehicles;
    public PlayerType[] playerTypes;

    /// <summary>
    /// Left empty for MetricsSession.CreateMetricsEvent, which builds a blank instance and then
    /// fills it through Deserialize.
    /// </summary>
    internal GameStartMetrics()
    {
    }

    public GameStartMetrics(GameSetupInfo setupInfo)
    {
        // The event is tied to no moment in the race and to no single player, so both markers are
        // set to -1.
        this.time = -1f;
        this.playerIndex = -1;

        gameType = setupInfo.GameType;
        raceType = setupInfo.RaceType;
        vehClass = setupInfo.CarClass;
        levelName = setupInfo.LevelName;
        numLaps = setupInfo.NumLaps;
        difficulty = setupInfo.DifficultyInfo.Difficulty;
        numPlayers = setupInfo.NumPlayers;
        numHumanPlayers = setupInfo.NumLocalHumanPlayers;
        // The arrays are sized from the setup's player count, so setupInfo.Players must hold at
        // least numPlayers entries for the loop below to index them.
        playerNames = new string[numPlayers];
        playerVehicles = new string[numPlayers];
        playerTypes = new PlayerType[numPlayers];
        for (int i = 0; i < numPlayers; i++)
        {
            playerNames[i] = setupInfo.Players[i].Name;
            playerVehicles[i] = setupInfo.Players[i].VehicleInfo.VehicleName;
            playerTypes[i] = setupInfo.Players[i].PlayerType;
        }
    }

    public override MetricsEventTypes Type
    {
        get
        {
            return MetricsEventTypes.GameStart;
        }
    }

    public GameType TheGameType
    {
        get { return gameType; }
    }

    public RaceType TheRaceType
    {
        get { return raceType; }
    }

    public VehicleClass CarClass
    {
        get { return vehClass; }
    }

    public string LevelName
    {
        get { return levelName; }
    }

    public int NumLaps
    {
        get { return numLaps; }
    }

    public float Difficulty
    {
        get { return difficulty; }
    }

    public int NumPlayers
    {
        get { return numPlayers; }
    }

    public int NumHumanPlayers
    {
        get { return numHumanPlayers; }
    }

    public string[] PlayerNames
    {
        get { return playerNames; }
    }

    public string[] PlayerVehicles
    {
        get { return playerVehicles; }
    }

    public PlayerType[] PlayerTypes
    {
        get { return playerTypes; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        serializer.StartObject(attribName);
        SerializeCommonInfo(serializer);

        // Enums are written as their integer values and cast back by Deserialize, so reordering an
        // enum's members changes what the stored numbers mean.
        serializer.Serialize("gameType", (int)gameType);
        serializer.Serialize("raceType", (int)raceType);
        serializer.Serialize("vehClass", (int)vehClass);
        serializer.Serialize("levelName", levelName);
        serializer.Serialize("numLaps", numLaps);
        serializer.Serialize("difficulty", difficulty);
        serializer.Serialize("numPlayers", numPlayers);
        serializer.Serialize("numHumanPlayers", numHumanPlayers);
        // Each player gets three indexed keys. For example, with three players the loop writes
        // playerNames[0] to playerNames[2], and likewise for vehicles and types. The loop runs to
        // numPlayers, so the arrays must be at least that long.
        for (int i = 0; i < numPlayers; i++)
        {
            serializer.Serialize("playerNames[" + i + "]", playerNames[i]);
            serializer.Serialize("playerVehicles[" + i + "]", playerVehicles[i]);
            serializer.Serialize("playerTypes[" + i + "]", (int)playerTypes[i]);
        }

        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = DeserializeCommonInfo(deserializer);

        // One scratch int is reused for every enum read, so each cast must stay directly after its
        // own read.
        int parsedInt = 0;

        success = deserializer.Deserialize("gameType", ref parsedInt) && success;
        this.gameType = (GameType)parsedInt;
        success = deserializer.Deserialize("raceType", ref parsedInt) && success;
        this.raceType = (RaceType)parsedInt;
        success = deserializer.Deserialize("vehClass", ref parsedInt) && success;
        this.vehClass = (VehicleClass)parsedInt;
        success = deserializer.Deserialize("levelName", ref levelName) && success;
        success = deserializer.Deserialize("numLaps", ref numLaps) && success;
        success = deserializer.Deserialize("difficulty", ref difficulty) && success;
        // Read before the arrays are allocated, because they are sized from it; a count of zero
        // gives empty arrays and no per-player reads.
        success = deserializer.Deserialize("numPlayers", ref numPlayers) && success;
        success = deserializer.Deserialize("numHumanPlayers", ref numHumanPlayers) && success;
        playerNames = new string[numPlayers];
        playerVehicles = new string[numPlayers];
        playerTypes = new PlayerType[numPlayers];
        for (int i = 0; i < numPlayers; i++)
        {
            // Each slot starts with an empty name, an empty vehicle and the AI type before its
            // keys are read.
            parsedInt = 0;
            playerNames[i] = string.Empty;
            playerVehicles[i] = string.Empty;
            playerTypes[i] = PlayerType.AI;
            success = deserializer.Deserialize("playerNames[" + i + "]", ref playerNames[i]) && success;
            success = deserializer.Deserialize("playerVehicles[" + i + "]", ref playerVehicles[i]) && success;
            success = deserializer.Deserialize("playerTypes[" + i + "]", ref parsedInt) && success;
            this.playerTypes[i] = (PlayerType)parsedInt;
        }

        return success;
    }
}
