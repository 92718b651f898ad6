/*
 * Records a race so it can be replayed, and plays it back. The recording has a header of race
 * settings, sampled keyframes of every player's position, rotation and velocity, per-frame
 * compressed player inputs, and a list of timed race events; each list stops growing at a fixed
 * cap. Recording starts with StartRecording, which captures the header, and then calls the Add
 * methods repeatedly. Serialize writes the header and then each list, with its count first;
 * Deserialize reads them back in the same order. Playback goes through ReplayIndexer, which only
 * moves forward in time, raises RaceEvent for each event it passes and blends the two frames
 * around the current time.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayData : ISerializable
{
	public delegate void ReplayRaceEventDelegate(RaceEventData data);

	/// <summary>
	/// ReplayIndexer.SetTime raises this through TriggerRaceEvent, once for each stored event that
	/// playback moves past. Handlers receive the stored event object itself, so they can inspect
	/// its Type to find the concrete subclass.
	/// </summary>
	public event ReplayRaceEventDelegate RaceEvent;

	#region Properties

    /// <summary>
    /// Used to initialize default replay recording time.
    /// </summary>
	public const float MaxTimeRecorded = 5 * 60;
	public const int MaxKeyframesPerSecond = 10;
	/// <summary>
	/// 10 * 300 = 3000 keyframes; AddKeyframe silently ignores calls once this many are stored.
	/// </summary>
	public const int TotalKeyframes = (int)(MaxKeyframesPerSecond * MaxTimeRecorded);
	/// <summary>
	/// 60 * 300 = 18000 state frames; AddStateFrame stops adding at this count.
	/// </summary>
	public const int MaxStateFrames = 60 * (int)MaxTimeRecorded;
	/// <summary>
	/// Shared cap for all event kinds together; each Add...Event method drops new events once the
	/// list holds 256.
	/// </summary>
	public const int MaxRaceEvents = 256;

	public RaceInfo EventInfo
	{
		get { return eventInfo; }
	}

	public int NumKeyframes
	{
		get { return keyframes.Count; }
	}

	public int NumStateFrames
	{
		get { return stateFrames.Count; }
	}

	public int NumRaceEvents
	{
		get { return raceEvents.Count; }
	}

	internal List<KeyframeData> KeyFrames
	{
		get { return keyframes; }
	}

	internal List<FrameStateData> StateFrames
	{
		get { return stateFrames; }
	}

	internal List<RaceEventData> RaceEvents
	{
		get { return raceEvents; }
	}

	#endregion

	/// <summary>
	/// Race settings stored at the head of a replay, so playback can rebuild the same race setup
	/// before reading the frames.
	/// </summary>
	public struct RaceInfo : ISerializable
	{
		public RaceType raceType;
		public GameType gameType;
		public int numPlayers;
		public int numLaps;
		public int careerEpisode;
		public int careerEventIndex;
		public string levelName;
		public DifficultyConfig difficulty;
		public int pickUpInitialRandomSeed;

		/// <summary>
		/// The pick-up seed falls back to 0 when the race manager has no PickUpManager, so the
		/// header can still be built for races without pick-ups.
		/// </summary>
		public RaceInfo(GameSetupInfo setupInfo, RaceManager raceMgr)
		{
			raceType = setupInfo.RaceType;
			gameType = setupInfo.GameType;
			numPlayers = setupInfo.NumPlayers;
			numLaps = setupInfo.NumLaps;
			careerEpisode = setupInfo.CareerEpisode;
			careerEventIndex = setupInfo.CareerEventIndex;
			levelName = setupInfo.LevelName;
			difficulty = setupInfo.DifficultyInfo;
			pickUpInitialRandomSeed = (raceMgr.PickUpManager != null ? raceMgr.PickUpManager.InitialRandomSeed : 0);
		}


		#region ISerializable implementation

		/// <summary>
		/// Enums are written as their int values. Reordering RaceType or GameType would therefore
		/// change the meaning of replays that are already saved.
		/// </summary>
		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("raceType", (int)raceType);
			serializer.Serialize("gameType", (int)gameType);
			serializer.Serialize("numPlayers", numPlayers);
			serializer.Serialize("numLaps", numLaps);
			serializer.Serialize("careerEpisode", careerEpisode);
			serializer.Serialize("careerEventIndex", careerEventIndex);
			serializer.Serialize("levelName", levelName);
			serializer.Serialize("difficulty", difficulty);
			serializer.Serialize("pickUpInitialRandomSeed", pickUpInitialRandomSeed);
			serializer.EndObject(attribName);
		}

		/// <summary>
		/// Each read is placed before "&amp;&amp; success" so that it always runs. A failed field
		/// turns the result false, but the remaining fields are still read instead of being skipped
		/// by short-circuiting.
		/// </summary>
		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;

			// One temporary int is shared by both enum reads, because the values are cast into the
			// fields straight after each read.
			int tmpEnumValue = 0;
			success = deserializer.Deserialize("raceType", ref tmpEnumValue) && success;
			raceType = (RaceType)tmpEnumValue;
			success = deserializer.Deserialize("gameType", ref tmpEnumValue) && success;
			gameType = (GameType)tmpEnumValue;

			success = deserializer.Deserialize("numPlayers", ref numPlayers) && success;
			success = deserializer.Deserialize("numLaps", ref numLaps) && success;
			success = deserializer.Deserialize("careerEpisode", ref careerEpisode) && success;
			success = deserializer.Deserialize("careerEventIndex", ref careerEventIndex) && success;
			success = deserializer.Deserialize("levelName", ref levelName) && success;
			// A new DifficultyConfig is handed to the deserializer to fill, rather than reusing
			// whatever this struct held before.
			difficulty = new DifficultyConfig();
			success = deserializer.Deserialize("difficulty", difficulty) && success;
			success = deserializer.Deserialize("pickUpInitialRandomSeed", ref pickUpInitialRandomSeed) && success;

			return success;
		}

		#endregion
	}

	/// <summary>
	/// Snapshot of every player's rigid-body state at one race time. Playback blends neighbouring
	/// snapshots to place the cars between samples.
	/// </summary>
	public struct KeyframeData : ISerializable
	{
		public float time;
		public Vector3[] playerPositions;
		public Quaternion[] playerOrientations;
		public Vector3[] playerVelocities;

		/// <summary>
		/// Samples logic player i into slot i for each of the race manager's players, so array
		/// index equals player index.
		/// </summary>
		public KeyframeData(RaceManager raceManager)
		{
			time = raceManager.RaceTime;
			var numPlayers = raceManager.NumPlayers;
			playerPositions = new Vector3[numPlayers];
			playerOrientations = new Quaternion[numPlayers];
			playerVelocities = new Vector3[numPlayers];

			for (int i = 0; i < numPlayers; ++i)
			{
				var logicPlayer = raceManager.GetLogicPlayer(i);
				playerPositions[i] = logicPlayer.transform.position;
				playerOrientations[i] = logicPlayer.transform.rotation;
				playerVelocities[i] = logicPlayer.rigidbody.velocity;
			}
		}

		/// <summary>
		/// The player count comes from k0, so k1 must hold at least as many players. t runs from 0
		/// (k0) to 1 (k1). Time, positions, rotations and velocities are each blended with Unity's
		/// Lerp, for example t = 0.25 between times 2.0 and 2.1 gives 2.025.
		/// </summary>
		public static KeyframeData Interpolate(KeyframeData k0, KeyframeData k1, float t)
		{
			var result = new KeyframeData();
			int numPlayers = k0.playerPositions.Length;
			result.time = Mathf.Lerp(k0.time, k1.time, t);

			result.playerPositions = new Vector3[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				result.playerPositions[i] = Vector3.Lerp(k0.playerPositions[i], k1.playerPositions[i], t);
			}

			result.playerOrientations = new Quaternion[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				result.playerOrientations[i] = Quaternion.Lerp(k0.playerOrientations[i], k1.playerOrientations[i], t);
			}

			result.playerVelocities = new Vector3[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				result.playerVelocities[i] = Vector3.Lerp(k0.playerVelocities[i], k1.playerVelocities[i], t);
			}

			return result;
		}


		#region ISerializable implementation

		/// <summary>
		/// The count is taken from playerPositions and written before the per-player entries, so
		/// Deserialize knows how many indexed names to read. All three arrays are assumed to have
		/// that length.
		/// </summary>
		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("time", time);
			int numPlayers = playerPositions.Length;
			serializer.Serialize("numPlayers", numPlayers);
			for (int i = 0; i < numPlayers; ++i)
			{
				string attrName = "playerPositions[" + i + "]";
				serializer.Serialize(attrName, playerPositions[i]);
				attrName = "playerOrientations[" + i + "]";
				serializer.Serialize(attrName, playerOrientations[i]);
				attrName = "playerVelocities[" + i + "]";
				serializer.Serialize(attrName, playerVelocities[i]);
			}
			serializer.EndObject(attribName);
		}

		/// <summary>
		/// The vector temporary pos is reused for both positions and velocities, because each value
		/// is copied into its array straight after it is read.
		/// </summary>
		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;
			float raceTime = 0;
			int numPlayers = 0;
			Vector3 pos = new Vector3(0, 0, 0);
			Quaternion rot = Quaternion.identity;

			deserializer.Deserialize("time", ref raceTime);
			time = raceTime;
			deserializer.Deserialize("numPlayers", ref numPlayers);
			// A keyframe with no players is rejected, and the arrays are left unallocated in that
			// case.
			if (numPlayers == 0)
				return false;

			playerPositions = new Vector3[numPlayers];
			playerOrientations = new Quaternion[numPlayers];
			playerVelocities = new Vector3[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				string attrName = "playerPositions[" + i + "]";
				deserializer.Deserialize(attrName, ref pos);
				playerPositions[i] = pos;
				attrName = "playerOrientations[" + i + "]";
				deserializer.Deserialize(attrName, ref rot);
				playerOrientations[i] = rot;
				attrName = "playerVelocities[" + i + "]";
				deserializer.Deserialize(attrName, ref pos);
				playerVelocities[i] = pos;
			}

			return success;
		}

		#endregion
	}


	/// <summary>
	/// Per-frame player inputs, packed into one byte per value so that up to 18000 frames stay
	/// small. Throttle and brake share a single signed byte, and the three button states share a
	/// bit field.
	/// </summary>
	public struct FrameStateData : ISerializable
	{
		public float time;
		public byte[] throttleBrakes;
		public byte[] steerings;
		public byte[] flagInputs;

		/// <summary>
		/// Reads each player's Car input controller through the compressing setters below, so every
		/// value is stored in its packed byte form.
		/// </summary>
		public FrameStateData(RaceManager raceManager)
		{
			time = raceManager.RaceTime;
			var numPlayers = raceManager.NumPlayers;
			throttleBrakes = new byte[numPlayers];
			steerings = new byte[numPlayers];
			flagInputs = new byte[numPlayers];

			for (int i = 0; i < numPlayers; ++i)
			{
				var logicPlayer = raceManager.GetLogicPlayer(i);
				var car = logicPlayer.GetComponent<Car>();
				var inputController = car.inputController;

				SetThrottleBrake(i, inputController.Throttle, inputController.Brake);
				SetSteering(i, inputController.Steering);
				SetFlagInputs(i, inputController.HandBrake, inputController.TriggerBoost, inputController.TriggerPowerUp);
			}
		}


		/// <summary>
		/// Throttle/brake and steering bytes are blended and then truncated toward zero. For
		/// example, 127 and 254 at t = 0.5 give 63.5 + 127 = 190.5, which is stored as 190.
		/// </summary>
		public static FrameStateData Interpolate(FrameStateData k0, FrameStateData k1, float t)
		{
			var result = new FrameStateData();
			int numPlayers = k0.throttleBrakes.Length;
			result.time = Mathf.Lerp(k0.time, k1.time, t);

			result.throttleBrakes = new byte[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				var tb = k0.throttleBrakes[i] * (1 - t) + k1.throttleBrakes[i] * t;
				result.throttleBrakes[i] = (byte)(int)tb;
			}

			result.steerings = new byte[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				var s = k0.steerings[i] * (1 - t) + k1.steerings[i] * t;
				result.steerings[i] = (byte)(int)s;
			}

			result.flagInputs = new byte[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				// Don't interpolate these.  Just take the result of whichever frame
				//   is closer.
				if (t <= 0.5f)
					result.flagInputs[i] = k0.flagInputs[i];
				else
					result.flagInputs[i] = k1.flagInputs[i];
			}

			return result;
		}


		/// <summary>
		/// Splits the signed value back into two inputs: a positive value is throttle and a
		/// negative value is brake, so at most one of them is nonzero. For example, byte 64 gives
		/// (64 - 127) / 127 ≈ -0.496, which becomes brake 0.496 and throttle 0.
		/// </summary>
		public void GetThrottleBrake(int index, out float throttle, out float brake)
		{
			DebugUtils.Assert(index >= 0 && index < throttleBrakes.Length, "Index out of bounds!");
			float tb = UncompressSignedNormalizedFloat(throttleBrakes[index]);
			if (tb >= 0)
			{
				throttle = tb;
				brake = 0;
			}
			else
			{
				throttle = 0;
				brake = -tb;
			}
		}


		/// <summary>
		/// Only the net value throttle - brake is kept, so pressing both cannot be told apart
		/// afterwards. For example, throttle 0.2 and brake 0.7 give -0.5, which is stored as byte
		/// 64.
		/// </summary>
		public void SetThrottleBrake(int index, float throttle, float brake)
		{
			DebugUtils.Assert(index >= 0 && index < throttleBrakes.Length, "Index out of bounds!");
			float tb = throttle - brake;
			throttleBrakes[index] = CompressSignedNormalizedFloat(tb);
		}


		public float GetSteering(int index)
		{
			DebugUtils.Assert(index >= 0 && index < throttleBrakes.Length, "Index out of bounds!");
			return UncompressSignedNormalizedFloat(steerings[index]);
		}


		public void SetSteering(int index, float steering)
		{
			DebugUtils.Assert(index >= 0 && index < throttleBrakes.Length, "Index out of bounds!");
			steerings[index] = CompressSignedNormalizedFloat(steering);
		}


		/// <summary>
		/// Bit 0 is handbrake, bit 1 is boost and bit 2 is power-up. SetFlagInputs must use the
		/// same masks.
		/// </summary>
		public void GetFlagInputs(int index, out bool handbrake, out bool triggerBoost, out bool triggerPowerUp)
		{
			DebugUtils.Assert(index >= 0 && index < flagInputs.Length, "Index out of bounds!");
			byte f = flagInputs[index];
			handbrake = (f & 0x01) != 0 ? true : false;
			triggerBoost = (f & 0x02) != 0 ? true : false;
			triggerPowerUp = (f & 0x04) != 0 ? true : false;
		}


		public void SetFlagInputs(int index, bool handbrake, bool triggerBoost, bool triggerPowerUp)
		{
			DebugUtils.Assert(index >= 0 && index < throttleBrakes.Length, "Index out of bounds!");
			int f = 0;
			f |= handbrake ? 0x01 : 0x00;
			f |= triggerBoost ? 0x02 : 0x00;
			f |= triggerPowerUp ? 0x04 : 0x00;
			flagInputs[index] = (byte)f;
		}


		#region Private methods

		byte CompressNormalizedFloat(float f)
		{
			f = Mathf.Clamp01(f);

			int temp = (int)(f * 255);
			return (byte)temp;
		}


		/// <summary>
		/// Clamps to [-1, 1], scales by 127, truncates and shifts by 127, so the byte ranges from 0
		/// to 254 with zero at 127. For example, 0.5 → 63.5 → 63 → 190, and -1 → 0.
		/// </summary>
		byte CompressSignedNormalizedFloat(float f)
		{
			float clamped = Mathf.Clamp(f, -1.0f, 1.0f);

			int temp = (int)(clamped * 127);
			temp += 127;
			return (byte)temp;
		}


		float UncompressNormalizedFloat(byte b)
		{
			float ret = (float)b;
			ret /= 255;
			return ret;
		}


		/// <summary>
		/// Inverse of the signed compression: 127 → 0, 254 → 1, 0 → -1. Because of truncation, 0.5
		/// comes back as about 0.496.
		/// </summary>
		float UncompressSignedNormalizedFloat(byte b)
		{
			float ret = (float)(b - 127);
			ret /= 127;
			return ret;
		}

		#endregion


		#region ISerializable implementation

		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("time", time);
			int numPlayers = throttleBrakes.Length;
			serializer.Serialize("numPlayers", numPlayers);
			for (int i = 0; i < numPlayers; ++i)
			{
				string attrName = "throttleBrakes[" + i + "]";
				serializer.Serialize(attrName, throttleBrakes[i]);
				attrName = "steerings[" + i + "]";
				serializer.Serialize(attrName, steerings[i]);
				// The flag bytes are stored under the name "triggerInputs", not the field name.
				// Deserialize reads the same name, so the two must be changed together.
				attrName = "triggerInputs[" + i + "]";
				serializer.Serialize(attrName, flagInputs[i]);
			}
			serializer.EndObject(attribName);
		}

		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;
			float tempTime = 0;
			int numPlayers = 0;
			byte temp = 0;

			success = deserializer.Deserialize("time", ref tempTime) && success;
			time = tempTime;
			success = deserializer.Deserialize("numPlayers", ref numPlayers) && success;
			// Unlike the other fields, a zero player count stops the read before any arrays are
			// created, and the method returns false.
			if (numPlayers == 0)
				return false;

			throttleBrakes = new byte[numPlayers];
			steerings = new byte[numPlayers];
			flagInputs = new byte[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
			{
				string attrName = "throttleBrakes[" + i + "]";
				success = deserializer.Deserialize(attrName, ref temp) && success;
				throttleBrakes[i] = temp;
				attrName = "steerings[" + i + "]";
				success = deserializer.Deserialize(attrName, ref temp) && success;
				steerings[i] = temp;
				attrName = "triggerInputs[" + i + "]";
				success = deserializer.Deserialize(attrName, ref temp) && success;
				flagInputs[i] = temp;
			}

			return success;
		}

		#endregion
	}


	/// <summary>
	/// Serialize stores these values as ints, and Deserialize uses them to choose which subclass to
	/// create. Reordering the members would make saved events load as the wrong kind.
	/// </summary>
	public enum RaceEventType
	{
		Respawn,
		PowerUpAcquired,
		BoostBarFull,
		Elimination,
		Count
	};


	/// <summary>
	/// Common base for timed events. Type must match the concrete class, because Serialize casts
	/// with "as" based on it.
	/// </summary>
	public abstract class RaceEventData
	{
		public abstract RaceEventType Type { get; }
		public int playerIndex;
		public float time;
	}

	/// <summary>
	/// Holds the pose and speed a player respawned with. The parameterless constructor lets
	/// Deserialize create an empty instance and fill it.
	/// </summary>
	public class RespawnEventData : RaceEventData, ISerializable
	{
		public Vector3 respawnPosition = new Vector3(0, 0, 0);
		public Quaternion respawnOrientation = Quaternion.identity;
		public float respawnSpeed;

		public RespawnEventData()
		{}

		public RespawnEventData(int index, float time, Vector3 pos, Quaternion orientation, float speed)
		{
			playerIndex = index;
			this.time = time;
			respawnPosition = pos;
			respawnOrientation = orientation;
			respawnSpeed = speed;
		}


		#region Overrides
		public override RaceEventType Type
		{
			get { return RaceEventType.Respawn; }
		}
		#endregion


		#region ISerializable implementation

		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("playerIndex", playerIndex);
			serializer.Serialize("time", time);
			serializer.Serialize("respawnPosition", respawnPosition);
			serializer.Serialize("respawnOrientation", respawnOrientation);
			serializer.Serialize("respawnSpeed", respawnSpeed);
			serializer.EndObject(attribName);
		}

		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;

			success = deserializer.Deserialize("playerIndex", ref playerIndex) && success;
			success = deserializer.Deserialize("time", ref time) && success;
			success = deserializer.Deserialize("respawnPosition", ref respawnPosition) && success;
			success = deserializer.Deserialize("respawnOrientation", ref respawnOrientation) && success;
			success = deserializer.Deserialize("respawnSpeed", ref respawnSpeed) && success;

			return success;
		}

		#endregion
	}

	/// <summary>
	/// Holds only the player index and the time.
	/// </summary>
	public class EliminationEventData : RaceEventData, ISerializable
	{
		public EliminationEventData()
		{}

		public EliminationEventData(int index, float time)
		{
			playerIndex = index;
			this.time = time;
		}


		#region Overrides
		public override RaceEventType Type
		{
			get { return RaceEventType.Elimination; }
		}
		#endregion


		#region ISerializable implementation

		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("playerIndex", playerIndex);
			serializer.Serialize("time", time);
			serializer.EndObject(attribName);
		}

		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;

			success = deserializer.Deserialize("playerIndex", ref playerIndex) && success;
			success = deserializer.Deserialize("time", ref time) && success;

			return success;
		}

		#endregion
	}

	/// <summary>
	/// Stores the power-up kind as an int, so the PowerUpType numbering must stay stable for saved
	/// replays.
	/// </summary>
	public class PowerUpAcquiredData : RaceEventData, ISerializable
	{
		public PowerUpType powerUpType;
		public PowerUpAcquiredData()
		{}

		public PowerUpAcquiredData(int playerIndex, float time, PowerUpType powerUpType)
		{
			this.playerIndex = playerIndex;
			this.time = time;
			this.powerUpType = powerUpType;
		}


		#region Overrides
		public override RaceEventType Type
		{
			get { return RaceEventType.PowerUpAcquired; }
		}
		#endregion


		#region ISerializable implementation

		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("playerIndex", playerIndex);
			serializer.Serialize("time", time);
			serializer.Serialize("powerUpType", (int)powerUpType);
			serializer.EndObject(attribName);
		}

		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;
			int tmp = 0;

			success = deserializer.Deserialize("playerIndex", ref playerIndex) && success;
			success = deserializer.Deserialize("time", ref time) && success;
			success = deserializer.Deserialize("powerUpType", ref tmp) && success;
			powerUpType = (PowerUpType)tmp;

			return success;
		}

		#endregion
	}

	/// <summary>
	/// Holds only the player index and the time, like an elimination event.
	/// </summary>
	public class BoostBarFullData : RaceEventData, ISerializable
	{
		public BoostBarFullData()
		{}

		public BoostBarFullData(int playerIndex, float time)
		{
			this.playerIndex = playerIndex;
			this.time = time;
		}


		#region Overrides
		public override RaceEventType Type
		{
			get { return RaceEventType.BoostBarFull; }
		}
		#endregion


		#region ISerializable implementation

		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("playerIndex", playerIndex);
			serializer.Serialize("time", time);
			serializer.EndObject(attribName);
		}

		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool success = true;

			success = deserializer.Deserialize("playerIndex", ref playerIndex) && success;
			success = deserializer.Deserialize("time", ref time) && success;

			return success;
		}

		#endregion
	}


	/// <summary>
	/// Forward-only playback cursor over a ReplayData. It keeps one index into each list so that
	/// frames can be blended and each event fired exactly once.
	/// </summary>
	public class ReplayIndexer
	{
		ReplayData data;
		float time;
		/// <summary>
		/// After SetTime, this is the first state frame whose time is at or after the current time,
		/// or the last frame. The same rule holds for keyframeIndex.
		/// </summary>
		int stateIndex;
		int keyframeIndex;
		/// <summary>
		/// Index of the next event that has not fired yet. Every event before it has already been
		/// raised.
		/// </summary>
		int eventIndex;
		/// <summary>
		/// Time of each player's next respawn at or after eventIndex, or float.MaxValue if no
		/// respawn is left. The array is sized from the header's player count.
		/// </summary>
		float[] nextPlayerRespawnTime;

		public ReplayIndexer(ReplayData data)
		{
			this.data = data;
			Reset();
		}


		public float Time
		{
			get { return time; }
			set { SetTime(value); }
		}


		public float[] NextPlayerRespawnTime
		{
			get { return nextPlayerRespawnTime; }
		}


		/// <summary>
		/// True when the replay has no keyframes, or when the time has reached the last keyframe's
		/// time. Trailing state frames or events do not extend it.
		/// </summary>
		public bool EndOfReplay
		{
			get
			{
				if (data.NumKeyframes == 0)
					return true;

				return (time >= data.keyframes[data.NumKeyframes - 1].time);
			}
		}


		/// <summary>
		/// The indices are zeroed before the respawn times are computed, because
		/// FindNextRespawnTimeForPlayer scans from eventIndex.
		/// </summary>
		public void Reset()
		{
			time = 0;
			stateIndex = 0;
			keyframeIndex = 0;
			eventIndex = 0;

			nextPlayerRespawnTime = new float[data.eventInfo.numPlayers];
			for (int i = 0; i < nextPlayerRespawnTime.Length; i++)
				nextPlayerRespawnTime[i] = FindNextRespawnTimeForPlayer(i);
		}


		/// <summary>
		/// Moves forward only. The frame loops stop at the last index, so keyframeIndex never runs
		/// past the list. For example, with keyframes at 0, 0.1 and 0.2 and a time of 0.15, the
		/// index settles on 2.
		/// </summary>
		public void SetTime(float newTime)
		{
			if (newTime >= time)
			{
				time = newTime;

				// Update keys
				while (keyframeIndex < (data.NumKeyframes - 1) && data.keyframes[keyframeIndex].time < time)
					keyframeIndex++;

				// Update stateframes
				while (stateIndex < (data.NumStateFrames - 1) && data.stateFrames[stateIndex].time < time)
					stateIndex++;

				// Update data.raceEvents
				while (eventIndex < data.NumRaceEvents && data.raceEvents[eventIndex].time < time)
				{
					// Events are fired only when their time is strictly before the new time, so an
					// event at exactly the new time waits for a later call. The loop also assumes
					// that events are stored in ascending time order.
					var evt = data.raceEvents[eventIndex];
					data.TriggerRaceEvent(evt);
					eventIndex++;

					switch (evt.Type)
					{
						// eventIndex has already moved past this respawn, so the search finds the
						// player's following respawn instead of this one.
						case RaceEventType.Respawn:
							int respawnIndex = evt.playerIndex;
							nextPlayerRespawnTime[respawnIndex] = FindNextRespawnTimeForPlayer(respawnIndex);
							break;
						default:
							break;
					}
				}
			}
			else
			{
				// Going backward would need the indices rebuilt and the events replayed, so an
				// earlier time only raises an assertion and leaves the state unchanged.
				DebugUtils.Assert(false, "Random time setting not yet available!");
			}
		}

		/// <summary>
		/// Blends the keyframe before the current index with the one at it. Before the first sample
		/// the first keyframe is returned as it is, and with no keyframes the result is a default
		/// value whose arrays are null.
		/// </summary>
		public KeyframeData InterpolateKeyframe()
		{
			KeyframeData parsedKeyframe = new KeyframeData();
			if (keyframeIndex != 0)
			{
				var key0Index = keyframeIndex - 1;
				var key1Index = keyframeIndex;
				// For example, with keys at 0.1 and 0.2 and a time of 0.15, t = 0.05 / 0.1 = 0.5.
				// Past the last key, t exceeds 1 and is clamped, so the last keyframe is held.
				float t = (time - data.keyframes[key0Index].time) / (data.keyframes[key1Index].time - data.keyframes[key0Index].time);
				t = Mathf.Clamp01(t);
				parsedKeyframe = KeyframeData.Interpolate(data.keyframes[key0Index], data.keyframes[key1Index], t);
			}
			else if (data.NumKeyframes > 0)
			{
				parsedKeyframe = data.keyframes[0];
			}
			return parsedKeyframe;
		}

		/// <summary>
		/// Works the same way as InterpolateKeyframe, but on the input frames. It uses
		/// FrameStateData.Interpolate, so the flags come from the nearer frame.
		/// </summary>
		public FrameStateData InterpolateStateFrames()
		{
			FrameStateData parsedState = new FrameStateData();
			if (stateIndex != 0)
			{
				var state0Index = stateIndex - 1;
				var state1Index = stateIndex;
				float t = (time - data.stateFrames[state0Index].time) / (data.stateFrames[state1Index].time - data.stateFrames[state0Index].time);
				t = Mathf.Clamp01(t);
				parsedState = FrameStateData.Interpolate(data.stateFrames[state0Index], data.stateFrames[state1Index], t);
			}
			else if (data.NumStateFrames > 0)
			{
				parsedState = data.stateFrames[0];
			}
			return parsedState;
		}


		#region Private methods

		/// <summary>
		/// Linear scan from the next unfired event onward, so respawns that have already fired are
		/// never returned.
		/// </summary>
		float FindNextRespawnTimeForPlayer(int playerIndex)
		{
			for (int i = eventIndex; i < data.raceEvents.Count; ++i)
			{
				if (data.raceEvents[i].Type == RaceEventType.Respawn && data.raceEvents[i].playerIndex == playerIndex)
				{
					return data.raceEvents[i].time;
				}
			}

			return float.MaxValue;
		}

		#endregion
	}


	RaceInfo eventInfo;

	/// <summary>
	/// The lists start with capacity equal to their caps, so appending up to the limit never makes
	/// them reallocate during a race.
	/// </summary>
	List<KeyframeData> keyframes = new List<KeyframeData>(TotalKeyframes);
	List<FrameStateData> stateFrames = new List<FrameStateData>(MaxStateFrames);
	List<RaceEventData> raceEvents = new List<RaceEventData>(MaxRaceEvents);


	#region Public methods

	/// <summary>
	/// Captures only the header from the global setup. The frame and event lists are filled
	/// afterwards by the Add methods.
	/// </summary>
	public void StartRecording(RaceManager raceManager)
	{
		eventInfo = new RaceInfo(GameSetupInfo.Instance, raceManager);
	}

	/// <summary>
	/// Once TotalKeyframes is reached, further samples are dropped without notice, so a longer race
	/// keeps only its first part.
	/// </summary>
	public void AddKeyframe(RaceManager raceManager)
	{
		if (keyframes.Count < TotalKeyframes)
			keyframes.Add(new KeyframeData(raceManager));
	}

	public void AddStateFrame(RaceManager raceManager)
	{
		if (stateFrames.Count < MaxStateFrames)
			stateFrames.Add(new FrameStateData(raceManager));
	}

	public void AddRespawnEvent(int playerIndex, float time, Vector3 position, Quaternion orientation, float speed)
	{
		if (raceEvents.Count < MaxRaceEvents)
			raceEvents.Add(new RespawnEventData(playerIndex, time, position, orientation, speed));
	}

	public void AddEliminationEvent(int playerIndex, float time, Vector3 position, Quaternion orientation)
	{
		if (raceEvents.Count < MaxRaceEvents)
			raceEvents.Add(new EliminationEventData(playerIndex, time));
	}

	public void AddPowerUpAcquiredEvent(int playerIndex, float time, PowerUpType powerUpType)
	{
		if (raceEvents.Count < MaxRaceEvents)
			raceEvents.Add(new PowerUpAcquiredData(playerIndex, time, powerUpType));
	}

	public void AddBoostBarFullEvent(int playerIndex, float time)
	{
		if (raceEvents.Count < MaxRaceEvents)
			raceEvents.Add(new BoostBarFullData(playerIndex, time));
	}

	#endregion


	#region Private methods

	/// <summary>
	/// The event is null when there are no subscribers, so it is checked before invoking.
	/// </summary>
	void TriggerRaceEvent(RaceEventData data)
	{
		if (RaceEvent != null)
		{
			RaceEvent(data);
		}
	}

	#endregion


	#region ISerializable implementation

	/// <summary>
	/// Writes the header first, then each list as a count followed by items under indexed names.
	/// Deserialize relies on exactly this order and these names.
	/// </summary>
	public virtual void Serialize(IBasicSerializer serializer, string attribName)
	{
		serializer.StartObject(attribName);
		serializer.Serialize("eventInfo", eventInfo);

		// Keyframes
		int numKeys = keyframes.Count;
		serializer.Serialize("numKeyframes", numKeys);
		for (int i = 0; i < numKeys; ++i)
		{
			string attrName = "keyframes[" + i + "]";
			serializer.Serialize(attrName, keyframes[i]);
		}

		// State frames
		var numStates = stateFrames.Count;
		serializer.Serialize("numStateFrames", numStates);
		for (int i = 0; i < numStates; ++i)
		{
			string attrName = "stateFrames[" + i + "]";
			serializer.Serialize(attrName, stateFrames[i]);
		}

		// Race events
		var numEvents = raceEvents.Count;
		serializer.Serialize("numEvents", numEvents);
		for (int i = 0; i < numEvents; ++i)
		{
			string typeAttrName = "raceEvents[" + i + "].Type";
			string attrName = "raceEvents[" + i + "]";
			// The type tag is written before the body, so Deserialize can create the matching
			// subclass before reading the body's fields.
			serializer.Serialize(typeAttrName, (int)raceEvents[i].Type);

			switch (raceEvents[i].Type)
			{
				case RaceEventType.Respawn:
					RespawnEventData respawnData = raceEvents[i] as RespawnEventData;
					serializer.Serialize(attrName, respawnData);
					break;
				case RaceEventType.PowerUpAcquired:
					PowerUpAcquiredData powerUpData = raceEvents[i] as PowerUpAcquiredData;
					serializer.Serialize(attrName, powerUpData);
					break;
				case RaceEventType.BoostBarFull:
					BoostBarFullData boostBarData = raceEvents[i] as BoostBarFullData;
					serializer.Serialize(attrName, boostBarData);
					break;
				case RaceEventType.Elimination:
					EliminationEventData eliminationData = raceEvents[i] as EliminationEventData;
					serializer.Serialize(attrName, eliminationData);
					break;
				default:
					DebugUtils.Assert(false, "Unknown race event type: " + raceEvents[i].Type);
					break;
			}
		}

		serializer.EndObject(attribName);
	}

	public virtual bool Deserialize(IBasicDeserializer deserializer)
	{
		bool success = true;

		// Info
		int numKeyframes = 0, numStateFrames = 0, numRaceEvents = 0;
		// Assigning the struct to an interface variable boxes it. The deserializer fills the boxed
		// copy, which is then unboxed back into the field; passing the field directly would lose
		// the values.
		ISerializable eventInfoObject = eventInfo;
		deserializer.Deserialize("eventInfo", eventInfoObject);
		eventInfo = (RaceInfo)eventInfoObject;

		// Keyframes
		deserializer.Deserialize("numKeyframes", ref numKeyframes);
		keyframes.Clear();
		for (int i = 0; i < numKeyframes; ++i)
		{
			string attrName = "keyframes[" + i + "]";
			KeyframeData data = new KeyframeData();
			// Same boxing step as for the header: the filled box is unboxed into the list, not the
			// local struct.
			ISerializable dataObject = data;
			deserializer.Deserialize(attrName, dataObject);
			keyframes.Add((KeyframeData)dataObject);
		}

		// State frames
		deserializer.Deserialize("numStateFrames", ref numStateFrames);
		stateFrames.Clear();
		for (int i = 0; i < numStateFrames; ++i)
		{
			string attrName = "stateFrames[" + i + "]";
			FrameStateData data = new FrameStateData();
			ISerializable dataObject = data;
			deserializer.Deserialize(attrName, dataObject);
			stateFrames.Add((FrameStateData)dataObject);
		}

		// Race event frames
		deserializer.Deserialize("numEvents", ref numRaceEvents);
		// The list is cleared before reading, so loading replaces any recording already held
		// instead of appending to it.
		raceEvents.Clear();
		for (int i = 0; i < numRaceEvents; ++i)
		{
			string typeAttrName = "raceEvents[" + i + "].Type";
			string attrName = "raceEvents[" + i + "]";
			int temp = 0;
			deserializer.Deserialize(typeAttrName, ref temp);
			RaceEventType eventType = (RaceEventType)temp;

			switch (eventType)
			{
				case RaceEventType.Respawn:
					RespawnEventData respawnData = new RespawnEventData();
					success = deserializer.Deserialize(attrName, respawnData) && success;
					raceEvents.Add(respawnData);
					break;
				case RaceEventType.PowerUpAcquired:
					PowerUpAcquiredData powerUpData = new PowerUpAcquiredData();
					success = deserializer.Deserialize(attrName, powerUpData) && success;
					raceEvents.Add(powerUpData);
					break;
				case RaceEventType.BoostBarFull:
					BoostBarFullData boostBarData = new BoostBarFullData();
					success = deserializer.Deserialize(attrName, boostBarData) && success;
					raceEvents.Add(boostBarData);
					break;
				case RaceEventType.Elimination:
					EliminationEventData eliminationData = new EliminationEventData();
					success = deserializer.Deserialize(attrName, eliminationData) && success;
					raceEvents.Add(eliminationData);
					break;
				default:
					// An unrecognised type tag only asserts. No event is added, and its body is
					// left unread.
					DebugUtils.Assert(false, "Unknown race event type: " + eventType);
					break;
			}
		}

		return success;
	}

	#endregion
}
