using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One player's profile: options, career progress, garage and stats, plus which unlocks have been
/// seen so new ones can be announced.
/// </summary>
public class UserInfo : ISerializable
{
	public const string DefaultFilename = "user";
	public const string DefaultFileExt = "bin";

	/// <summary>
	/// Only the major version is checked on load; any other value rejects the file, while the
	/// sub-version is read but not compared.
	/// </summary>
	public const int CurrentVersion = 3;
	public const int CurrentSubVersion = 5;
	
	public int Version { get; private set; }
	public int SubVersion { get; private set; }
	public string Name { get; set; }
	
	private VehicleClass highestClassUnlocked;
	/// <summary>
	/// -1 marks an instance that has not been given a slot; Load replaces a negative index with
	/// slot 0.
	/// </summary>
	private int index = -1;
	
	private OptionsInfo options = new OptionsInfo();
	private CareerInfo careerProgress = new CareerInfo();
	private GarageInfo garage = new GarageInfo();
	private UserStats userStats = new UserStats();
	
	// This list contains the hashes for the unlocks, so we know what has been already unlocked (and therefore what's new)
	private List<uint> unlockHashes = new List<uint>();
	
	/// <summary>
	/// Used only by Load, which fills the fields by deserializing.
	/// </summary>
	private UserInfo()
	{
		Version = CurrentVersion;
		SubVersion = CurrentSubVersion;
	}
	
	public UserInfo(string name, int userIndex)
	{
		Version = CurrentVersion;
		SubVersion = CurrentSubVersion;
		Name = name;
		index = userIndex;
	}
	
	public OptionsInfo Options {
		get {
			return options;
		}
	}
	
	public CareerInfo CareerProgress {
		get {
			return careerProgress;
		}
	}
	
	public GarageInfo Garage {
		get {
			return garage;
		}
	}
	
	public UserStats Stats {
		get {
			return userStats;
		}
	}
	
	public InputType InputType {
		get {
			return options.PreferredInputType;
		}
	}
	
	public VehicleClass HighestClassUnlocked {
		get {
			// return the highest class unlocked at this moment for the tracks or cars selection
			return highestClassUnlocked;
		}
	}
	
	public void Save()
	{
		Save(this);
	}
	
	/// <summary>
	/// We should modify the internal information stored to set up the unlocks for this user. We read the unlocks
	/// table and see what's unlocked at this moment.
	/// </summary>
	private void BuildUnlockInfo()
	{
		GameDatabase gameDB = GameDatabase.Instance;
		// Do any kind of unlocks as if starting a new game from scratch
		gameDB.ResetUnlocks();
		unlockHashes.Clear();
		// Class C is the starting point; VehicleClass unlocks can only raise it, compared by enum
		// value.
		highestClassUnlocked = VehicleClass.C;
		
		// get the unlocks list that's been unlocked so far
		List<UnlocksTable.UnlockEntry> unlocks = gameDB.Unlocks.GetItemsUnlocked(this);
		foreach (UnlocksTable.UnlockEntry unlock in unlocks) {
			
			// apply this unlock, but don't show any notification
			ApplyUnlock(unlock, gameDB, false);
			
			// Store info about this unlock
			uint hash = unlock.GetHash();
			// Recording every current unlock here means CheckForNewUnlocks will only notify about
			// ones earned later.
			unlockHashes.Add(hash);
		}
		
		// at the end, we force a progress unlock so we can open all the locked pink rings to see (we sort of hack by always assuming the player has pink trophies)
		gameDB.Career.UnlockProgress(this);
	}
	
	
	/// <summary>
	/// This method checks if the player has any new unlock and pushes the appropriate notifications if any were unlocked
	/// This is called after a race and all the reward calculations have been done
	/// </summary>
	private void CheckForNewUnlocks()
	{
		GameDatabase gameDB = GameDatabase.Instance;
		
		// start by loading the unlocks database and see what has been unlocked
		List<UnlocksTable.UnlockEntry> unlocks = gameDB.Unlocks.GetItemsUnlocked(this);
		foreach (UnlocksTable.UnlockEntry unlock in unlocks) {
			
			uint hash = unlock.GetHash();
			// we need to compare the hashes to find out what unlocks are new, because the post-race dialogs all
			// reference the user unlocks
			
			if (unlockHashes.IndexOf(hash) < 0) {
				// This is a new unlock!
				ApplyUnlock(unlock, gameDB, true);
				
				// We should add that this unlock has been earned to the user so we don't repeat messages
				unlockHashes.Add(hash);
			}
		}
		
		// at the end, we force a progress unlock so we can open all the locked pink rings to see (we sort of hack by always assuming the player has pink trophies)
		gameDB.Career.UnlockProgress(this);
	}
	
	private void ApplyUnlock(UnlocksTable.UnlockEntry unlock, GameDatabase gameDB, bool showNotification)
	{
		NotificationSystem notifSystem = NotificationSystem.Instance;
		
		switch (unlock.TypeOfUnlock) {
			case UnlockType.Track: {
				// A missing track is logged but the notification is still pushed when requested.
				TracksTable.TrackEntry trackEntry = gameDB.Tracks[unlock.trackUnlocked];
				if (trackEntry != null) {
					trackEntry.unlocked = true;
				} else {
					Debug.LogWarning("Trying to unlock a track that doesn't exist? " + unlock.trackUnlocked);
				}
				
				if (showNotification) {
					notifSystem.PushTrackUnlockedNotification(unlock.trackUnlocked);
				}
			}
			break;
			
			case UnlockType.Skin: {
				VehiclesTable.VehicleEntry vehicleEntry = gameDB.Vehicles[unlock.vehicleForSkin];
				if (vehicleEntry == null) {
					Debug.LogWarning("Invalid car in an unlock: " + unlock.vehicleForSkin);
				}
				
				PaintjobsTable.PaintjobEntry paintjobEntry = gameDB.Paintjobs.GetPaintjob(unlock.vehicleForSkin, unlock.skinUnlocked);
				if (paintjobEntry != null) {
					paintjobEntry.unlocked = true;
				} else {
					Debug.LogWarning("Unable to find skin unlock: " + unlock.vehicleForSkin + " - " + unlock.skinUnlocked);
				}
				
				if (showNotification && paintjobEntry != null) {
					// Only pushed when the lookup above found the paint job.
					notifSystem.PushSkinUnlockedNotification(paintjobEntry.car, paintjobEntry.name);
				}
			}
			break;
			
			case UnlockType.VehicleClass: {
				// update the highest vehicle class unlocked if the one we unlocked by this unlock is higher
				VehicleClass unlockedClass = unlock.vehicleClassUnlocked;
				int unlockClassIndex = (int)unlockedClass;
				if (unlockClassIndex > (int)highestClassUnlocked) {
					highestClassUnlocked = unlockedClass;
				}
				
				if (showNotification) {
					notifSystem.PushCarClassUnlockedNotification(unlockedClass);
				}
			}
			break;
			
			default:
				DebugUtils.Assert(false, "Invalid unlock type! " + unlock.TypeOfUnlock);
				break;
		}
	}
	
	public void UpdateInfoAfterRace()
	{
		// Update the information with the results of the last race, which is stored in the GameSetupInfo singleton
		GameSetupInfo gameSetup = GameSetupInfo.Instance;
		// Only finished races count; stats, career progress and unlocks are left unchanged for any
		// other finish reason.
		if (gameSetup.Results.FinishReason != RaceFinishReason.EventFinished) {
			// Nothing's been accomplished
			return;
		}
		
		// Update all stats that concern us
		userStats.UpdateWithRaceStats(gameSetup.Results);
		
		// Deal with career progress: we need to update it here before checking for new unlocks and after calculating
		// the rewards and stuff
		careerProgress.UpdateWithRaceResults(gameSetup);
		
		// Check if the player unlocked anythin
		CheckForNewUnlocks();
		
		// Re-store this new information
		gameSetup.User.Save();
	}
	
	public void WipeCareerProgress()
	{
		// career progress will ensure we wipe everything we need to
		careerProgress.WipeProgress();
		
		// We'll also restart the garage from scratch
		garage = new GarageInfo();
	}
	
	
	#region Serializing
	
	public void Serialize(IBasicSerializer serializer, string attribName)
	{
		serializer.StartObject(attribName);
		
		serializer.Serialize("version", Version);
		serializer.Serialize("subversion", SubVersion);
		
		serializer.Serialize("name", Name);
		// The slot number is stored so Load can tell pre-slot saves apart by a negative value.
		serializer.Serialize("index", index);
		
		// Options for this user only (controls, setup, resolution, ...)
		serializer.Serialize("options", options);
		
		// All the progress made in career mode, all the trophies won and unlocked cars
		serializer.Serialize("careerProgress", careerProgress);
		
		// We need to save our garage at some point
		serializer.Serialize("garage", garage);
		
		// Store the user stats: total distance run, time run, distance drifted, ...
		serializer.Serialize("userStats", userStats);
		
		serializer.EndObject(attribName);
	}
	
	public bool Deserialize(IBasicDeserializer deserializer)
	{
		// Set some default info for stuff we might not be able to read, like the name
		Logger.LogVerbose(LogChannels.GameLogic, "Starting UserInfo deserialization. Getting default user name");
		// The defaults set here remain in place if the file is rejected for a wrong version.
		Name = GetDefaultUserName();
		index = 0;
		Logger.LogVerbose(LogChannels.GameLogic, "Default name = " + Name);
		
		bool ok = true;
		
		int version = -1;
		int subversion = -1;
		
		// "&& ok" is written after the call so every field is still read after an earlier failure;
		// only the combined result reports it.
		ok = deserializer.Deserialize("version", ref version) && ok;
		ok = deserializer.Deserialize("subversion", ref subversion) && ok;
		
		Logger.LogVerbose(LogChannels.GameLogic, "Version = " + version + "." + subversion);
		// Returns before reading any other field, so a version mismatch leaves options, progress,
		// garage and stats at their defaults.
		if (version != CurrentVersion) {
			return false;
		}
		
		
		string tmpName = string.Empty;
		ok = deserializer.Deserialize("name", ref tmpName) && ok;
		Name = tmpName;
		
		ok = deserializer.Deserialize("index", ref index) && ok;
		
		Logger.LogVerbose(LogChannels.GameLogic, "Finished deserializing basic info. ok = " + ok);
		
		ok = deserializer.Deserialize("options", options) && ok;
		Logger.LogVerbose(LogChannels.GameLogic, "Finished deserializing options. ok = " + ok);
		
		ok = deserializer.Deserialize("careerProgress", careerProgress) && ok;
		Logger.LogVerbose(LogChannels.GameLogic, "Finished deserializing career progress. ok = " + ok);
		
		ok = deserializer.Deserialize("garage", garage) && ok;
		Logger.LogVerbose(LogChannels.GameLogic, "Finished deserializing garage. ok = " + ok);
		
		ok = deserializer.Deserialize("userStats", userStats) && ok;
		Logger.LogVerbose(LogChannels.GameLogic, "Finished deserializing user stats. ok = " + ok);
		
		return ok;
	}
	
	public static void Save(UserInfo userInfo)
	{
		string filepath = GetFilePath(userInfo.index);
		
		// Now serialize to a memory array
		BinarySerializer binSerializer = new BinarySerializer();
		byte[] serializedBytes;
		bool ok = binSerializer.SaveToMemory(userInfo, out serializedBytes);
		
		// Save to a file
		SaveSystem.Save(filepath, serializedBytes, true, false);
		
		if (!ok) {
			Debug.LogWarning("Error saving user info to file!");
		}
	}
	
	public static UserInfo Load(int index)
	{
		string filepath = GetFilePath(index);
		UserInfo userInfo = new UserInfo();
		
		bool okInMemory = false;
		bool ok = false;
		
		// The cloud copy is preferred; the local file is read only if the cloud file is missing or
		// fails to deserialize.
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null) {
			SteamCloudStorage cloudStorage = SteamSDK.Instance.API.CloudStorage;
			string filename = Path.GetFileName(filepath);
			
			bool appEnabled = cloudStorage.IsCloudEnabled();
			
			bool opened = cloudStorage.OpenFileRead(filename);
			byte[] steamUserInfo = null;
			if (opened) {
				steamUserInfo = cloudStorage.ReadFile();
				cloudStorage.CloseFileRead();
			}
			
			if (steamUserInfo != null) {
				MemoryStream memoryStream = new MemoryStream(steamUserInfo);
				okInMemory = BinaryDeserializer.LoadFromStream(userInfo, memoryStream);
			}
			
		}
		ok = okInMemory;
		if (!okInMemory) {
			ok = BinaryDeserializer.LoadFromFile(userInfo, filepath);
		}
		
		// Unchanged, the -1 from the private constructor stays when neither source gave an index.
		if (userInfo.index < 0) {
			// This user doesn't have an index, so it must be an old save. Let's make it the first one
			userInfo.Name = GetDefaultUserName();
			userInfo.index = 0;
		}
		
		// When loading, we need to apply all the unlocks so far, in case other files were modified in-between
		userInfo.BuildUnlockInfo();
		
		// Ensure our name is accurate: if we have a steam name and it's different from the name
		// we have in our information, we change it!
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null) {
			string steamName = SteamSDK.Instance.API.UserName;
			// An empty or null Steam name leaves the stored name unchanged.
			if (steamName != null && steamName.Length > 0 && userInfo.Name != steamName) {
				userInfo.Name = steamName;
			}
		}
		
		if (!ok) {
			// We couldn't read the previous file
			Debug.LogWarning("Error loading user info from file!");
		} else {
			Debug.Log("User successfully loaded from file");
		}
		
		return userInfo;
	}
	
	private static string GetFilePath(int index)
	{
		// Create the directory to serialize the stats
		string directoryPath = GameConstants.SaveDirectory;
		try {
			if (!Directory.Exists(directoryPath)) {
				Directory.CreateDirectory(directoryPath);
			}
		} catch (Exception e) {
			Debug.Log(e);
			Debug.LogError ("Error creating the directory where the user info is to be serialized: " + directoryPath);
		}
		
		// Gives one file per slot, e.g. slot 2 gives "user2.bin".
		string userFileName = DefaultFilename + index + ".bin";
		string filepath = Path.Combine(directoryPath, userFileName);
		return filepath;
	}
	
	private static string GetDefaultUserName()
	{
		string s = string.Empty;
		
		bool steamNameFound = false;
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null) {
			s = SteamSDK.Instance.API.UserName;
			steamNameFound = s != null && s.Length > 0;
		}
		
		// Order of preference: Steam name, then the OS user name, then the name of the folder
		// containing the documents folder.
		if (!steamNameFound) {
			// set the PC/Mac username first, we might not be able to find the steam name
			s = System.Environment.UserName;
			if (s == null || s.Length == 0) {
				string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				string myDocumentsFolder = Path.GetDirectoryName(myDocumentsPath);
				s = Path.GetFileName(myDocumentsFolder);
			}
		}
		
		return s;
	}
	
	#endregion
}
