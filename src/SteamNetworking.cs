/*
 * Wraps the native SteamWrapper library's lobby and peer-to-peer calls for managed code. Native
 * completion callbacks are held in static readonly delegate fields, which keeps them from being
 * garbage-collected while native code may hold their pointers. Each static handler finds the
 * networking object through SteamSDK.Instance.API.Networking and forwards to an instance method
 * that raises a C# event. Init registers the lobby-data callback, so it has to run before lobby
 * updates can reach LobbyDataUpdatedEvent. RequestListOfAvailableLobbies empties the cached id
 * list, and the retrieval handler refills it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

/// <summary>
/// Event signature carrying the sending SteamNetworking, a success flag and the lobby id.
/// </summary>
public delegate void SteamLobbyDelegate(SteamNetworking networking, bool success, UInt64 lobbyId);

public class SteamNetworking
{
	/// <summary>
	/// Raised with the owning SteamAPI rather than this object, after AvailableLobbies has been
	/// refilled.
	/// </summary>
	public event SteamAPIDelegate ListOfLobbiesRetrievedEvent;
	/// <summary>
	/// Fires for native lobby-data changes once Init has registered the callback.
	/// </summary>
	public event SteamLobbyDelegate LobbyDataUpdatedEvent;
	public event SteamLobbyDelegate LobbyCreatedEvent;
	public event SteamLobbyDelegate LobbyEnteredEvent;
	
	/// <summary>
	/// Used only as the argument passed to ListOfLobbiesRetrievedEvent.
	/// </summary>
	private SteamAPI api;
	
	/// <summary>
	/// Each field is bound once, at type initialization, to a static handler, so the same delegate
	/// is handed to native code on every request.
	/// </summary>
	private static readonly LobbyDataUpdatedCallback lobbyDataUpdatedCallback = OnLobbyDataUpdatedStatic;
	private static readonly MatchmakingCallback listOfLobbiesRetrievedCallback = OnListOfLobbiesRetrievedStatic;
	private static readonly LobbyCreatedOrJoinedCallback lobbyCreatedCallback = OnLobbyCreatedStatic;
	private static readonly LobbyCreatedOrJoinedCallback lobbyEnteredCallback = OnLobbyEnteredStatic;
	
	/// <summary>
	/// Set from the native result by Init and cleared by ShutDown.
	/// </summary>
	private bool initialized;
	public bool Initialized {
		get { return initialized; }
	}
	
	/// <summary>
	/// Lobby ids from the latest listing. It is cleared when a new request starts, so it stays
	/// empty until the reply arrives. The property returns this same list, not a copy.
	/// </summary>
	private List<UInt64> availableLobbies = new List<UInt64>();
	public List<UInt64> AvailableLobbies {
		get { return availableLobbies; }
	}
	
	/// <summary>
	/// Internal, so only this assembly can construct it; it stores the SteamAPI passed in.
	/// </summary>
	internal SteamNetworking(SteamAPI api)
	{
		this.api = api;
	}
	
	/// <summary>
	/// Once Init has succeeded, a repeat call returns true without calling native code. A failed
	/// native init leaves initialized false, so a later call tries again, and the lobby-update
	/// callback is registered even in that failed case.
	/// </summary>
	internal bool Init()
	{
		if(initialized) {
			return true;
		}
		
		initialized = Steam_InitMatchmakingAndOnline();
		
		Steam_SetLobbyUpdateCallback(lobbyDataUpdatedCallback);
		
		return initialized;
	}
	
	/// <summary>
	/// Calls native shutdown even if Init never succeeded, then clears the flag so a later Init
	/// runs the native setup again.
	/// </summary>
	internal void ShutDown()
	{
		Steam_ShutDownMatchmakingAndOnline();
		initialized = false;
	}
	
	/// <summary>
	/// Clears the cached ids before asking, so old lobbies never mix with the new reply. The return
	/// value is the native call's result; the ids arrive later through OnListOfLobbiesRetrieved.
	/// </summary>
	public bool RequestListOfAvailableLobbies()
	{
		availableLobbies.Clear();
		return Steam_RequestListLobbies(listOfLobbiesRetrievedCallback);
	}
	
	/// <summary>
	/// maxPlayers is passed on unchanged; the outcome reaches LobbyCreatedEvent through
	/// OnLobbyCreatedStatic.
	/// </summary>
	public bool CreateLobby(int maxPlayers)
	{
		return Steam_CreateLobby(maxPlayers, lobbyCreatedCallback);
	}
	
	/// <summary>
	/// Joining completes later, through OnLobbyEnteredStatic, which raises LobbyEnteredEvent.
	/// </summary>
	public bool JoinLobby(UInt64 lobbyId)
	{
		return Steam_JoinLobby(lobbyId, lobbyEnteredCallback);
	}
	
	/// <summary>
	/// Copies the native ANSI string into a managed string; a null pointer from native code gives
	/// null.
	/// </summary>
	public string GetLobbyData(UInt64 lobbyId, string key)
	{
		IntPtr result = Steam_GetLobbyData(lobbyId, key);
		
		string stringResult = Marshal.PtrToStringAnsi(result);
		
		return stringResult;
	}
	
	public bool SetLobbyData(UInt64 lobbyId, string key, string val)
	{
		return Steam_SetLobbyData(lobbyId, key, val);
	}
	
	public bool DeleteLobbyData(UInt64 lobbyId, string key)
	{
		return Steam_DeleteLobbyData(lobbyId, key);
	}
	
	/// <summary>
	/// Same conversion as GetLobbyData, for one member's value under key.
	/// </summary>
	public string GetLobbyMemberData(UInt64 lobbyId, UInt64 memberId, string key)
	{
		IntPtr result = Steam_GetLobbyMemberData(lobbyId, memberId, key);
		
		string stringResult = Marshal.PtrToStringAnsi(result);
		
		return stringResult;
	}
			
	/// <summary>
	/// Writes a value for the local user only; this class offers no way to set another member's
	/// data.
	/// </summary>
	public bool SetLobbyMemberDataForLocalUser(UInt64 lobbyId, string key, string val)
	{
		return Steam_SetLobbyDataForLocalUser(lobbyId, key, val);
	}
		
	public void LeaveLobby(UInt64 lobbyId)
	{
		Steam_LeaveLobby(lobbyId);
	}
	
	public int GetNumLobbyMembers(UInt64 lobbyId)
	{
		return Steam_GetNumLobbyMembers(lobbyId);
	}
	
	/// <summary>
	/// A member id of zero means no member at that index; the name then becomes empty and the
	/// method returns false, otherwise the name comes from SteamAPI.GetSteamUserName.
	/// </summary>
	public bool GetLobbyMemberInfo(UInt64 lobbyId, int index, ref UInt64 memberId, ref string name)
	{
		memberId = Steam_GetLobbyMemberByIndex(lobbyId, index);
		if(memberId != 0) {
			name = SteamAPI.GetSteamUserName(memberId);
		}
		else {
			name = string.Empty;
		}
		
		return memberId != 0;
	}
	
	public UInt64 GetLobbyOwner(UInt64 lobbyId)
	{
		return Steam_GetLobbyOwner(lobbyId);
	}
	
	/// <summary>
	/// The static peer-to-peer methods below do not check initialized and pass their arguments
	/// straight to native code.
	/// </summary>
	public static bool AllowP2PPacketRelay(bool allow)
	{
		return Steam_AllowP2PPacketRelay(allow);
	}
	
	public static bool SendP2PPacket(UInt64 steamIdRemote, byte[] packet, UInt32 packetSize, bool useReliable)
	{
		return Steam_SendP2PPacket(steamIdRemote, packet, packetSize, useReliable);
	}
	
	/// <summary>
	/// Fills packetSize with the size of the waiting packet, so a buffer can be sized before
	/// ReadP2PPacket is called.
	/// </summary>
	public static bool IsP2PPacketAvailable(ref UInt32 packetSize)
	{
		return Steam_IsP2PPacketAvailable(ref packetSize);
	}
	
	/// <summary>
	/// On return, messageSize and remoteSteamId hold the length read and the sender's id.
	/// </summary>
	public static bool ReadP2PPacket(byte[] buffer, UInt32 bufferSize, ref UInt32 messageSize, ref UInt64 remoteSteamId)
	{
		return Steam_ReadP2PPacket(buffer, bufferSize, ref messageSize, ref remoteSteamId);
	}
	
	public static bool CloseP2PSessionWithUser(UInt64 remoteSteamId)
	{
		return Steam_CloseP2PSessionWithUser(remoteSteamId);
	}
	
	
	/// <summary>
	/// Cdecl lets native code call these delegates with the C calling convention.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate bool AcceptP2PConnectionCallback(UInt64 userId);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void MatchmakingCallback(bool success);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void LobbyCreatedOrJoinedCallback(bool success, UInt64 lobbyId);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void LobbyDataUpdatedCallback(bool success, UInt64 lobbyId, UInt64 memberId);

	/// <summary>
	/// Native entry points are private, so callers reach the library only through this class.
	/// </summary>
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_InitMatchmakingAndOnline();

	[DllImport ("SteamWrapper")]
	private static extern void Steam_ShutDownMatchmakingAndOnline();

	[DllImport ("SteamWrapper")]
	private static extern bool Steam_RequestListLobbies(MatchmakingCallback lobbiesFoundCallback);

	/// <summary>
	/// Read by OnListOfLobbiesRetrieved together with Steam_GetLobbyIdByIndex to copy the listing.
	/// </summary>
	[DllImport ("SteamWrapper")]
	private static extern int Steam_GetNumLobbies();
	
	[DllImport ("SteamWrapper")]
	private static extern UInt64 Steam_GetLobbyIdByIndex(int index);

	[DllImport ("SteamWrapper")]
	private static extern bool Steam_CreateLobby(int maxMembers, LobbyCreatedOrJoinedCallback lobbyCreatedCallback);

	[DllImport ("SteamWrapper")]
	private static extern bool Steam_JoinLobby(UInt64 lobbyId, LobbyCreatedOrJoinedCallback lobbyJoinedCallback);
	
	[DllImport ("SteamWrapper")]
	private static extern int Steam_GetNumLobbyMembers(UInt64 lobbyId);

	[DllImport ("SteamWrapper")]
	private static extern UInt64 Steam_GetLobbyMemberByIndex(UInt64 lobbyId, int index);
	
	[DllImport ("SteamWrapper")]
	private static extern UInt64 Steam_GetLobbyOwner(UInt64 lobbyId);
	
	[DllImport ("SteamWrapper")]
	private static extern IntPtr Steam_GetLobbyData(UInt64 lobbyId, String key);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_SetLobbyData(UInt64 lobbyId, String key, String val);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_DeleteLobbyData(UInt64 lobbyId, String key);
	
	[DllImport ("SteamWrapper")]
	private static extern void Steam_LeaveLobby(UInt64 lobbyId);

	[DllImport ("SteamWrapper")]
	private static extern IntPtr Steam_GetLobbyMemberData(UInt64 lobbyId, UInt64 memberId, String key);

	[DllImport ("SteamWrapper")]
	private static extern bool Steam_SetLobbyDataForLocalUser(UInt64 lobbyId, String key, String val);

	[DllImport ("SteamWrapper")]
	private static extern void Steam_SetLobbyUpdateCallback(LobbyDataUpdatedCallback lobbyDataUpdatedCallback);
	
	[DllImport ("SteamWrapper")]
	private static extern void Steam_SetAcceptConnectionCallback(AcceptP2PConnectionCallback connectionRequestCallback);
	
	[DllImport ("SteamWrapper")]
	private static extern void Steam_SetConnectionFailedCallback(AcceptP2PConnectionCallback connectionFailureCallback);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_AllowP2PPacketRelay(bool allow);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_SendP2PPacket(UInt64 steamIdRemote, byte[] packet, UInt32 packetSize, bool useReliable);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_IsP2PPacketAvailable(ref UInt32 packetSize);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_ReadP2PPacket(byte[] buffer, UInt32 bufferSize, ref UInt32 messageSize, ref UInt64 remoteSteamId);
	
	[DllImport ("SteamWrapper")]
	private static extern bool Steam_CloseP2PSessionWithUser(UInt64 remoteSteamId);


	/// <summary>
	/// Resolves the instance through SteamSDK on every call, so it reaches whichever networking
	/// object SteamSDK holds at that moment.
	/// </summary>
	public static void OnListOfLobbiesRetrievedStatic(bool success)
	{
		SteamNetworking network = SteamSDK.Instance.API.Networking;
		network.OnListOfLobbiesRetrieved(success);
	}
	
	public static void OnLobbyCreatedStatic(bool success, UInt64 lobbyId)
	{
		SteamNetworking network = SteamSDK.Instance.API.Networking;
		network.OnLobbyCreated(success, lobbyId);
	}
	
	public static void OnLobbyEnteredStatic(bool success, UInt64 lobbyId)
	{
		SteamNetworking network = SteamSDK.Instance.API.Networking;
		network.OnLobbyEntered(success, lobbyId);
	}
		
	/// <summary>
	/// memberId reaches the instance method, but subscribers never receive it.
	/// </summary>
	public static void OnLobbyDataUpdatedStatic(bool success, UInt64 lobbyId, UInt64 memberId)
	{
		SteamNetworking network = SteamSDK.Instance.API.Networking;
		network.OnLobbyDataUpdated(success, lobbyId, memberId);
	}
	
	/// <summary>
	/// Rebuilds the list whatever the value of success; for example, a native count of 3 adds the
	/// ids at indices 0, 1 and 2 in that order, and only then raises the event.
	/// </summary>
	public void OnListOfLobbiesRetrieved(bool success)
	{
		availableLobbies.Clear();
		
		int count = Steam_GetNumLobbies();
		for(int i=0; i<count; i++) {
			UInt64 lobbyId = Steam_GetLobbyIdByIndex(i);
			availableLobbies.Add(lobbyId);
		}
		
		if(ListOfLobbiesRetrievedEvent!=null) {
			ListOfLobbiesRetrievedEvent(api);
		}
	}
	
	
	/// <summary>
	/// Sends success and the lobby id on to subscribers, with this object as sender; nothing is
	/// cached here.
	/// </summary>
	public void OnLobbyCreated(bool success, UInt64 lobbyId)
	{
		if(LobbyCreatedEvent != null) {
			LobbyCreatedEvent(this, success, lobbyId);
		}
	}
	
	public void OnLobbyEntered(bool success, UInt64 lobbyId)
	{
		if(LobbyEnteredEvent != null) {
			LobbyEnteredEvent(this, success, lobbyId);
		}
	}
	
	/// <summary>
	/// Only the lobby id reaches subscribers, because SteamLobbyDelegate has no member parameter.
	/// </summary>
	public void OnLobbyDataUpdated(bool success, UInt64 lobbyId, UInt64 memberId)
	{
		if(LobbyDataUpdatedEvent != null) {
			LobbyDataUpdatedEvent(this, success, lobbyId);
		}
	}
}
