/*
 * Runs the online quick-race flow as a single persistent manager whose state machine moves from
 * NotOnline through searching, entering or creating a lobby to InsideLobby. Steam networking
 * callbacks and per-frame timeouts drive the transitions. StartQuickraceOnlineSearch subscribes to
 * the Steam events once and requests a lobby list. OnListOfLobbiesRetrieved then joins a lobby or
 * creates one, and OnLobbyEntered or OnLobbyCreated initialise the shared OnlineLobby. Each Update
 * drains incoming P2P packets into the lobby, ticks the lobby, then runs the current state's
 * handler. Static helpers frame outgoing messages as a type byte followed by a serialized body.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OnlineManager : DebugRenderObj
{
    /// <summary>
    /// Starting size of the receive buffer; HandlePendingMessages grows the buffer when a larger
    /// packet arrives, so this is not a limit on incoming size.
    /// </summary>
    public const int MaxMessageSize = 4096;

    /// <summary>
    /// Gates DebugRender; it is static, so it applies to whichever instance is active.
    /// </summary>
    public static bool DebugRenderEnabled;

    /// <summary>
    /// Set by the first Awake; any later manager destroys its own GameObject instead of replacing
    /// this one.
    /// </summary>
    private static OnlineManager instance = null;

    private bool steamEventsRegistered;

    /// <summary>
    /// Assigned only through the State setter, so every transition also resets timer.
    /// </summary>
    private OnlineState state;
    /// <summary>
    /// Seconds spent in the current state; the Update handlers add to it and compare it against the
    /// timeouts below.
    /// </summary>
    private float timer;

    /// <summary>
    /// Reused for every packet read so that no array is allocated per packet; it is replaced only
    /// when a packet is bigger than it.
    /// </summary>
    private byte [] messageBuffer = new byte[MaxMessageSize];

    private OnlineLobby lobby;

    /// <summary>
    /// Lobby IDs from the latest search that were not chosen; the chosen ID is removed from it.
    /// </summary>
    private List<ulong> availableLobbiesYetToTry;

    // how long to wait when searching for lobbies before giving up
    public float searchingForLobbiesTimeOut = 30.0f;

    // how long to wait when trying to join a lobby before giving up
    public float joiningLobbyTimeOut = 15.0f;

    // how long to wait before giving up on creating a lobby and cancelling the operation.
    public float creatingLobbyTimeOut = 20.0f;

    /// <summary>
    /// Raised with the state that was abandoned, both from CancelCurrentOperation and when a create
    /// or join callback reports failure.
    /// </summary>
    public event OnlineStateCancelledDelegate StateCancelledEvent;
    public event OnlineManagerDelegate LobbiesListFoundEvent;
    public event OnlineManagerDelegate PlayerJoinedLobbyEvent;
    public event OnlineManagerDelegate PlayerCreatedLobbyEvent;

    public static OnlineManager Instance { get { return instance; } }
    public OnlineState State {
        get {
            return state;
        }

        // Resetting timer here restarts the timeout for each new state.
        private set {
            state = value;
            timer = 0.0f;
        }
    }

    public OnlineLobby Lobby {
        get {
            return lobby;
        }
    }

    private void Awake()
    {
        // A duplicate manager destroys itself, so the first instance and its lobby survive.
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }

        instance = this;
        GameObject.DontDestroyOnLoad(gameObject);

        // The lobby object lives as long as the manager; it only becomes usable once Init gives it
        // a lobby ID.
        lobby = new OnlineLobby(this);
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        // Packets are routed before lobby.Update, so the lobby already has this frame's messages
        // when it updates.
        HandlePendingMessages();

        lobby.Update(dt);

        switch (state) {
        case OnlineState.NotOnline:
            UpdateNotOnline(dt);
            break;

        case OnlineState.SearchingLobbies:
            UpdateSearchingLobbies(dt);
            break;

        case OnlineState.EnteringLobby:
            UpdateEnteringLobby(dt);
            break;

        case OnlineState.CreatingLobby:
            UpdateCreatingLobby(dt);
            break;

        case OnlineState.InsideLobby:
            UpdateInsideLobby(dt);
            break;

        default:
            DebugUtils.Assert(false, "Unknown or invalid online state: " + state);
            break;
        };
    }

    private void FixedUpdate()
    {
        lobby.FixedUpdate();
    }

    public override void DebugRender()
    {
        if (DebugRenderEnabled) {
            lobby.DebugRender();
        }
    }

    /// <summary>
    /// Returns to NotOnline from any state and fires StateCancelledEvent with the previous state.
    /// Only InsideLobby leaves a Steam lobby here; for a pending create or join, the late callback
    /// sees the changed state and leaves the lobby itself if the operation succeeded. The timeout
    /// handlers also call this.
    /// </summary>
    public void CancelCurrentOperation()
    {
        // for the appropriate states leave the lobby
        switch (state) {
        case OnlineState.CreatingLobby: {
            break;
        }
        case OnlineState.EnteringLobby: {
            break;
        }
        case OnlineState.SearchingLobbies: {
            break;
        }
        case OnlineState.InsideLobby: {
            lobby.LeaveLobby();
            break;
        }
        }

        // Captured before the State setter overwrites it, so listeners learn which operation was
        // cancelled.
        OnlineState cancelledState = state;
        State = OnlineState.NotOnline;
            
        if (StateCancelledEvent != null) {
            StateCancelledEvent.Invoke(this, cancelledState);
        }
    }

    /// <summary>
    /// Returns silently when Steam is not initialised; the lobby list arrives later in
    /// OnListOfLobbiesRetrieved.
    /// </summary>
    public void StartQuickraceOnlineSearch()
    {
        if (SteamSDK.Instance == null || SteamSDK.Instance.API == null) {
            return;
        }

        // Subscription happens on the first search, and because the flag is never cleared it
        // happens only once per manager.
        if (!steamEventsRegistered) {
            RegisterSteamEvents();
        }
            
        DebugUtils.Assert(state == OnlineState.NotOnline, "You shouldn't be able to start a quick race but from the not-online state!");
        // The state is set before the request, so the list callback is accepted and the search
        // timeout starts from zero.
        State = OnlineState.SearchingLobbies;

        bool success = SteamSDK.Instance.API.Networking.RequestListOfAvailableLobbies();
        DebugUtils.Assert(success, "Error requestion list of available lobbies");
    }

    private void RegisterSteamEvents()
    {
        // Prevents duplicate subscriptions; without this check, each callback would run once per
        // registration.
        if (steamEventsRegistered) {
            return;
        }

        SteamNetworking steam = SteamSDK.Instance.API.Networking;
        steam.ListOfLobbiesRetrievedEvent += OnListOfLobbiesRetrieved;
        steam.LobbyCreatedEvent += OnLobbyCreated;
        steam.LobbyEnteredEvent += OnLobbyEntered;
        steam.LobbyDataUpdatedEvent += OnLobbyDataUpdated;

        steamEventsRegistered = true;
    }

    private void HandlePendingMessages()
    {
        uint size = 0;
        // Drains every queued packet this frame; size receives the length of the next packet.
        while (SteamNetworking.IsP2PPacketAvailable(ref size)) {
            // The buffer only grows: a 5000-byte packet replaces the 4096-byte buffer with a
            // 5000-byte one, which is kept for later reads.
            if (size > messageBuffer.Length) {
                messageBuffer = new byte[size];
            }

            ulong sender = 0;
            bool success = SteamNetworking.ReadP2PPacket(messageBuffer, (uint)messageBuffer.Length, ref size, ref sender);
            // Empty packets are skipped because HandleMessage reads byte 0 as the message type.
            if (success && size > 0) {
                HandleMessage(messageBuffer, size, sender);
            }
        }
    }

    /// <summary>
    /// Byte 0 is the type written by ConvertMessageToByteArray. The whole buffer, including that
    /// byte, goes to the lobby along with the received size. Messages that arrive while the lobby
    /// is not Valid are dropped.
    /// </summary>
    private void HandleMessage(byte [] buffer, uint size, ulong sender)
    {
        byte messageType = buffer[0];

        OnlineMessageType type = (OnlineMessageType)messageType;

        if (lobby.Valid) {
            lobby.HandleRecievedMessage(type, buffer, size, sender);
        }
        
    }

    private void UpdateNotOnline(float dt)
    {
       
    }

    /// <summary>
    /// Cancels on the first frame where timer strictly exceeds the limit; the entering and creating
    /// handlers below work the same way with their own limits.
    /// </summary>
    private void UpdateSearchingLobbies(float dt)
    {
        timer += dt;
        if (timer > searchingForLobbiesTimeOut) {
            CancelCurrentOperation();
            return;
        }
    }

    private void UpdateEnteringLobby(float dt)
    {
        timer += dt;
        if (timer > joiningLobbyTimeOut) {
            CancelCurrentOperation();
            return;
        }
    }

    private void UpdateCreatingLobby(float dt)
    {
        timer += dt;
        if (timer > creatingLobbyTimeOut) {
            CancelCurrentOperation();
            return;
        }
    }

    /// <summary>
    /// Being inside a lobby has no timeout; timer here only measures time spent in the lobby.
    /// </summary>
    private void UpdateInsideLobby(float dt)
    {
        timer += dt;
    }

    /// <summary>
    /// Builds the wire format: byte 0 holds the type and the serialized message follows it. For
    /// example, a 10-byte serialized body gives an 11-byte array, and a null message gives a
    /// one-byte array that holds only the type.
    /// </summary>
    internal static byte [] ConvertMessageToByteArray(OnlineMessageType type, ISerializable message)
    {
        byte [] buffer;
        if (message != null) {
            byte [] serializedBuffer;

            BinarySerializer serializer = new BinarySerializer();
            serializer.SaveToMemory(message, out serializedBuffer);

            buffer = new Byte[serializedBuffer.Length + 1];
            // Each byte is shifted by one to leave index 0 free for the type.
            for (int i = 0; i < serializedBuffer.Length; ++i) {
                buffer[i + 1] = serializedBuffer[i];
            }
        } else {
            buffer = new Byte[1];
        }

        buffer[0] = (byte)type;
        return buffer;
    }

    /// <summary>
    /// Sends with unreliable delivery.
    /// </summary>
    internal static bool SendMessage(byte [] message, ulong userId)
    {
        return SendMessage(message, userId, false);
    }

    internal static bool SendMessage(byte [] message, ulong userId, bool reliable)
    {
        uint size = (uint)message.Length;

        Logger.LogVerbose("Sending message. Size = " + size + ". Reliable = " + reliable);

        // Returns Steam's send result; the message must already be framed by
        // ConvertMessageToByteArray.
        return SteamNetworking.SendP2PPacket(userId, message, size, reliable);
    }

    /// <summary>
    /// Ignores a list that arrives after the search was cancelled or timed out. It picks the first
    /// lobby whose state is at most AcceptingNewPlayers and falls back to the first listed lobby if
    /// none qualifies. An empty list leads to creating a lobby instead. LobbiesListFoundEvent fires
    /// after the state change in either branch.
    /// </summary>
    private void OnListOfLobbiesRetrieved(SteamAPI api)
    {
        if (state != OnlineState.SearchingLobbies) {
            Logger.Log(LogChannels.Online, "Received list of lobbies but we're not looking for it any longer");
            return;
        }

        SteamNetworking networking = api.Networking;
        availableLobbiesYetToTry = networking.AvailableLobbies;

        Logger.Log(LogChannels.Online, "Received list of lobbies. " + availableLobbiesYetToTry.Count + " lobbies available");

        if (availableLobbiesYetToTry.Count > 0) {
            ulong lobbyIdToTry = 0;
            for (int i = 0; i < availableLobbiesYetToTry.Count; ++i) {
                int lobbyState = OnlineLobby.GetLobbyState(availableLobbiesYetToTry[i]);
                // Relies on the enum order: any lobby state numerically up to AcceptingNewPlayers
                // counts as joinable.
                if (lobbyState <= (int)OnlineLobbyState.AcceptingNewPlayers) {
                    lobbyIdToTry = availableLobbiesYetToTry[i];
                    availableLobbiesYetToTry.RemoveAt(i);
                    break;
                }
            }

            // Zero here means no lobby passed the state check.
            if (lobbyIdToTry == 0) {
                lobbyIdToTry = availableLobbiesYetToTry[0];
                availableLobbiesYetToTry.RemoveAt(0);
            }

            networking.JoinLobby(lobbyIdToTry);
            State = OnlineState.EnteringLobby;
        } else {
            networking.CreateLobby(8);
            State = OnlineState.CreatingLobby;
        }

        if (LobbiesListFoundEvent != null) {
            LobbiesListFoundEvent.Invoke(this);
        }

        return;
    }
       

    /// <summary>
    /// Accepted only while CreatingLobby; otherwise the operation was cancelled, so a late success
    /// is left at once. On success the shared lobby is initialised and the manager moves to
    /// InsideLobby. On failure it returns to NotOnline and reports CreatingLobby as cancelled.
    /// </summary>
    private void OnLobbyCreated(SteamNetworking networking, bool success, ulong lobbyId)
    {
        Logger.Log(LogChannels.Online, "Lobby created. Success = " + success + ", lobby ID = " + lobbyId);
        if (state != OnlineState.CreatingLobby) {
            if (success) {
                // if it did manage to create but we don't want to be part of it anymore leave the lobby
                networking.LeaveLobby(lobbyId);
            }
            return;
        }

        if (success) {
            lobby.Init(lobbyId);
            State = OnlineState.InsideLobby;

            if (PlayerCreatedLobbyEvent != null) {
                PlayerCreatedLobbyEvent.Invoke(this);
            }
        } else {
            State = OnlineState.NotOnline;

            if (StateCancelledEvent != null) {
                StateCancelledEvent.Invoke(this, OnlineState.CreatingLobby);
            }
        }
    }

    /// <summary>
    /// Same handling as OnLobbyCreated, but for joining: a late success is left, success moves to
    /// InsideLobby, and failure reports EnteringLobby as cancelled.
    /// </summary>
    private void OnLobbyEntered(SteamNetworking networking, bool success, ulong lobbyId)
    {
        Logger.Log(LogChannels.Online, "Lobby entered. Success = " + success + ", lobby ID = " + lobbyId);
        if (state != OnlineState.EnteringLobby) {
            if (success) {
                // if it did manage to enter but we don't want to be part of it anymore leave the lobby
                networking.LeaveLobby(lobbyId);
            }
            return;
        }

        if (success) {
            lobby.Init(lobbyId);
            State = OnlineState.InsideLobby;

            if (PlayerJoinedLobbyEvent != null) {
                PlayerJoinedLobbyEvent.Invoke(this);
            }
        } else {
            State = OnlineState.NotOnline;

            if (StateCancelledEvent != null) {
                StateCancelledEvent.Invoke(this, OnlineState.EnteringLobby);
            }
        }
    }

    /// <summary>
    /// Refreshes lobby info only when the update concerns the current lobby; the success flag is
    /// only logged.
    /// </summary>
    private void OnLobbyDataUpdated(SteamNetworking networking, bool success, ulong lobbyId)
    {
        Logger.Log(LogChannels.Online, "Lobby data for " + lobbyId + " updated " + (success ? "successfully" : "with errors"));
        if (lobby != null && lobby.LobbyId == lobbyId) {
            lobby.UpdateLobbyInfo();
        }
    }
}
