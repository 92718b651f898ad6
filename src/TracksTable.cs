using System.Collections.Generic;
using UnityEngine;

/// <summary>
///	Holds how many laps each track has. This will be useful later for AI vehicles (when racing against them) and human players (when multiplayer)
/// </summary>
public class TracksTable {
    public class TrackEntry {
	    public TrackEntry() { }

		/// <summary>
		/// Will fill the current entry of the class with the values present in the row.
		/// </summary>
		/// <param name="loader"></param>
	    public bool FillFromCurrLine(CSVLoader loader) {
		    // Rows with fewer than six columns are skipped by the caller; a row needs scene, name,
		    // image, laps and both time-trial times.
		    if (loader.NumNextLineTokens < 6) return false;

		    sceneName = loader.GetToken(0);
		    localizedName = loader.GetToken(1);
		    trackImage = loader.GetToken(2);

		    int lapsFromTable = loader.GetTokenAsInt(3);
		    // A lap count of zero or below, or one that fails to parse as a positive number, falls
		    // back to three laps.
		    numLapsRace = (lapsFromTable > 0) ? lapsFromTable : 3;

		    timeTrialBestTime = loader.GetTokenAsFloat(4);
		    timeTrialWorstTime = loader.GetTokenAsFloat(5);

			// Unlock state is never read from the file; it always starts locked and is set at
			// runtime.
			unlocked = false;

		    return true;
	    }

	    public override string ToString() {
		    return string.Format("[TrackEntry={0},{1},{2},{3},{4},{5},{6}]", sceneName, localizedName, trackImage, numLapsRace, timeTrialBestTime, timeTrialWorstTime, unlocked);
	    }

	    public int numLapsRace = 3;
		public string sceneName;

		public string localizedName;

		public string trackImage;
		public bool unlocked = false;

		public float timeTrialBestTime = 40f;
		public float timeTrialWorstTime = 60f;
    }

    public TracksTable() {
        table = new Dictionary<string, TrackEntry>();
        trackKeys = new List<string>();

        Load();
    }

    /// <summary>
    ///	If no track is found with the given name, null is returned.
    /// </summary>
    /// <param name="name">Track name, e.g. "test_track" (tracks are defined in the tracks database file). It's not case sensitive.</param>
    public TrackEntry this[string name] {
        get {
            // Keys are stored lowercased, so lookups ignore case, e.g. "Test_Track" finds
            // "test_track".
            string lower = name.ToLower();
            if (table.ContainsKey(lower)) {
                return table[lower];
            }
            return null;
        }
    }

    /// <summary>
    ///	Returns the scene names of all the tracks defined in the database.
    /// </summary>
    public List<string> TrackSceneNames {
        get {
            return trackKeys;
        }
    }

    private void Load() {
        CSVLoader loader = new CSVLoader();

        bool opened = loader.Open(DefaultFilename);

        DebugUtils.Assert(trackKeys.Count == 0 && table.Count == 0, "Do we want to 'reload' the database at any point?!");

        if (opened) {
            //  Skip the header row
            loader.AnalyzeNextLine();

            while (!loader.EndOfFile()) {
                loader.AnalyzeNextLine();

                TrackEntry entry = new TrackEntry();

                bool success = entry.FillFromCurrLine(loader);
                if (success) {
                    // The dictionary key is lowercased but the list keeps the original casing, so
                    // TrackSceneNames returns names as written in the file. Two scenes differing
                    // only by case make Add throw.
                    string trackKey = entry.sceneName.ToLower();
                    table.Add(trackKey, entry);
                    trackKeys.Add(entry.sceneName);
                }
            }

            loader.Close();

            Debug.Log("Finished loading tracks' table from file. " + table.Count + " tracks in database");
        }
    }

    /// <summary>
    /// Clears unlocks on every loaded entry; entries stay in the table.
    /// </summary>
    public void ResetUnlocks() {
        foreach (KeyValuePair<string, TrackEntry> pair in table) {
            pair.Value.unlocked = false;
        }
    }

    public const string DefaultFilename = "Database/tracks";

    private Dictionary<string, TrackEntry> table;
    private List<string> trackKeys;
}
