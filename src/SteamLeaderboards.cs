/*
 * Tracks one Steam leaderboard at a time through the native SteamWrapper library: its name,
 * whether it has been found, and a cached copy of its downloaded entries. If the requested board
 * and view are already cached, each Find method raises its event at once. Otherwise it resets that
 * state, asks the native side to find the board, and sets flags that tell OnLeaderboardFound
 * whether to then download scores around the user or among friends. Downloaded scores are copied
 * into the entries list for GetEntry. Score uploads need a board that has already been found.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Debug = UnityEngine.Debug;

public class SteamLeaderboards
{
	public event SteamAPIDelegate ErrorDownloadingLeaderboardEvent;
	public event SteamAPIDelegate LeaderboardFoundEvent;
	public event SteamAPIDelegate LeaderboardDownloadedEvent;
	public event SteamAPIDelegate ErrorUploadingScoreEvent;
	public event SteamAPIDelegate ScoreUploadedSuccessfullyEvent;

	/// <summary>
	/// A default instance, as GetEntry returns for a bad index, has a null name and zeros.
	/// </summary>
	public struct LeaderboardEntry
	{
		public string name;
		public int position;
		public int score;
		public int extraInfo;
	}

	/// <summary>
	/// Passed to the native side in Init and used as the list's starting capacity; the list itself
	/// can still grow past it.
	/// </summary>
	public const int MaxNumEntries = 19;

	public string LeaderboardName {
		get { return leaderboardName; }
	}

	/// <summary>
	/// Also requires a non-empty name, so the state left by a failed find never counts as
	/// available.
	/// </summary>
	public bool LeaderboardAvailable {
		get {
			return leaderboardAvailable && leaderboardName.Length > 0; 
		}
	}

	public int NumEntries {
		get { return entries.Count; }
	}

	public SteamLeaderboards(SteamAPI api)
	{
		this.api = api;
	}

	public void Init()
	{
		Steam_InitLeaderboards(MaxNumEntries);
	}

	public void ShutDown()
	{
		Steam_ShutDownLeaderboards();
	}

	/// <summary>
	/// Takes the cached path even when entries were downloaded for this board. Otherwise it clears
	/// the entries, turns off the follow-up download and leaves findFriendEntries as it was. On a
	/// failed request the name is emptied, so LeaderboardAvailable stays false.
	/// </summary>
	public bool FindLeaderboard(string name)
	{
		if (name == leaderboardName && leaderboardAvailable)
		{
			// If the leaderboard was already loaded, raise the event straight away
			if (LeaderboardFoundEvent != null)
			{
				LeaderboardFoundEvent(api);
			}
			return true;
		}
		

		leaderboardName = name;
		leaderboardAvailable = false;
		entries.Clear();
		downloadEntriesWhenLeaderboardFound = false;
		bool success =Steam_FindLeaderboard(name, leaderboardFoundCallback);
		if (!success)
		{
			leaderboardName = string.Empty;
		}

		return success;
	}
	
	public bool FindLeaderboardEntries(string name)
	{
		// The cache counts only when entries exist and were downloaded for the same view.
		// Switching between global and friend scores, or asking for a board with no entries,
		// always triggers a new download.
		if (name == leaderboardName && leaderboardAvailable && entries.Count > 0 && !findFriendEntries)
		{
			// If the leaderboard entries were already downloaded, raise the event straight away
			if (LeaderboardDownloadedEvent != null)
			{
				LeaderboardDownloadedEvent(api);
			}
			return true;
		}

		leaderboardName = name;
		leaderboardAvailable = false;
		entries.Clear();
		downloadEntriesWhenLeaderboardFound = true;
		findFriendEntries = false;
		bool success = Steam_FindLeaderboard(name, leaderboardFoundCallback);
		if (!success)
		{
			leaderboardName = string.Empty;
		}
		
		return success;
	}

	public bool FindLeaderboardFriendEntries(string name)
	{
		if (name == leaderboardName && leaderboardAvailable && entries.Count > 0 && findFriendEntries)
		{
			// If the leaderboard entries were already downloaded, raise the event straight away
			if (LeaderboardDownloadedEvent != null)
			{
				LeaderboardDownloadedEvent(api);
			}
			return true;
		}

		leaderboardName = name;
		leaderboardAvailable = false;
		entries.Clear();
		downloadEntriesWhenLeaderboardFound = true;
		findFriendEntries = true;
		bool success = Steam_FindLeaderboard(name, leaderboardFoundCallback);
		if (!success)
		{
			leaderboardName = string.Empty;
		}
		
		return success;
	}

	/// <summary>
	/// No name is passed, so the score goes to the board the native side last found; the outcome
	/// arrives through OnScoreUploaded.
	/// </summary>
	public bool UploadLeaderboardScore(int score, int extraInfo)
	{
		if (!LeaderboardAvailable)
		{
			return false;
		}

		bool success = Steam_UploadLeaderboardScoreWithInfo(score, extraInfo, scoreUploadedCallback);

		return success;
	}

	/// <summary>
	/// An index outside 0 to NumEntries - 1 gives a default entry instead of throwing.
	/// </summary>
	public LeaderboardEntry GetEntry(int index)
	{
		if (index >= 0 && index < entries.Count)
		{
			return entries[index];
		}
		
		return new LeaderboardEntry();		
	}

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_InitLeaderboards(int numEntries);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern void Steam_ShutDownLeaderboards();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_IsLeaderboardAvailable();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_FindLeaderboard(
		[MarshalAs(UnmanagedType.LPStr)] string leaderboardName,
		LeaderboardsCallback leaderboardFoundCallback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_UploadLeaderboardScore(int score,
		LeaderboardsCallback scoreUploadedCallback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_UploadLeaderboardScoreWithInfo(int score, int extraInfo,
		LeaderboardsCallback scoreUploadedCallback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_DownloadScoresAroundUser(
		LeaderboardsCallback scoresDownloadedCallback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_DownloadFriendsScores(
		LeaderboardsCallback scoresDownloadedCallback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern int Steam_GetLeaderboardNumEntries();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_GetLeaderboardEntry(int index,
			StringBuilder name, ref int position, ref int score);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_GetLeaderboardEntryWithInfo(int index,
			StringBuilder name, ref int position, ref int score, ref int extraInfo);

	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	private delegate void LeaderboardsCallback(bool success);

	/// <summary>
	/// Native code can only call static functions, so these handlers forward to the instance
	/// reached through SteamSDK.Instance.API.
	/// </summary>
	private static void OnLeaderboardFoundStatic(bool success)
	{
		SteamLeaderboards instance = SteamSDK.Instance.API.Leaderboards;
		instance.OnLeaderboardFound(success);
	}

	private static void OnScoreUploadedStatic(bool success)
	{
		SteamLeaderboards instance = SteamSDK.Instance.API.Leaderboards;
		instance.OnScoreUploaded(success);
	}

	private static void OnScoresDownloadedStatic(bool success)
	{
		SteamLeaderboards instance = SteamSDK.Instance.API.Leaderboards;
		instance.OnScoresDownloaded(success);
	}

	/// <summary>
	/// On success the board is marked available and LeaderboardFoundEvent is raised, even when
	/// starting the requested download fails. In that case the error event follows, so a subscriber
	/// can receive both. A failed find raises only the error event.
	/// </summary>
	private void OnLeaderboardFound(bool success)
	{
		bool operationSuccess = success;
		if (success)
		{
			if (downloadEntriesWhenLeaderboardFound)
			{
				if (!findFriendEntries)
				{
					operationSuccess = Steam_DownloadScoresAroundUser(scoresDownloadedCallback);
				}
				else
				{
					operationSuccess = Steam_DownloadFriendsScores(scoresDownloadedCallback);
				}
			}
			leaderboardAvailable = true;
			if (LeaderboardFoundEvent != null)
			{
				LeaderboardFoundEvent(api);
			}
		}
		if (!operationSuccess)
		{
			// either the leaderboard could not be found or the download initiation failed
			Logger.Log(LogChannels.Steam, "Error retrieving a leaderboard from Steam");
			if (ErrorDownloadingLeaderboardEvent != null)
			{
				ErrorDownloadingLeaderboardEvent(api);
			}
		}
	}

	private void OnScoreUploaded(bool success)
	{
		if (success)
		{
			Logger.Log(LogChannels.Steam, "Score uploaded successfully to Steam leaderboard");
			if (ScoreUploadedSuccessfullyEvent != null)
			{
				ScoreUploadedSuccessfullyEvent(api);
			}
		}
		else
		{
			Logger.Log(LogChannels.Steam, "Error uploading a score to a Steam leaderboard");
			if (ErrorUploadingScoreEvent != null)
			{
				ErrorUploadingScoreEvent(api);
			}
		}
	}

	/// <summary>
	/// Replaces the cache rather than appending to it. Each name is read into a fresh buffer with
	/// capacity 128. The preset locals are what gets stored for any value the call leaves
	/// unwritten.
	/// </summary>
	private void OnScoresDownloaded(bool success)
	{
		if (success)
		{
			entries.Clear();

			int numEntries = Steam_GetLeaderboardNumEntries();
			for (int i = 0; i < numEntries; ++i)
			{
				StringBuilder buf = new StringBuilder(128);
				int position = -1;
				int score = 3600000;
				int extraInfo = -1;
				bool entryOk = Steam_GetLeaderboardEntryWithInfo(i, buf, ref position, ref score, ref extraInfo);
				LeaderboardEntry entry;
				entry = new LeaderboardEntry();
				entry.name = buf.ToString();
				entry.position = position;
				entry.score = score;
				entry.extraInfo = extraInfo;
				// The entry is added even when the read failed, so list index i always matches
				// native index i.
				entries.Add(entry);

				if (!entryOk)
				{
					Debug.LogWarning("Error retrieving entry " + i + " from the leaderboard");
				}
			}
			// Raised once, after the whole list is filled.
			if (LeaderboardDownloadedEvent != null)
			{
				LeaderboardDownloadedEvent(api);
			}
		}
		else
		{
			Logger.Log(LogChannels.Steam, "Error retrieving entries for a leaderboard from Steam");
			if (ErrorDownloadingLeaderboardEvent != null)
			{
				ErrorDownloadingLeaderboardEvent(api);
			}
		}
	}

	private SteamAPI api;
	private bool leaderboardAvailable;
	private string leaderboardName = string.Empty;
	/// <summary>
	/// Cached entries of the current board; cleared whenever a new find starts and refilled by
	/// OnScoresDownloaded.
	/// </summary>
	private List<LeaderboardEntry> entries = new List<LeaderboardEntry>(MaxNumEntries);
	/// <summary>
	/// Set by the Find methods and read in OnLeaderboardFound to decide whether to download scores,
	/// and from which view.
	/// </summary>
	private bool downloadEntriesWhenLeaderboardFound;
	private bool findFriendEntries;
	/// <summary>
	/// Static so the delegates stay reachable while the native side holds their pointers.
	/// </summary>
	private static readonly LeaderboardsCallback leaderboardFoundCallback = OnLeaderboardFoundStatic;
	private static readonly LeaderboardsCallback scoreUploadedCallback = OnScoreUploadedStatic;
	private static readonly LeaderboardsCallback scoresDownloadedCallback = OnScoresDownloadedStatic;
}
