/*
 * Defines the messages that a networked race passes around: per-player setup, overall game setup,
 * a pre-race time sync and final race results. Each class implements ISerializable. Serialize
 * writes named fields between StartObject and EndObject for the given attribute name, and
 * Deserialize reads the same names back, returning whether every read succeeded.
 * GameSetupInfoMessage nests an array of PlayerInfoMessage through the serializer and deserializer
 * helpers.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class PlayerInfoMessage : ISerializable
{
  public ulong userId;
  public string name = string.Empty;
  public int vehicleIndex;
  public Color color = Color.white;
  public Color secondaryColor = Color.black;
  public int paintjobIndex;
  public bool isAI;

  public PlayerInfoMessage()
  {
  }

  public PlayerInfoMessage(PlayerSetupInfo playerSetupInfo, ulong userId)
  {
    this.userId = userId;
    name = playerSetupInfo.Name;
    isAI = playerSetupInfo.PlayerType == PlayerType.AI;

    VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
    PaintjobsTable paintjobsTable = GameDatabase.Instance.Paintjobs;

    // A negative index from GetVehicleIndex, such as -1, is raised to 0, so an unknown vehicle
    // name falls back to the first vehicle.
    vehicleIndex = Mathf.Max(0, vehiclesTable.GetVehicleIndex(playerSetupInfo.VehicleInfo.VehicleName));
    color = playerSetupInfo.VehicleInfo.VehicleColor;
    secondaryColor = playerSetupInfo.VehicleInfo.SecondaryColor;

    List<string> vehiclePaintjobs = paintjobsTable.GetVehiclePaintjobs(playerSetupInfo.VehicleInfo.VehicleName);
    // List.IndexOf gives -1 when the paintjob is not in this vehicle's list, which Mathf.Max turns
    // into 0.
    paintjobIndex = Mathf.Max(0,
        vehiclePaintjobs.IndexOf(playerSetupInfo.VehicleInfo.Paintjob));
  }

  public PlayerInfoMessage(OnlinePlayerInfo playerInfo)
  {
    userId = playerInfo.SteamId;
    name = playerInfo.Name;
    vehicleIndex = playerInfo.CarIndex;
    color = playerInfo.CarColor;
    secondaryColor = playerInfo.SecondaryCarColor;
    paintjobIndex = playerInfo.PaintjobIndex;
    // Players built from online lobby info are always treated as human.
    isAI = false;
  }

  public void Serialize(IBasicSerializer serializer, string attribName)
  {
    serializer.StartObject(attribName);

    // These keys must match the ones read in Deserialize, or the round trip loses the field.
    serializer.Serialize("name", name);
    serializer.Serialize("userId", userId);
    serializer.Serialize("vehicleIndex", vehicleIndex);
    serializer.Serialize("color", color);
    serializer.Serialize("secondaryColor", secondaryColor);
    serializer.Serialize("paintjobIndex", paintjobIndex);
    serializer.Serialize("isAI", isAI);

    serializer.EndObject(attribName);
  }

  public bool Deserialize(IBasicDeserializer deserializer)
  {
    bool success = true;

    // The read comes before "&& success", so one failed field does not short-circuit the rest.
    // Every field is still attempted, and the result is false if any of them failed.
    success = deserializer.Deserialize("name", ref name) && success;
    success = deserializer.Deserialize("userId", ref userId) && success;
    success = deserializer.Deserialize("vehicleIndex", ref vehicleIndex) && success;
    success = deserializer.Deserialize("color", ref color) && success;
    success = deserializer.Deserialize("secondaryColor", ref secondaryColor) && success;
    success = deserializer.Deserialize("paintjobIndex", ref paintjobIndex) && success;
    success = deserializer.Deserialize("isAI", ref isAI) && success;

    return success;
  }

}

public class GameSetupInfoMessage : ISerializable
{
  public string trackName = string.Empty;
  public PlayerInfoMessage[] players;

  public GameSetupInfoMessage()
  {
  }

  public GameSetupInfoMessage(OnlineLobby lobby, GameSetupInfo setupInfo)
  {
    trackName = lobby.Track;
    // The array is sized from setupInfo.Players, while the first loop fills from lobby.Players. So
    // lobby.Players.Count must not exceed setupInfo.Players.Count.
    players = new PlayerInfoMessage[setupInfo.Players.Count];

    // The index carries over between the two loops. For example, with 2 lobby players and 4 setup
    // players, slots 0–1 come from the lobby and slots 2–3 come from setupInfo.Players[2] and [3].
    int index = 0;
    for (; index < lobby.Players.Count; index++) {
      players[index] = new PlayerInfoMessage(lobby.Players[index]);
    }

    for (; index < setupInfo.Players.Count; index++) {
      // Every player taken from setupInfo gets lobby.PlayerSteamId as its user id, regardless of
      // which player it is.
      players[index] = new PlayerInfoMessage(setupInfo.Players[index], lobby.PlayerSteamId);
    }
  }

  public void Serialize(IBasicSerializer serializer, string attribName)
  {
    serializer.StartObject(attribName);

    serializer.Serialize("trackName", trackName);

    SerializerHelper.Serialize<PlayerInfoMessage>(serializer, "players", players);

    serializer.EndObject(attribName);
  }

  public bool Deserialize(IBasicDeserializer deserializer)
  {
    bool success = true;

    success = deserializer.Deserialize("trackName", ref trackName) && success;
    // The helper assigns players through out, so whatever array was held before is replaced.
    success = DeserializerHelper.Deserialize<PlayerInfoMessage>(deserializer, "players", out players) && success;

    return success;
  }
}


public class PreRaceSynchingMessage : ISerializable
{
  public float raceTime;

  public PreRaceSynchingMessage()
  {
  }

  public void Serialize(IBasicSerializer serializer, string attribName)
  {
    serializer.StartObject(attribName);

    serializer.Serialize("raceTime", raceTime);

    serializer.EndObject(attribName);
  }

  public bool Deserialize(IBasicDeserializer deserializer)
  {
    bool success = true;

    success = deserializer.Deserialize("raceTime", ref raceTime) && success;

    return success;
  }
}

public class RaceFinishedMessage : ISerializable
{
  /// <summary>
  /// Positions and times are written as two independent arrays, and nothing here checks that their
  /// lengths agree.
  /// </summary>
  public int[] playerFinalPositions;
  public float[] playerFinalTimes;

  public RaceFinishedMessage()
  {
  }

  public void Serialize(IBasicSerializer serializer, string attribName)
  {
    serializer.StartObject(attribName);

    SerializerHelper.Serialize(serializer, "playerFinalPositions", playerFinalPositions);
    SerializerHelper.Serialize(serializer, "playerFinalTimes", playerFinalTimes);

    serializer.EndObject(attribName);
  }

  public bool Deserialize(IBasicDeserializer deserializer)
  {
    bool success = true;

    success = DeserializerHelper.Deserialize(deserializer, "playerFinalPositions", out playerFinalPositions) && success;
    success = DeserializerHelper.Deserialize(deserializer, "playerFinalTimes", out playerFinalTimes) && success;

    return success;
  }
}
