/*
 * Owns the lifetime of the Steam SDK session through native calls into steam_api and SteamWrapper,
 * and exposes the user's identity, stats and achievements. Init starts the SDK, reads the user's
 * id and name, and requests stats. It then initializes the leaderboard, cloud storage and
 * networking helpers built in the constructor. ShutDown tears those helpers down before closing
 * the SDK. Stats requests and stores complete later: native code calls the static handlers, which
 * find the live instance through SteamSDK.Instance.API and raise the matching events, and Update
 * has to be called regularly for those callbacks to be delivered.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class SteamAPI
{
	/// <summary>
	/// Raised with this instance once the stats request made in Init completes, whether or not it
	/// succeeded; StatsReceived holds the outcome.
	/// </summary>
	public event SteamAPIDelegate StatsReceivedEvent;
	/// <summary>
	/// Raised after a StoreStats request completes, on success or failure alike; the outcome only
	/// goes to the log.
	/// </summary>
	public event SteamAPIDelegate StatsStoredEvent;
	public event SteamAPIDelegate AchievementStoredEvent;

	/// <summary>
	/// Init casts the chosen member to int for the native call, so these numeric values are what
	/// the native side receives.
	/// </summary>
	public enum ENotificationPosition
	{
		TopLeft = 0,
		TopRight,
		BottomLeft,
		BottomRight
	}

	public bool Initialized {
		get { return initialized; }
	}

	/// <summary>
	/// False until the stats callback reports success, and set back to false if a later callback
	/// reports failure.
	/// </summary>
	public bool StatsReceived {
		get { return statsReceived; }
	}

	public ulong SteamId {
		get { return steamId; }
	}

	public string UserName {
		get { return userName; }
	}

	/// <summary>
	/// These three helpers are created in the constructor and set to null by ShutDown, so they read
	/// null afterwards.
	/// </summary>
	public SteamLeaderboards Leaderboards {
		get { return leaderboards; }
	}

	public SteamCloudStorage CloudStorage {
		get { return cloudStorage; }
	}

	public SteamNetworking Networking {
		get { return networking; }
	}

	public SteamAPI()
	{
		leaderboards = new SteamLeaderboards(this);
		cloudStorage = new SteamCloudStorage(this);
		networking = new SteamNetworking(this);
	}

	/// <summary>
	/// Returns false if SteamAPI_Init fails, with the helpers left uninitialized. Otherwise it
	/// returns the result of the stats request, and the three helpers are initialized either way.
	/// </summary>
	public bool Init(uint appId)
	{
		SteamAPI_RestartAppIfNecessary(appId);
	
		initialized = SteamAPI_Init();
		if (!initialized)
		{
			Debug.LogWarning("Error initializing the Steam API!");
			return false;
		}

		steamId = SteamWrapper_GetSteamId();
		IntPtr nameBuf = SteamWrapper_GetSteamUserName();
		// PtrToStringAnsi copies the native ANSI string into a managed string; a null pointer
		// gives null rather than the empty default.
		userName = Marshal.PtrToStringAnsi(nameBuf);
		Logger.Log(LogChannels.Steam, "Correctly initialized Steam SDK. User Name = " + userName + ", Steam ID = " + steamId);

		Steam_SetOverlayNotificationPosition((int)ENotificationPosition.TopRight);

		// Overwrites the flag from SteamAPI_Init, so Initialized reports false when only the stats
		// request fails even though the SDK itself is running.
		initialized = Steam_InitStatsAndAchievements(statsReceivedCallback);
		
		leaderboards.Init();
		cloudStorage.Init();
		networking.Init();
		
		return initialized;
	}

	/// <summary>
	/// The helpers and the stats are shut down before SteamAPI_Shutdown, so their native teardown
	/// runs while the SDK is still open.
	/// </summary>
	public void ShutDown()
	{
		leaderboards.ShutDown();
		leaderboards = null;
		
		cloudStorage.ShutDown();
		cloudStorage = null;
		
		networking.ShutDown();
		networking = null;
		
		Steam_ShutDownStatsAndAchivements();
		
		SteamAPI_Shutdown();
	}

	/// <summary>
	/// Static, so it needs no instance; the native ANSI name is copied into a managed string.
	/// </summary>
	public static string GetSteamUserName(ulong userId)
	{
		IntPtr nameBuf = Steam_GetUserName(userId);
		string name = Marshal.PtrToStringAnsi(nameBuf);
		return name;
	}

	/// <summary>
	/// Only starts the store; the results arrive later through the stats-stored and
	/// achievement-stored handlers, which raise StatsStoredEvent and AchievementStoredEvent.
	/// </summary>
	public bool StoreStats()
	{
		return Steam_StoreStats(statsStoredCallback, achievementStoredCallback);
	}

	public int GetStatInt(string name)
	{
		return Steam_GetUserStatInt(name);
	}

	public float GetStatFloat(string name)
	{
		return Steam_GetUserStatFloat(name);
	}

	/// <summary>
	/// Setters and achievement changes alter the SDK's local copy; StoreStats is what sends them
	/// on.
	/// </summary>
	public bool SetStatInt(string name, int val)
	{
		return Steam_SetUserStatInt(name, val);
	}

	public bool SetStatFloat(string name, float val)
	{
		return Steam_SetUserStatFloat(name, val);
	}

	/// <summary>
	/// The bool return reports whether the lookup worked; the unlock state itself comes back
	/// through unlocked.
	/// </summary>
	public bool GetAchievement(string name, ref bool unlocked)
	{
		return Steam_GetAchievement(name, ref unlocked);
	}

	public bool UnlockAchievement(string name)
	{
		return Steam_UnlockAchievement(name);
	}

	public bool ClearAchievement(string name)
	{
		return Steam_ClearAchievement(name);
	}

	/// <summary>
	/// Steam delivers pending callbacks, including the ones behind this class's events, from inside
	/// SteamAPI_RunCallbacks, so those events run on the thread that calls Update.
	/// </summary>
	public void Update()
	{
		SteamAPI_RunCallbacks();
	}

	[DllImport("steam_api", CallingConvention=CallingConvention.StdCall)]
	private static extern bool SteamAPI_Init();
	
	[DllImport("steam_api", CallingConvention=CallingConvention.StdCall)]
	private static extern void SteamAPI_Shutdown();
	
	[DllImport("steam_api", CallingConvention=CallingConvention.StdCall)]
	private static extern bool SteamAPI_IsSteamRunning();
	
	[DllImport("steam_api", CallingConvention=CallingConvention.StdCall)]
	private static extern void SteamAPI_RunCallbacks();

	[DllImport("steam_api", CallingConvention=CallingConvention.StdCall)]
	private static extern bool SteamAPI_RestartAppIfNecessary(uint ownAppId);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern ulong SteamWrapper_GetSteamId();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr SteamWrapper_GetSteamUserName();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern IntPtr Steam_GetUserName(ulong userId);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	public static extern bool Steam_IsOverlayEnabled();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	public static extern bool Steam_SetOverlayNotificationPosition(int notificationPosition);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	public static extern bool Steam_ActivateGameOverlay([MarshalAs(UnmanagedType.LPStr)] string dialog);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	public static extern bool Steam_ActivateGameOverlayToWebPage([MarshalAs(UnmanagedType.LPStr)] string url);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_InitStatsAndAchievements(UserStatsCallback statsReceivedCallback);
	
	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern void Steam_ShutDownStatsAndAchivements();

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern int Steam_GetUserStatInt([MarshalAs(UnmanagedType.LPStr)] string name);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern float Steam_GetUserStatFloat([MarshalAs(UnmanagedType.LPStr)] string name);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_SetUserStatInt([MarshalAs(UnmanagedType.LPStr)] string name, int val);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_SetUserStatFloat([MarshalAs(UnmanagedType.LPStr)] string name, float val);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_StoreStats(UserStatsCallback statsStoredCallback, UserStatsCallback achievementReceivedCallback);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_GetAchievement([MarshalAs(UnmanagedType.LPStr)] string name, ref bool unlocked);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_UnlockAchievement([MarshalAs(UnmanagedType.LPStr)] string name);

	[DllImport("SteamWrapper", CallingConvention=CallingConvention.StdCall)]
	private static extern bool Steam_ClearAchievement([MarshalAs(UnmanagedType.LPStr)] string name);

	/// <summary>
	/// Native code can only call static functions here, so each static handler looks up the
	/// instance through SteamSDK.Instance.API and forwards to it.
	/// </summary>
	private static void OnStatsReceivedStatic(bool resultsok)
	{
		SteamAPI instance = SteamSDK.Instance.API;
		instance.OnStatsReceived(resultsok);
	}

	private static void OnStatsStoredStatic(bool resultsOk)
	{
		SteamAPI instance = SteamSDK.Instance.API;
		instance.OnStatsStored(resultsOk);
	}

	private static void OnAchievementStoredStatic(bool resultsOk)
	{
		SteamAPI instance = SteamSDK.Instance.API;
		instance.OnAchievementStored(resultsOk);
	}

	private void OnStatsReceived(bool resultsOk)
	{
		statsReceived = resultsOk;

		if (StatsReceivedEvent != null)
		{
			StatsReceivedEvent(this);
		}
	}

	private void OnStatsStored(bool resultsOk)
	{
		Logger.Log(LogChannels.Steam, "Stats stored. Success = " + resultsOk);
		if (StatsStoredEvent != null)
		{
			StatsStoredEvent(this);
		}
	}
	
	private void OnAchievementStored(bool resultsOk)
	{
		Logger.Log(LogChannels.Steam, "Achievement stored. Success = " + resultsOk);
		if (AchievementStoredEvent != null)
		{
			AchievementStoredEvent(this);
		}
	}
	
	/// <summary>
	/// StdCall has to match how the native side invokes the function pointer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate void UserStatsCallback(bool resultsOk);

	/// <summary>
	/// Static readonly fields keep these delegates reachable while the native side may hold their
	/// function pointers; a delegate created per call could be collected before its callback fires.
	/// </summary>
	private static readonly UserStatsCallback statsReceivedCallback = OnStatsReceivedStatic;
	private static readonly UserStatsCallback statsStoredCallback = OnStatsStoredStatic;
	private static readonly UserStatsCallback achievementStoredCallback = OnAchievementStoredStatic;

	/// <summary>
	/// Holds the result of SteamAPI_Init, then Init replaces it with the stats request result.
	/// </summary>
	private bool initialized;
	private bool statsReceived;
	private ulong steamId;
	/// <summary>
	/// Empty until Init reads the name.
	/// </summary>
	private string userName = string.Empty;

	private SteamLeaderboards leaderboards;
	private SteamCloudStorage cloudStorage;
	private SteamNetworking networking;
}
