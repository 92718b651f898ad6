using System;
using System.Security.Cryptography;

using UnityEngine;

/// <summary>
/// Best lap for one track; the stored name is a check that the entry read from the save belongs to
/// this track.
/// </summary>
public class FastestLapInfo : ISerializable
{
	public FastestLapInfo(string levelName)
	{
		// Names are kept lower-case so lookups are case-insensitive; float.MaxValue means no lap
		// recorded, and any real lap beats it.
		this.levelName = levelName.ToLower();
		fastestLapTime = float.MaxValue;
		carUsed = string.Empty;
	}
	
	public string LevelName {
		get {
			return levelName;
		}
	}

	public void Serialize(IBasicSerializer serializer, string attribName)
	{
		serializer.StartObject(attribName);
	
		serializer.Serialize("levelName", levelName);
		serializer.Serialize("fastestLapTime", fastestLapTime);
		serializer.Serialize("carUsed", carUsed);
		
		serializer.EndObject(attribName);
	}
	
	public bool Deserialize(IBasicDeserializer deserializer)
	{
		bool ok = true;

		string newLevelName = string.Empty;
		
		ok = deserializer.Deserialize("levelName", ref newLevelName) && ok;
		// A mismatched track name rejects the entry and keeps its defaults, so reordering the
		// track list invalidates saved laps by position.
		if (newLevelName == levelName) {
			ok = deserializer.Deserialize("fastestLapTime", ref fastestLapTime) && ok;
			ok = deserializer.Deserialize("carUsed", ref carUsed) && ok;
		} else {
			ok = false;
		}
		
		return ok;
	}
	
	private string levelName; // we keep this one just as a check
	public float fastestLapTime;
	public string carUsed;
}

public class UserStats : ISerializable
{
	/// <summary>
	/// Array sizes follow the database's vehicle and track lists, so the serialized keys depend on
	/// their current counts and order.
	/// </summary>
	public UserStats()
	{
		// Set the default car values
        VehiclesTable vehicles = GameDatabase.Instance.Vehicles;
        TracksTable tracks = GameDatabase.Instance.Tracks;

		timeRacedPerCar = new float[vehicles.VehicleNames.Count];
		distanceRacedPerCar = new float[vehicles.VehicleNames.Count];

        fastestsLaps = new FastestLapInfo[tracks.TrackSceneNames.Count];
        for (int i = 0; i < fastestsLaps.Length; ++i) {
			fastestsLaps[i] = new FastestLapInfo(tracks.TrackSceneNames[i]);
		}
	}
	
	public void UpdateWithRaceStats(RaceResultsInfo results)
	{
		RaceStats raceStats = results.RaceStats;
		
		// increment most of the stuff
		timeRaced += results.PlayerTime;
		distanceRaced += raceStats.distanceRaced;
		distanceDrifted += raceStats.distanceDrifted;
		totalTimeInAir += raceStats.timeInAir;
		
		// check for longest drifts and jumps
		longestDrift = Mathf.Max(longestDrift, raceStats.longestDrift);
		longestJump = Mathf.Max(longestJump, raceStats.longestJump);
		
		totalTimeBoosting += raceStats.timeBoosting;
		
		powerUpsUsed += raceStats.powerUpsUsed;
		powerUpsReceived += raceStats.powerUpsReceived;
		
		// Update the time run per vehicle and distance run
		int vehicleIndex = GetVehicleIndex(raceStats.PlayerVehicle);
		// Vehicles not in the database get no per-car time or distance.
		if (vehicleIndex >= 0) {
			timeRacedPerCar[vehicleIndex] += results.PlayerTime;
			distanceRacedPerCar[vehicleIndex] += raceStats.distanceRaced;
		}
		
		// Update the fastest lap information only if we ended the race withing a race type that comes from our database
		if (raceStats.LevelName == "CustomTrackScene".ToLower()) {
			return;
		}
		
		FastestLapInfo fastestLapInfo = GetFastLapInfo(raceStats.LevelName);
		if (fastestLapInfo != null &&
			fastestLapInfo.fastestLapTime > raceStats.fastestLap && raceStats.fastestLap > 0f) {
			fastestLapInfo.fastestLapTime = raceStats.fastestLap;
			fastestLapInfo.carUsed = raceStats.PlayerVehicle;
		}

		// The stored best is uploaded after every race on a known track where a lap was ever done,
		// even when this race did not improve it.
		if (fastestLapInfo != null && fastestLapInfo.fastestLapTime < float.MaxValue && scoreUploader != null) {
			scoreUploader.UploadScore(raceStats.LevelName, fastestLapInfo.fastestLapTime, fastestLapInfo.carUsed);
		}
	}
	
	private int GetVehicleIndex(string vehicleName)
	{
		VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
		int index = vehiclesTable.VehicleNames.IndexOf(vehicleName);
		return index;
	}
	
	private FastestLapInfo GetFastLapInfo(string levelName)
	{
		// We need to do a lower here because we don't know the custom name's case when serializing
		string lowerLevelName = levelName.ToLower();
		
		for (int i = 0; i < fastestsLaps.Length; ++i) {
			if (fastestsLaps[i].LevelName == lowerLevelName) {
				return fastestsLaps[i];
			}
		}
		
		return null;
	}
	
	public void Serialize(IBasicSerializer serializer, string attribName)
	{
		serializer.StartObject(attribName);
	
		serializer.Serialize("totalMoneySpent", totalMoneySpent);
		serializer.Serialize("timeRaced", timeRaced);
		serializer.Serialize("distanceRaced", distanceRaced);
		serializer.Serialize("distanceDrifted", distanceDrifted);
		serializer.Serialize("longestDrift", longestDrift);
		
		serializer.Serialize("totalTimeInAir", totalTimeInAir);
		serializer.Serialize("longestJump", longestJump);
		
		serializer.Serialize("totalTimeBoosting", totalTimeBoosting);
		
		serializer.Serialize("powerUpsUsed", powerUpsUsed);
		serializer.Serialize("powerUpsReceived", powerUpsReceived);
		
		serializer.Serialize("coinsCollected", coinsCollected);
		
		for (int i = 0; i < timeRacedPerCar.Length; ++i) {
			serializer.Serialize("timeRacedPerCar[" + i + "]", timeRacedPerCar[i]);
			serializer.Serialize("distanceRacedPerCar[" + i + "]", distanceRacedPerCar[i]);
		}
		
		for (int i = 0; i < fastestsLaps.Length; ++i) {
			serializer.Serialize("fastestsLaps[" + i + "]", fastestsLaps[i]);
		}
		
		serializer.EndObject(attribName);
		
		// kind of a hack: we'll also store the stats if the steam sdk is there
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null) {
			StoreStatsInSteam(SteamSDK.Instance.API);
		}
	}
	
	public bool Deserialize(IBasicDeserializer deserializer)
	{
		bool ok = true;
		
		ok = deserializer.Deserialize("totalMoneySpent", ref totalMoneySpent) && ok;
		ok = deserializer.Deserialize("timeRaced", ref timeRaced) && ok;
		ok = deserializer.Deserialize("distanceRaced", ref distanceRaced) && ok;
		ok = deserializer.Deserialize("distanceDrifted", ref distanceDrifted) && ok;
		ok = deserializer.Deserialize("longestDrift", ref longestDrift) && ok;
		
		ok = deserializer.Deserialize("totalTimeInAir", ref totalTimeInAir) && ok;
		ok = deserializer.Deserialize("longestJump", ref longestJump) && ok;
		
		ok = deserializer.Deserialize("totalTimeBoosting", ref totalTimeBoosting) && ok;
		
		ok = deserializer.Deserialize("powerUpsUsed", ref powerUpsUsed) && ok;
		ok = deserializer.Deserialize("powerUpsReceived", ref powerUpsReceived) && ok;
		
		ok = deserializer.Deserialize("coinsCollected", ref coinsCollected) && ok;

		for (int i = 0; i < timeRacedPerCar.Length; ++i) {
			ok = deserializer.Deserialize("timeRacedPerCar[" + i + "]", ref timeRacedPerCar[i]) && ok;
			ok = deserializer.Deserialize("distanceRacedPerCar[" + i + "]", ref distanceRacedPerCar[i]) && ok;
		}
		
		for (int i = 0; i < fastestsLaps.Length; ++i) {
			ok = deserializer.Deserialize("fastestsLaps[" + i + "]", fastestsLaps[i]) && ok;
		}
		
		// If possible, we'd rather gather the stats from steam, to avoid players being clever and going into saves and all that kind of bullshit.
		// If the user actually likes to mess with save files, that's his own headache, but hopefully he'll just play career mode
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null) {
			SteamAPI api = SteamSDK.Instance.API;
		
			if (api.StatsReceived) {
				// We already have the stats from steam, so do as if we intercepted the stats received event
				OnSteamStatsReceived(api);
			} else {
				// Subscribe to the event so when the steam stats are received we take the new stats in consideration
				api.StatsReceivedEvent += OnSteamStatsReceived;
			}
		}
		
		return ok;
	}
	
	public void OnSteamStatsReceived(SteamAPI api)
	{
		// Replace the stats: instead of that, we would actually sum the stats of the local file and the cloud-stored file, but I don't have much
		// of a hope about it being possible. Besides, if the player modified his stats in steam.dat... he kind of deserves them .. >.>
		totalMoneySpent = Mathf.Max(totalMoneySpent, api.GetStatInt("stat_totalMoneySpent"));
		timeRaced = Mathf.Max(timeRaced, api.GetStatFloat("stat_timeRaced"));
		distanceRaced = Mathf.Max(distanceRaced, api.GetStatFloat("stat_distanceRaced"));
		distanceDrifted = Mathf.Max(distanceDrifted, api.GetStatFloat("stat_distanceDrifted"));
		longestDrift = Mathf.Max(longestDrift, api.GetStatFloat("stat_longestDrift"));
		totalTimeInAir = Mathf.Max(totalTimeInAir, api.GetStatFloat("stat_totalTimeInAir"));
		longestJump = Mathf.Max(longestJump, api.GetStatFloat("stat_longestJump"));
		totalTimeBoosting = Mathf.Max(totalTimeBoosting, api.GetStatFloat("stat_totalTimeBoosting"));
		
		powerUpsUsed = Mathf.Max(powerUpsUsed, api.GetStatInt("stat_powerUpsUsed"));
		powerUpsReceived = Mathf.Max(powerUpsReceived, api.GetStatInt("stat_powerUpsReceived"));
		coinsCollected = Mathf.Max(coinsCollected, api.GetStatInt("stat_coinsCollected"));
		
		Logger.Log(LogChannels.Steam, "Stats loaded from Steam");
	}
	
	private bool StoreStatsInSteam(SteamAPI api) 
	{
		// Each call overwrites ok, so only the result of StoreStats is returned.
		bool ok = true;
		
		ok = api.SetStatInt("stat_totalMoneySpent", totalMoneySpent);
		ok = api.SetStatFloat("stat_timeRaced", timeRaced);
		ok = api.SetStatFloat("stat_distanceRaced", distanceRaced);
		ok = api.SetStatFloat("stat_distanceDrifted", distanceDrifted);
		ok = api.SetStatFloat("stat_longestDrift", longestDrift);
		ok = api.SetStatFloat("stat_totalTimeInAir", totalTimeInAir);
		ok = api.SetStatFloat("stat_longestJump", longestJump);
		ok = api.SetStatFloat("stat_totalTimeBoosting", totalTimeBoosting);
		ok = api.SetStatInt("stat_powerUpsUsed", powerUpsUsed);
		ok = api.SetStatInt("stat_powerUpsReceived", powerUpsReceived);
		ok = api.SetStatInt("stat_coinsCollected", coinsCollected);
		
		ok = api.StoreStats();
		
		return ok;
	}
	
	public int totalMoneySpent = 0;
	
	public float timeRaced = 0f; // how many seconds we played
	public float distanceRaced = 0f; // Kms
	public float distanceDrifted = 0f;
	public float longestDrift = 0f; // Seconds
	
	public float totalTimeInAir = 0f; // Seconds
	public float longestJump = 0f; // Seconds
	
	public float totalTimeBoosting = 0f; // Seconds
	
	public int powerUpsUsed = 0;
	public int powerUpsReceived = 0;
	
	public int coinsCollected = 0;
	
	// car stats: time run and distance run per car
	public float[] timeRacedPerCar;
	public float[] distanceRacedPerCar;
	
	// best lap per track
	public FastestLapInfo[] fastestsLaps;
	
	// some support for uploading scores to steam leaderboards
	private ScoreUploader scoreUploader = new ScoreUploader();
}

/// <summary>
/// Holds one pending upload; a new UploadScore before the leaderboard is found replaces the
/// previous score.
/// </summary>
internal class ScoreUploader
{
	private bool registeredToLeaderboardEvents = false;
	private bool pendingToUpload = false;
	
	private string trackName = string.Empty;
	private float time = 0f;
	private string carName = string.Empty;
	private int carIndex = -1;
	
	public ScoreUploader()
	{
	}
	
	public void UploadScore(string trackName, float time, string carName)
	{
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.Leaderboards != null) {
			SteamLeaderboards leaderboards = SteamSDK.Instance.API.Leaderboards;
			
			// Handlers are added only once per uploader so one found event uploads one score.
			if (!registeredToLeaderboardEvents) {
				leaderboards.LeaderboardFoundEvent += OnLeaderboardFound;
				leaderboards.ErrorDownloadingLeaderboardEvent += OnErrorFindingLeaderboard;
				registeredToLeaderboardEvents = true;
			}
	
			this.trackName = trackName;
			this.time = time;
			this.carName = carName;
			pendingToUpload = true;
			
			// find the car index
			VehiclesTable vehicleTable = GameDatabase.Instance.Vehicles;
			carIndex = vehicleTable.GetVehicleIndex(carName);
			
			string leaderboardName = NGUITrackLeaderboardScreen.LeaderboardName(trackName);
			leaderboards.FindLeaderboard(leaderboardName);
		}
	}
	
	private void OnLeaderboardFound(SteamAPI api)
	{
		// Upload the score if we have one pending, otherwise exit
		if (!pendingToUpload) {
			return;
		}
		
		if (time <= 0f) {
			// This time is invalid (no score!), so we just don't upload anything
			return;
		}
		
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.Leaderboards != null) {
			// Seconds become whole milliseconds, e.g. 62.3456 s gives 62346.
			int timeInMS = Mathf.RoundToInt(time * 1000f);
			int car = carIndex;
			SteamSDK.Instance.API.Leaderboards.UploadLeaderboardScore(timeInMS, car);
		}
		
		pendingToUpload = false;
	}
	
	private void OnErrorFindingLeaderboard(SteamAPI api)
	{
		if (!pendingToUpload) {
			return;
		}
		
		Logger.Log(LogChannels.Steam, "Error finding leaderboard for [" + trackName + "]. We can't upload the score");
		pendingToUpload = false;
	}
}
