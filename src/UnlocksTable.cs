using System.Collections.Generic;
using UnityEngine;

/// <summary>
///	Holds all the possible unlocks in the game.
/// </summary>
public class UnlocksTable {
	/// <summary>
	///	Represents all the info about a single unlock.
	/// </summary>
    public class UnlockEntry {
		//=====================================================
		// FIELDS
		//=====================================================

		public int minPoints;
		public int minEpisode;

		public VehicleClass vehicleClassUnlocked;
		public string trackUnlocked = string.Empty;

		//  This string will hold the prefab name of the vehicle the skin "belongs" to. There may be several skins to the same vehicle
		public string vehicleForSkin = string.Empty;
		//  This string will hold the skin name that'll be unlocked when reaching this unlock entry
		public string skinUnlocked = string.Empty;

		//=====================================================
		// PROPERTIES
		//=====================================================

		/// <summary>
		/// Type of unlock (whether it makes certain vehicle class available, a track or a skin)
		/// </summary>
		public UnlockType TypeOfUnlock {
			get { return unlockType; }
		}

		private UnlockType unlockType = UnlockType.VehicleClass;

		//=====================================================
		// METHODS
		//=====================================================

		public UnlockEntry() { }

		/// <summary>
		/// Will fill the current entry of the class with the values present in the row.
		/// </summary>
		/// <param name="loader"></param>
		public bool FillFromCurrLine(CSVLoader loader) {
			if (loader.NumNextLineTokens < 3) { return false; }

			minEpisode = loader.GetTokenAsInt(0);
			minPoints = loader.GetTokenAsInt(1);
			// An empty class column yields '\0', which ToVehicleClass maps to class C.
			char carClassAsc = (loader.GetToken(2).Length > 0) ? loader.GetToken(2)[0] : '\0';
			vehicleClassUnlocked = VehiclesTable.ToVehicleClass(carClassAsc);

			// Optional columns: four or more tokens give a track unlock, six or more add a skin
			// unlock.
			if (loader.NumNextLineTokens >= 4) { trackUnlocked = loader.GetToken(3); }

			if (loader.NumNextLineTokens >= 6) {
				vehicleForSkin = loader.GetToken(4);
				skinUnlocked = loader.GetToken(5);
			}

			//  Let's try to figure out the type of unlock this is
			if (!string.IsNullOrEmpty(trackUnlocked)) {
				unlockType = UnlockType.Track;

			} else if (!string.IsNullOrEmpty(vehicleForSkin)) {
				unlockType = UnlockType.Skin;

			} else {
				unlockType = UnlockType.VehicleClass;
			}

			return true;
		}

		public override string ToString() {
			// Hashes are built from this text, so changing its format or the field order changes
			// every hash and breaks matching against saved ones.
			return string.Format("[TrackEntry={0},{1},{2},{3},{4},{5}]", minPoints, minEpisode, vehicleClassUnlocked, trackUnlocked, vehicleForSkin, skinUnlocked);
		}

		/// <summary>
		///	We need a unique hash per entry so that we don't save ref to the entries in the serialized stuff, we just need corresponding hashes.
		/// </summary>
		public uint GetHash() {
			// Two rows with identical field values produce the same hash, and the indexer then
			// returns only the first of them.
			return Utils.Hash(this.ToString());
		}

		/// <summary>
		/// Will return whether the given user should have this unlock or not.
		/// </summary>
		public bool MustUnlock(UserInfo user) {
			// Only points are compared here; minEpisode plays no part in this check.
			return user.CareerProgress.TotalPoints >= minPoints;
		}
	}

	//=====================================================
	// CLASS MEMBERS
	//=====================================================

	public const string DefaultFilename = "Database/unlocks";

	//=====================================================
	// FIELDS
	//=====================================================

	private List<UnlockEntry> entries;

	//=====================================================
	// PROPERTIES
	//=====================================================

	/// <summary>
	///	Indexes the table by the hash of the given unlock. If the given hash represents an invalid unlock key, null is returned.
	/// </summary>
	public UnlockEntry this[uint hash] {
		get {
			// Linear scan that rebuilds each entry's string and hash on every call, so the cost
			// grows with the table size.
			for (int i = 0; i < entries.Count; i++) {
				UnlockEntry currEntry = entries[i];

				if (currEntry.GetHash() == hash) {
					return currEntry;
				}
			}

			return null;
		}
	}

	public List<UnlockEntry> Entries {
		get {
			return entries;
		}
	}

	//=====================================================
	// METHODS
	//=====================================================

	public UnlocksTable() {
		entries = new List<UnlockEntry>();

		Load();
	}

	private void Load() {
		CSVLoader loader = new CSVLoader();
		bool opened = loader.Open(DefaultFilename);

		DebugUtils.Assert(entries.Count == 0, "Do we want to 'reload' the database at any point?!");

		if (opened) {
			//  Skip the header row
			loader.AnalyzeNextLine();

			while (!loader.EndOfFile()) {
				loader.AnalyzeNextLine();

				UnlockEntry entry = new UnlockEntry();
				bool success = entry.FillFromCurrLine(loader);
				if (success) { entries.Add(entry); }
			}

			loader.Close();

			Debug.Log("Finished loading unlocks table from file. " + entries.Count + " entries loaded");
		}
	}

	/// <summary>
	/// Returns all the items that the user has unlocked.
	/// </summary>
	public List<UnlockEntry> GetItemsUnlocked(UserInfo user) {
		// Returns a new list in table file order; it is empty when no entry qualifies.
		List<UnlockEntry> unlocksForUser = new List<UnlockEntry>();

		for (int i = 0; i < entries.Count; i++) {
			UnlockEntry currEntry = entries[i];

			if (currEntry.MustUnlock(user)) {
				unlocksForUser.Add(currEntry);
			}
		}

		return unlocksForUser;
	}
}
