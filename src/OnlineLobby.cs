#define DEBUG

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-lobby state machine shared by host and clients. The host drives transitions and publishes
/// its state as the "State" lobby value; clients only ever move forward when that published value
/// is ahead of their own state.
/// </summary>
public class OnlineLobby
{
    public const float TimeToWaitForConfirmationMsg = 5.0f;
    public const float LobbyAcceptNewPlayersTime = 60.0f;
    // If, after the race starts, the game lasts for more than this time in seconds, we'll close it
    // to make sure we don't have a broken lobby.
    public const float MaxGameplayTime = 300.0f;

    private ulong playerSteamId;
    private OnlineManager onlineManager;
    private ulong lobbyId;
    private OnlineLobbyState state;
    private float timer;
    
    private System.Random random;

    internal List<OnlinePlayerInfo> players = new List<OnlinePlayerInfo>(8);
    private List<KeyValuePair<ulong, bool>> confirmedPlayers = new List<KeyValuePair<ulong, bool>>(8);

    private string track = string.Empty;

    private float periodicTimer;

    private OnlineRaceController raceController;
    // Is NULL until we actually start synching the race.
    internal OnlinePlayerState[] playersState;

    private bool playerInRace;    // if this is false, it means we're just spectating.

    // This timer is used to check if the host recieved our configuration message. If it doesn't,
    // we keep sending them until we're sure the host is ready.
    private float confirmationTimer;

    private RaceManager raceManager;

	/* Constructor +++++++++++++++++++++++++++++++++++++++++++++++++++++ */
	public OnlineLobby(OnlineManager onlineMgr)
    {
        onlineManager = onlineMgr;

        raceController = new OnlineRaceController(this);

        int seed = (int)System.DateTime.Now.ToBinary();
        random = new System.Random(seed);
    }

	/* Events +++++++++++++++++++++++++++++++++++++++++++++++++++++ */	
    public delegate void OnlineLobbyDelegate(OnlineLobby lobby);
    public event OnlineLobbyDelegate LobbyUpdatedEvent;
    public event OnlineLobbyDelegate LobbyStateChangedEvent;
    
    /* Properties +++++++++++++++++++++++++++++++++++++++++++++++++++++ */
    public bool Valid { get { return lobbyId != 0; } }
    internal ulong LobbyId { get { return lobbyId; } }
    public ulong PlayerSteamId { get { return playerSteamId; } }
    public OnlineLobbyState State { get { return state; } }
    public float Timer { get { return timer; } }
    public List<OnlinePlayerInfo> Players { get { return players; } }
    public string Track { get { return track; } }

    public bool PlayerInRace { get { return playerInRace; } } 
        
    /* Public +++++++++++++++++++++++++++++++++++++++++++++++++++++ */
    public void Init(ulong lobbyId)
    {
        // We can only have a lobby if this user is logged on to steam!
        DebugUtils.Assert(SteamSDK.Instance != null &&
                          SteamSDK.Instance.API != null, 
                          "You can't have a lobby if there's no Steam support!");

        if (lobbyId != 0)
        {
            // The incoming id is tested here, not the stored one. LeaveLobby then leaves the
            // currently stored lobby, and returns early if there isn't one.
            LeaveLobby();
        }

        this.lobbyId = lobbyId;
        this.playerSteamId = SteamSDK.Instance.API.SteamId;

        playerInRace = false;
                
        // The published state is read before ChangeState runs. A missing or non-numeric value
        // becomes SelectingNewTrack, so joining a fresh lobby starts at track selection.
        int lobbyStatus = GetLobbyState(lobbyId);
        // If we already entered the Final Countdown or further, then another user set us to that state,
        // but that doesn't mean we too accepted to enter that countdown. So we're not playing.
        if(lobbyStatus > (int)OnlineLobbyState.AcceptingNewPlayers)
        {
            // PlayerNotInRace only moves back to SelectingNewTrack once the host publishes
            // SelectingNewTrack or AcceptingNewPlayers, so a late joiner waits until the next
            // round.
            lobbyStatus = (int)OnlineLobbyState.PlayerNotInRace;
        }

        ChangeState((OnlineLobbyState)lobbyStatus);

        // Stale confirmations and race states from an earlier lobby must not leak in.
        // GetPlayerState and HandlePlayerFinishedLoading treat a null playersState as "not
        // synching yet".
        confirmedPlayers.Clear();
        playersState = null;

        // This must run after lobbyId is set, because the member list is read from that lobby.
        UpdateLobbyInfo();
    }

    public void LeaveLobby()
    {
        if (lobbyId == 0)
        {
            // This could happen if we failed to connect to a lobby for some reason.
            return;
        }

        SteamNetworking networking = SteamSDK.Instance.API.Networking;
        networking.LeaveLobby(lobbyId);

        // Zeroing the id makes Valid false, so Update does nothing until Init is called again.
        lobbyId = 0;

        players.Clear();
    }

    public void Update(float dt)
    {
        if (!Valid)
        {
            return;
        }

        UpdateState(dt);
        
        // This runs every frame, even outside a race. The controller's own Init and ShutDown calls
        // bracket the race states.
        raceController.Update(dt);

        OnlinePlayerInfo localPlayerInfo = GetLocalPlayerInfo();
        if (localPlayerInfo != null && localPlayerInfo.Dirty)
        {
            localPlayerInfo.UpdateLocalPlayerInLobby(this);
        }
    }
    
    public void FixedUpdate()
    {
        raceController.FixedUpdate();
    }

    public void DebugRender()
    {
        raceController.DebugRender();
    }

    // The lobby owner calls this whenever someone joins/leaves the lobby,
    // to update the client side player list.
    internal void UpdateLobbyInfo()
    {
        SteamNetworking networking = SteamSDK.Instance.API.Networking;

        int numPlayers = networking.GetNumLobbyMembers(lobbyId);

        // The list is rebuilt from scratch, so player indices follow the current member order. Any
        // index kept across calls may point at a different player afterwards.
        players.Clear();
        for (int i = 0; i < numPlayers; i++)
        {
            OnlinePlayerInfo player = new OnlinePlayerInfo();

            string name = string.Empty;
            ulong steamId = 0;
            networking.GetLobbyMemberInfo(lobbyId, i, ref steamId, ref name);

            player.SteamId = steamId;
            player.Name = name;

            // Must run after SteamId is set, since per-member lobby data is looked up by that id.
            player.LoadPlayerInfoFromLobby(this);

            players.Add(player);
        }

        if (LobbyUpdatedEvent != null)
        {
            LobbyUpdatedEvent(this);
        }
    }

    // The client calls this to update its own lobby player info.
    public void UpdateLocalPlayerInfo(int vehicleIndex, int paintjobIndex, Color color, Color secondaryColor)
    {
        OnlinePlayerInfo localPlayerInfo = GetLocalPlayerInfo();
        DebugUtils.Assert(localPlayerInfo != null, "Couldn't find the online player info for the local user!");

        localPlayerInfo.CarIndex = vehicleIndex;
        localPlayerInfo.PaintjobIndex = paintjobIndex;
        localPlayerInfo.CarColor = color;
        localPlayerInfo.SecondaryCarColor = secondaryColor;
    }

    private OnlinePlayerInfo GetLocalPlayerInfo()
    {
        return GetPlayerInfo(playerSteamId);
    }

    private OnlinePlayerInfo GetPlayerInfo(ulong id)
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].SteamId == id)
            {
                return players[i];
            }
        }
        return null;
    }

    private OnlinePlayerState GetLocalPlayerState()
    {
        return GetPlayerState(playerSteamId);
    }

    private OnlinePlayerState GetPlayerState(ulong id)
    {
        if (playersState == null)
        {
            return null;
        }

        for (int i = 0; i < playersState.Length; i++)
        {
            if (playersState[i].UserId == id)
            {
                return playersState[i];
            }
        }
        return null;
    }

    public OnlinePlayerState GetPlayerState(int i)
    {
        if ( playersState != null && i >= 0 && i < playersState.Length )
        {
            return playersState[i];
        }
        return null;
    }

    public bool IsLobbyOwner()
    {
        ulong ownerId = SteamSDK.Instance.API.Networking.GetLobbyOwner(lobbyId);
        return ownerId == playerSteamId;
    }

    public ulong GetLobbyOwner()
    {
        return SteamSDK.Instance.API.Networking.GetLobbyOwner(lobbyId);
    }

    /// <summary>
    /// Falls back to 0 when the local player is not in the list. Callers cannot tell that apart
    /// from really being first.
    /// </summary>
    public int GetLocalPlayerIndex()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].SteamId == playerSteamId)
            {
                return i;
            }
        }
        return 0;
    }

    private void GeneratePlayersStates(GameSetupInfoMessage msg)
    {
        // One entry per player in the setup message, AI included, in message order. The index
        // passed in is that position.
        playersState = new OnlinePlayerState[msg.players.Length];
        for (int i = 0; i < msg.players.Length; i++)
        {
            playersState[i] = new OnlinePlayerState(i, msg.players[i].isAI, msg.players[i].userId);
        }
    }
    
    /* Messaging Functions +++++++++++++++++++++++++++++++++++++++++++++++++++++ */
    public bool BroadcastMessage(OnlineMessageType type, ISerializable message)
    {
        Logger.Log(LogChannels.Online, "Broadcasting message of type [" + type + "] to all users in the lobby");

        byte[] data = OnlineManager.ConvertMessageToByteArray(type, message);

        bool success = true;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].SteamId != playerSteamId)
            {
                // The send is evaluated before && so every player still gets the message after an
                // earlier failure. The result is false if any single send failed.
                success = OnlineManager.SendMessage(data, players[i].SteamId) && success;
            }
        }

        return success;
    }

    public bool SendMessage(OnlineMessageType type, ISerializable message, ulong userId)
    {
        Logger.Log(LogChannels.Online, "Sending message of type [" + type + "] to user " + userId);

        byte[] data = OnlineManager.ConvertMessageToByteArray(type, message);
        
        return OnlineManager.SendMessage(data, userId);
    }

    private void SendClientLocalPlayerInfo()
    {
        PlayerInfoMessage msg = new PlayerInfoMessage(GetLocalPlayerInfo());
        SendMessage(OnlineMessageType.ClientCarConfig, msg, GetLobbyOwner());

        // The client restarts its resend countdown. HandleClientCarConfigReceived zeroes it once
        // the host acknowledges, which stops further resends.
        confirmationTimer = TimeToWaitForConfirmationMsg;
    }
    
    public void HandleRecievedMessage(OnlineMessageType type, byte[] packet, uint size, ulong sender)
    {
        switch (type)
        {
            case OnlineMessageType.InitialGameSetupInfo:
                HandleInitialGameSetupInfo(packet, size, sender);
                break;

            case OnlineMessageType.FinalGameSetupInfo:
                HandleFinalGameSetupInfo(packet, size, sender);                
                break;
                
            /* Synching Players */
            case OnlineMessageType.ClientCarConfig:
                HandleClientCarConfig(packet, size, sender);
                break;

            case OnlineMessageType.ClientCarConfigReceived:
                HandleClientCarConfigReceived(packet, size, sender);
                break;

            case OnlineMessageType.FinishedLoading:
                HandlePlayerFinishedLoading(packet, size, sender);
                break;

            /* Pre-Race Synching */
            case OnlineMessageType.PreRaceSynching:
                HandlePreRaceSynching(packet, size, sender);
                break;
            case OnlineMessageType.RaceStart:
                HandleRaceStart(packet, size, sender);
                break;

            /* In-Race Synching */
            case OnlineMessageType.RaceEvent:
                HandleRaceEvent(packet, size, sender);
                break;
            case OnlineMessageType.PlayerEvent:
                HandlePlayerEvent(packet, size, sender);
                break;

            /* Back to the lobby! */
            case OnlineMessageType.RaceFinished:
                HandleRaceFinished(packet, size, sender);
                break;                      

            default:
                Logger.LogWarning(LogChannels.Online, "Unknown or invalid message type: " + type);
                break;
        }
    }

    private void HandleInitialGameSetupInfo(byte[] packet, uint size, ulong sender)
    {
        // Make sure we can receive this message still.
        if ((int)state > (int)OnlineLobbyState.SynchingPlayers)
        {
            return;
        }

        // If we're the lobby owner, we should already have our full game setup assembled.
        // Otherwise, only the lobby owner sends the game setup.
        if (IsLobbyOwner() || sender != GetLobbyOwner())
        {
            return;
        }
        
        // If this is the first time we received the message, switch our state to SynchingPlayers.
        if (state != OnlineLobbyState.SynchingPlayers)
        {
            ChangeState(OnlineLobbyState.SynchingPlayers);
        }

        GameSetupInfoMessage msg = new GameSetupInfoMessage();
        // The first byte of the packet holds the message type. The payload starts at offset 1 and
        // is size - 1 bytes long, so an 11-byte packet carries 10 bytes of data.
        int dataSize = (int)size - 1;   // Message size - 1 = data size.
        bool success = BinaryDeserializer.LoadFromMemory(msg, packet, sizeof(byte), dataSize);

        if (success)
        {
            Logger.LogVerbose("Successfully deserialized GameSetupInfoMessage from packet");

            OnlinePlayerInfo localPlayerInfo = GetLocalPlayerInfo();
            int localPlayerIndex = GetLocalPlayerIndex();
            GameSetupInfo.Instance.FillOnlineRace(msg, localPlayerInfo);
            
            // Each copy of the initial setup received is answered with our car config, which is
            // how the host learns we are ready.
            SendClientLocalPlayerInfo();
        }
    }

    private void HandleFinalGameSetupInfo(byte[] packet, uint size, ulong sender)
    {
        // Make sure we can receive this message still.
        if ((int)state > (int)OnlineLobbyState.SynchingPlayers)
        {
            return;
        }

        // If we're the lobby owner, we should already have our full game setup assembled.
        // Otherwise, only the lobby owner sends the game setup.
        if (IsLobbyOwner() || sender != GetLobbyOwner())
        {
            return;
        }

        // If this is the first time we received the message, switch our state to SynchingPlayers.
        if (state != OnlineLobbyState.SynchingPlayers)
        {
            ChangeState(OnlineLobbyState.SynchingPlayers);
        }
        
        GameSetupInfoMessage msg = new GameSetupInfoMessage();
        int dataSize = (int)size - 1;   // Message size - 1 = data size.
        bool success = BinaryDeserializer.LoadFromMemory(msg, packet, sizeof(byte), dataSize);

        if (success)
        {
            Logger.LogVerbose("Successfully deserialized GameSetupInfoMessage from packet");

            OnlinePlayerInfo localPlayerInfo = GetLocalPlayerInfo();
            int localPlayerIndex = GetLocalPlayerIndex();
            GameSetupInfo.Instance.FillOnlineRace(msg, localPlayerInfo);

            // Race states come only from the host's final list, so every peer indexes players the
            // same way.
            GeneratePlayersStates(msg);
            SendClientLocalPlayerInfo();            
        }
        else
        {
            Logger.LogWarning(LogChannels.Online, "Error deserializing final game setup info!");

            // If this somehow failed, we'll just try to sent the GameSetup from our lobby
            // info, which might do... I don't think we can have any recoverable error that
            // will get us out of synch...
            if (GameSetupInfo.Instance.NumPlayers == 0)
            {
                GameSetupInfo.Instance.FillOnlineRace(this);
            }
        }

        // The state advances even when decoding failed, so a client never gets stuck waiting on a
        // final setup that won't arrive.
        GoToNextState();
    }

    private void HandleClientCarConfig(byte[] packet, uint size, ulong sender)
    {
        // Only the host tracks confirmations, and only during SynchingPlayers. Configs arriving in
        // any other state are neither recorded nor acknowledged.
        if (state != OnlineLobbyState.SynchingPlayers || !IsLobbyOwner())
        {
            return;
        }

        // Find the player in our confirmedPlayers list and mark it as verified.
        for (int i = 0; i < confirmedPlayers.Count; i++)
        {
            if (confirmedPlayers[i].Key == sender)
            {
                confirmedPlayers[i] = new KeyValuePair<ulong, bool>(sender, true);
            }
        }

        // Confirm receipt of the message.
        SendMessage(OnlineMessageType.ClientCarConfigReceived, null, sender);
    }

    private void HandleClientCarConfigReceived(byte[] packet, uint size, ulong sender)
    {
        if (sender != GetLobbyOwner())
        {
            return;
        }

        // Zero disables the client's resend loop in UpdateSynchingPlayers. It only restarts when
        // SendClientLocalPlayerInfo is called again.
        confirmationTimer = 0.0f;
    }

    private void HandlePlayerFinishedLoading(byte[] packet, uint size, ulong sender)
    {
        // FinishedLoading can arrive before our own final setup has built the state array. Such
        // early notices are lost, and the host's resends cover for that.
        if (playersState == null)
        {
            return;
        }

        for (int i = 0; i < playersState.Length; i++)
        {
            if (playersState[i].UserId == sender)
            {
                playersState[i].finishedLoading = true;
            }
        }
    }

    private void HandlePreRaceSynching(byte[] packet, uint size, ulong sender)
    {
        if (IsLobbyOwner() || sender != GetLobbyOwner() || !playerInRace)
        {
            return;
        }

        // If we somehow missed the PreRaceSynching state, just jump to it. It's ok, since we're just
        // waiting for the StartRace.
        if (state < OnlineLobbyState.SynchingRace)
        {
            GoToNextState();
        }

        if (raceManager == null)
        {
            return;
        }

        PreRaceSynchingMessage msg = new PreRaceSynchingMessage();
        int dataSize = (int)size - 1;   // Message size - 1 = data size
        bool success = BinaryDeserializer.LoadFromMemory(msg, packet, sizeof(byte), dataSize);

        if (success)
        {                        
            // Adjust the race manager timer
            float raceTime = -msg.raceTime;
            float oldTimer = raceManager.CountdownTimer;

            // Only set the timer if it's too far off.
            float maxDeltaT = 2.0f / 60.0f;
            // The local countdown is only pulled down, never pushed up, and only when more than
            // 2/60 s (two frames at 60 fps) behind the host. With a local 3.00 and host 2.90, it
            // becomes 2.90.
            if (oldTimer > raceTime + maxDeltaT)
            {
                raceManager.CountdownTimer = raceTime;
            }
        }
    }

    private void HandleRaceStart(byte[] packet, uint size, ulong sender)
    {
        if (IsLobbyOwner() || sender != GetLobbyOwner() || !playerInRace)
        {
            return;
        }

        // Enter SynchingRace if we missed it for some reason.
        if (state < OnlineLobbyState.SynchingRace)
        {
            GoToNextState();
        }

        if (raceManager == null)
        {
            return;
        }

        // A zero countdown is used here to make the local race start right away, in step with the
        // host.
        raceManager.CountdownTimer = 0.0f;
    }

    private void HandleRaceEvent(byte[] packet, uint size, ulong sender)
    {
        // Spectators have no race set up, so race and player events are dropped.
        if (!playerInRace)
        {
            return;
        }

        raceController.HandleRaceEvent(packet, size, sender);
    }

    private void HandlePlayerEvent(byte[] packet, uint size, ulong sender)
    {
        if (!playerInRace)
        {
            return;
        }

        raceController.HandlePlayerEvent(packet, size, sender);
    }

    private void HandleRaceFinished(byte[] packet, uint size, ulong sender)
    {
        if (IsLobbyOwner() || sender != GetLobbyOwner())
        {
            return;
        }

        RaceFinishedMessage msg = new RaceFinishedMessage();
        int dataSize = (int)size - 1;   // Message size - 1 = data size
        bool success = BinaryDeserializer.LoadFromMemory(msg, packet, sizeof(byte), dataSize);

		// The length is read before success is tested, so playerFinalTimes must exist even after a
		// failed decode.
		DebugUtils.Assert( msg.playerFinalTimes.Length == raceManager.NumPlayers, "WTF?! The message has a wrong number of players?");
        if (success && msg.playerFinalTimes.Length == raceManager.NumPlayers)
        {
			raceManager.AllPlayersFinished = true;			
        }
    }

    #region State Switching Functions

    internal void GoToNextState()
    {
        // Hack to force us to DL_SelectingNewTrack.		
		if ( state < OnlineLobbyState.Finished )
        {
            ChangeState( state + 1 );
        }
        else
        {
            ChangeState( OnlineLobbyState.SelectingNewTrack );
        }
    }

    // This is called on Server and Clients.
    private void ChangeState(OnlineLobbyState newState)
    {
        Logger.LogVerbose(LogChannels.Online, "Changing lobby state from " + state + " to " + newState);
        // State is assigned before the enter handler runs, so a handler that calls ChangeState
        // again (as OnEnterFinalCountdown does) is overridden correctly by the nested call.
        state = newState;

        // The lobby owner will always inform to each user what is state we're at now.
        if (IsLobbyOwner())
        {
            int lobbyStatus = (int)state;
            // Clients poll this value. Every host transition, including nested ones, is published
            // before its enter handler runs.
            SteamSDK.Instance.API.Networking.SetLobbyData(lobbyId, "State", lobbyStatus.ToString());
        }

        switch (state)
        {
            case OnlineLobbyState.SelectingNewTrack:
                OnEnterSelectingNewTrack();
                break;
            case OnlineLobbyState.AcceptingNewPlayers:
                OnEnterAcceptingNewPlayers();
                break;
            case OnlineLobbyState.FinalCountdown:
                OnEnterFinalCountdown();
                break;
            case OnlineLobbyState.SynchingPlayers:
                OnEnterSynchingPlayers();
                break;
            case OnlineLobbyState.LaunchingGame:
                OnEnterLaunchingGame();
                break;

            /* Race states */
            case OnlineLobbyState.WaitingForPlayersToFinishLoading:
                OnEnterWaitingForPlayersToFinishLoading();
                break;
            case OnlineLobbyState.SynchingRace:
                OnEnterSynchingRace();
                break;
            case OnlineLobbyState.Playing:
                OnEnterPlaying();
                break;
            case OnlineLobbyState.WaitingForPlayersToFinishRace:
                OnEnterWaitingForPlayersToFinishRace();
                break;
			case OnlineLobbyState.Finished:
				OnEnterFinished();
				break;

            /* Spectator */
            case OnlineLobbyState.PlayerNotInRace:
                OnEnterPlayerNotInRace();
                break;

            default:
                DebugUtils.Assert(false, "Invalid or unknown state: " + state);
                break;
        }

        // Reset the periodic timer so we can verify stuff with the clients/host.
        periodicTimer = 0.0f;

        if (LobbyStateChangedEvent != null)
        {
            LobbyStateChangedEvent(this);
        }
    }

    // This is called on Server and Clients, independtly.
    private void UpdateState(float dt)
    {
        switch (state)
        {
            case OnlineLobbyState.SelectingNewTrack:
                UpdateSelectingNewTrack(dt);
                break;
            case OnlineLobbyState.AcceptingNewPlayers:
                UpdateAcceptingNewPlayers(dt);
                break;
            case OnlineLobbyState.FinalCountdown:
                UpdateFinalCountdown(dt);
                break;
            case OnlineLobbyState.SynchingPlayers:
                UpdateSynchingPlayers(dt);
                break;
            case OnlineLobbyState.LaunchingGame:
                UpdateLaunchingGame(dt);
                break;

            case OnlineLobbyState.WaitingForPlayersToFinishLoading:
                UpdateWaitingForPlayersToFinishLoading(dt);
                break;
            case OnlineLobbyState.SynchingRace:
                UpdateSynchingRace(dt);
                break;
            case OnlineLobbyState.Playing:
                UpdatePlaying(dt);
                break;
            case OnlineLobbyState.WaitingForPlayersToFinishRace:
                UpdateWaitingForPlayersToFinishRace(dt);
                break;
			case OnlineLobbyState.Finished:
				UpdateFinished(dt);
				break;

            case OnlineLobbyState.PlayerNotInRace:
                UpdatePlayerNotInRace(dt);
                break;

            default:
                DebugUtils.Assert(false, "Invalid or unknown state: " + state);
                break;
        }
    }

    // Returns true if we need to change our state. This only makes sense on Clients, since the host
    // is the one that decides when to change states.
    private bool ClientNeedToChangeState()
    {
        string state = SteamSDK.Instance.API.Networking.GetLobbyData(lobbyId, "State");

        int stateInt = 0;
        // Only forward moves count. A host wrap back to SelectingNewTrack (0) is never seen here;
        // it is reached through GoToNextState after Finished instead.
        bool needToChange = int.TryParse(state, out stateInt) && stateInt > (int)this.state;
        
        return needToChange;
    }

    /* State Handlers */
    private void OnEnterSelectingNewTrack()
    {
        timer = 0.0f;
    }

    private void UpdateSelectingNewTrack(float dt)
    {
        if (!IsLobbyOwner())
        {
            if (ClientNeedToChangeState())
            {
                GoToNextState();
            }

            return;
        }

        TracksTable tracksTable = GameDatabase.Instance.Tracks;
        // Assumes the track table is not empty, since a modulo by zero would throw. random.Next()
        // is never negative, so the index stays in range.
        int trackIndex = (random.Next() % (tracksTable.TrackSceneNames.Count));
        track = tracksTable.TrackSceneNames[trackIndex];

        SteamSDK.Instance.API.Networking.SetLobbyData(lobbyId, "Track", track);
        if (LobbyUpdatedEvent != null)
        {
            // Fired even when the chosen track is unchanged.
            LobbyUpdatedEvent(this); // This should be it, but just in case...
        }

        // Host: Track selected! we're done here.
        GoToNextState();
    }

    private void OnEnterAcceptingNewPlayers()
    {
        timer = LobbyAcceptNewPlayersTime;
        UpdateTrack();

        // The countdown is published as whole seconds, so 60.0 becomes "60". Clients can trail the
        // host by up to the 5 s publish interval.
        int timerInt = (int)timer;
        SteamSDK.Instance.API.Networking.SetLobbyData(lobbyId, "Timer", timerInt.ToString());
    }

    private void UpdateAcceptingNewPlayers(float dt)
    {
        timer = Mathf.Max(0.0f, timer - dt);
        // Being in this state counts as wanting to race. OnEnterFinalCountdown uses the flag to
        // mark this member as a race player.
        playerInRace = true; // We always start a race playing

        if (IsLobbyOwner())
        {
            periodicTimer -= dt;

            // Host: Time's up!
            if (timer == 0.0f)
            {
                GoToNextState();
            }

            // Host: Update the lobby timer
            else if (periodicTimer < 0.0f)
            {
                int timerInt = (int)timer;
                SteamSDK.Instance.API.Networking.SetLobbyData(lobbyId, "Timer", timerInt.ToString());

                periodicTimer = 5.0f;
            }

            // Handle Track updates, maybe due to users updating their track list
            if (track == string.Empty)
            {
                UpdateTrack();
            }
        }
        else
        {
            periodicTimer -= dt;

            // Every T seconds, see if we need to change state
            if (periodicTimer < 0.0f)
            {
                // Client: See if we're out of sync with the host
                if (ClientNeedToChangeState())
                {
                    GoToNextState();
                    return;
                }

                // Client: Update our timer based on the countdown on the host
                int timerInt = (int)timer;
                string timerStr = SteamSDK.Instance.API.Networking.GetLobbyData(lobbyId, "Timer");
                if (int.TryParse(timerStr, out timerInt))
                {
                    // The client timer only moves down toward the host's value. That avoids the
                    // countdown jumping back up between polls.
                    if (timerInt < timer)
                    {
                        timer = timerInt;
                    }
                }

                periodicTimer = 1.0f;
            }
        }
    }

    private void UpdateTrack()
    {
        if (!IsLobbyOwner())
        {
            // Grab the track name
            string goodTrack = SteamSDK.Instance.API.Networking.GetLobbyData(lobbyId, "Track");

            // Update the displayed track if it's different
            if (goodTrack != track)
            {
                track = goodTrack;
                if (LobbyUpdatedEvent != null)
                {
                    LobbyUpdatedEvent(this);
                }
            }
        }
        else
        {
            TracksTable tracksTable = GameDatabase.Instance.Tracks;
            // An empty track or one missing from this host's table gives -1, which triggers a new
            // random pick.
            int trackIndex = tracksTable.TrackSceneNames.IndexOf(track);

            // If we don't have a track selected (maybe user downloaded a new track), select a random one
            if (trackIndex < 0)
            {
                trackIndex = (random.Next() % (tracksTable.TrackSceneNames.Count));
                track = tracksTable.TrackSceneNames[trackIndex];

                // And inform everyone else...
                SteamSDK.Instance.API.Networking.SetLobbyData(lobbyId, "Track", track);
                if (LobbyUpdatedEvent != null)
                {
                    LobbyUpdatedEvent(this);
                }
            }
        }
    }

    private void OnEnterFinalCountdown()
    {
        timer = 10.0f;
        UpdateTrack();

        // Make sure this host/client is in the same page! If the user is navigating the menus 
        // and he doesn't reach this state, it means he hasn't joined the race yet.		
        if (playerInRace)
        {
            // This marker is what OnEnterSynchingPlayers uses to count racers. Members without it
            // are left out of confirmation.
            SteamSDK.Instance.API.Networking.SetLobbyMemberDataForLocalUser(lobbyId, "RacePlayer", "1");
        }
        // Immediately jump to the master client state.
        else
        {
            // This happens inside ChangeState's switch, so the outer call's periodicTimer reset
            // and event still run afterwards.
            ChangeState(OnlineLobbyState.PlayerNotInRace);
        }
    }

    private void UpdateFinalCountdown(float dt)
    {
        timer = Mathf.Max(0.0f, timer - dt);

        if (IsLobbyOwner())
        {
            // Host: Time's up!
            if (timer == 0.0f)
            {
                GoToNextState();
            }
        }
        else
        {
            periodicTimer -= dt;

            // Every second, see if we need to change state
            if (periodicTimer <= 0.0f)
            {
                // Client: See if we're out of sync with the host
                periodicTimer = 1.0f;
                if (ClientNeedToChangeState())
                {
                    GoToNextState();
                }
            }
        }
    }

    private void OnEnterSynchingPlayers()
    {
        // Allows three confirmation rounds (3 × 5 s = 15 s) before giving up on unconfirmed
        // clients.
        timer = TimeToWaitForConfirmationMsg * 3.0f;
        SteamNetworking networking = SteamSDK.Instance.API.Networking;

        confirmedPlayers.Clear();
        playersState = null;
        for (int i = 0; i < players.Count; i++)
        {
            // Only count people that want to join the race!
            if (networking.GetLobbyMemberData(lobbyId, players[i].SteamId, "RacePlayer") == "1")
            {
                // The local player is entered as already confirmed, since no config is ever sent
                // to ourselves.
                bool requiresConfirmation = players[i].SteamId != playerSteamId;

                confirmedPlayers.Add(new KeyValuePair<ulong, bool>(
                                        players[i].SteamId, !requiresConfirmation));
            }
        }

        // The lobby owner will take this opportunity to set all the race settings, as well as
        // sending them to users in the lobby.
        if (IsLobbyOwner())
        {
            GameSetupInfo info = GameSetupInfo.Instance;
            info.FillOnlineRace(this);
                        
            // We only get an early copy of the game setup this way. The host will decide on the final
            // game setup, including the actual number of players needed, etc.
            GameSetupInfoMessage msg = new GameSetupInfoMessage(this, info);
            BroadcastMessage(OnlineMessageType.InitialGameSetupInfo, msg);

            confirmationTimer = TimeToWaitForConfirmationMsg;            
        }
        else
        {
            confirmationTimer = 0.0f;
            // Zero players marks "no setup received". Later checks fall back to lobby data if it
            // stays zero.
            GameSetupInfo.Instance.NumPlayers = 0;
        }
    }

    private void UpdateSynchingPlayers(float dt)
    {
        timer -= dt;

        if (IsLobbyOwner())
        {
            bool allConfirmed = true;
            // The loop stops at the first unconfirmed player. An empty list counts as all
            // confirmed.
            for (int i = 0; i < confirmedPlayers.Count && allConfirmed; i++)
            {
                allConfirmed = confirmedPlayers[i].Value;
            }

            // Host: All clients confirmed synching preferences... If we take too long, launch anyway.
            if (allConfirmed || timer <= 0.0f)
            {
                // This leaves SynchingPlayers, so the resend block below is skipped on later
                // frames.
                OnlineLaunchGameHost();
            }

            // Host: Periodically send the game setup again so the clients can know who's playing
            // and its preferences... We might not get the message, so we keep sending them until
            // we're sure this is all settled down... We also need to do this because we can recieve
            // new logins while doing this, etc.
            confirmationTimer -= dt;
            if (confirmationTimer <= 0.0f)
            {
                // We only get an early copy of the game setup this way. The host will decide on the final
                // game setup, including the actual number of players needed, etc.
                GameSetupInfoMessage msg = new GameSetupInfoMessage(this, GameSetupInfo.Instance);
                for (int i = 0; i < confirmedPlayers.Count; i++)
                {
                    if (!confirmedPlayers[i].Value)
                    {
                        SendMessage(OnlineMessageType.InitialGameSetupInfo, msg, confirmedPlayers[i].Key);
                    }
                }

                confirmationTimer = TimeToWaitForConfirmationMsg;            
            }
        }
        else
        {
            // Client: if we still didn't get the GameSetup from the host, resend our player info periodically.
            if (confirmationTimer > 0.0f)
            {
                confirmationTimer -= dt;
                if (confirmationTimer <= 0.0f)
                {
                    SendClientLocalPlayerInfo();
                    confirmationTimer = TimeToWaitForConfirmationMsg;
                }
            }

            // We don't have to wait until all clients are ready, since the host might choose to wait less.
            // As soon as we've recieved the GameSetupInfo after syncing, we can continue.
            if (timer <= 0.0f)
            {
                GameSetupInfo info = GameSetupInfo.Instance;
                if (info.NumPlayers == 0)
                {
                    // If this somehow failed...
                    info.FillOnlineRace(this);
                }

                GoToNextState();
            }
        }
    }

    private void OnlineLaunchGameHost()
    {
        GameSetupInfoMessage msg = new GameSetupInfoMessage(this, GameSetupInfo.Instance);
        BroadcastMessage(OnlineMessageType.FinalGameSetupInfo, msg);

        // Built from the same message that was broadcast, so host and clients get the same player
        // order.
        GeneratePlayersStates(msg);
        
        GoToNextState();
    }

    private void OnEnterLaunchingGame()
    {
        timer = 0.0f;
        
        MenuManager menuMgr = UnityEngine.Object.FindObjectOfType(typeof(MenuManager)) as MenuManager;
        if (menuMgr != null)
        {
            menuMgr.StartRace();
        }

        // Clients that never got a final setup build their race states locally here. The order may
        // then differ from the host's.
        if (playersState == null)
        {
            GameSetupInfoMessage msg = new GameSetupInfoMessage(this, GameSetupInfo.Instance);
            GeneratePlayersStates(msg);
        }
    }

    private void UpdateLaunchingGame(float dt)
    {
        RaceManager raceMgr = UnityEngine.Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;
        if (raceMgr != null &&
            raceMgr.Initialized)
        {
            GoToNextState();
        }
    }

    private void OnEnterWaitingForPlayersToFinishLoading()
    {
        // This should probably be cooler, since the loading times can vary quite a bit...
        timer = 30.0f;

        // Grab a reference to the race manager.
        raceManager = UnityEngine.Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;

        raceController.Init();

        // Requires playersState to be set. OnEnterLaunchingGame makes sure it is.
        for (int i = 0; i < playersState.Length; i++)
        {
            if (playersState[i].UserId == playerSteamId)
            {
                playersState[i].finishedLoading = true;
            }
        }

        BroadcastMessage(OnlineMessageType.FinishedLoading, null);
        confirmationTimer = TimeToWaitForConfirmationMsg;
    }

    private void UpdateWaitingForPlayersToFinishLoading(float dt)
    {
        timer -= dt;

        if (IsLobbyOwner())
        {
            bool allPlayersReady = true;
            // An empty player array counts as everyone ready.
            for (int i = 0; i < playersState.Length && allPlayersReady; i++)
            {
                allPlayersReady = playersState[i].finishedLoading;
            }

            // This is cooler than when we're entering the race.
            if (allPlayersReady || timer <= 0.0f)
            {
                GoToNextState();
            }
            else
            {
                // Periodically update the client, so we make sure they're in sync.
                confirmationTimer -= dt;
                if (confirmationTimer <= 0.0f)
                {
                    // Resent because a single notice may be lost, or may arrive before a client
                    // has built its race states.
                    BroadcastMessage(OnlineMessageType.FinishedLoading, null);
                    confirmationTimer = TimeToWaitForConfirmationMsg;
                }
            }
        }
        else if (ClientNeedToChangeState())
        {
            GoToNextState();
        }
    }

    private void OnEnterSynchingRace()
    {
        // Both host and clients let the race countdown begin here. The host's messages then
        // correct each client's timer.
        raceManager.AllPlayersInGame = true;

        // Setup a time out that will pull us back.
        timer = 3.0f;
    }

    private void UpdateSynchingRace(float dt)
    {
        // Keep local timer in sync with the raceManager countdown
        timer = raceManager.CountdownTimer;

        // If the race manager has started racing, start the game!
        if (raceManager.State == RaceState.Playing)
        {
            GoToNextState();
            return;
        }        

        // The host takes this time to synch up the race with everyone else
        if (IsLobbyOwner())
        {
            PreRaceSynchingMessage msg = new PreRaceSynchingMessage();
            // Send the negative time so the client knows how far off it was.
            msg.raceTime = -timer;
            BroadcastMessage(OnlineMessageType.PreRaceSynching, msg);
        }
    }
    
    private void OnEnterPlaying()
    {
        timer = MaxGameplayTime;

        // Host: send the StartRace message and start race.
        BroadcastMessage(OnlineMessageType.RaceStart, null);
    }

    private void UpdatePlaying(float dt)
    {
        timer -= dt;

        if (IsLobbyOwner())
        {
            bool allPlayersFinished = false;
            // The loop stops at the first human who has finished, so a single finished human ends
            // Playing. AI entries set the flag false and the loop continues.
            for (int i = 0; i < playersState.Length && !allPlayersFinished;i++)
            {
                OnlinePlayerState playerState = playersState[i];
                allPlayersFinished = !playerState.IsAI && playerState.finishedRace;
            }

            // Time is up or a human player finished!
            if (allPlayersFinished ||
                timer <= 0.0f)
            {
                GoToNextState();
            }
        }
        else if (ClientNeedToChangeState())
        {
            // Client: See if we need to switch states.
            GoToNextState();
        }
    }

    private void OnEnterWaitingForPlayersToFinishRace()
    {
        // Make sure the player know how much longer he's got to wait!
        periodicTimer = 0.0f;

        timer = 30.0f;
    }

    private void UpdateWaitingForPlayersToFinishRace(float dt)
    {
        timer -= dt;

        OnlinePlayerState localPlayerState = GetLocalPlayerState();
        // Assumes the local player has a race state. A client that isn't in the final setup would
        // get null here.
        if (!localPlayerState.finishedRace)
        {
            periodicTimer -= dt;
            if (periodicTimer <= 0.0f)
            {
                // Rounded to the nearest second for display. Shown for 3 s, and refreshed every
                // second so it counts down.
                int intTime = Mathf.RoundToInt(timer);

                string timeStr = Localization.instance.Get("Race_Will_Finish_In_X_Secs");
                string message = string.Format(timeStr, intTime);

                raceManager.ShowHUDMessage(0, message, 3.0f);
                periodicTimer = 1.0f;
            }
        }

        if (IsLobbyOwner())
        {
            bool humansFinished = true;
            for (int i = 0; i < playersState.Length && humansFinished; i++)
            {
                OnlinePlayerState playerState = playersState[i];
                // AI players are ignored. An empty array means everyone is done.
                humansFinished = playerState.IsAI || playerState.finishedRace;
            }

            if (humansFinished)
            {
                GoToNextState();
            }
            else if (timer <= 0.0f)
            {
                // Forget it!
                GoToNextState();
            }
        }
        else if (ClientNeedToChangeState())
        {
            // Client: See if we need to switch states.
            GoToNextState();
        }
    }

	private void OnEnterFinished()
	{
        // If we got to this state it means everyone is finished. A race still playing (another player quit in
        // the middle of it) is then finished by the race manager itself, once.
        // Make the Race Over Text appear on the client too
        raceManager.AllPlayersFinished = true;

        // Time the finished state with a 15 sec timer
        timer = 15.0f;
    }

	private void UpdateFinished(float dt)
	{
        // Exit back to the menu after the timer expires
        timer -= dt;
        if (timer <= 0.0f)
        {
            raceManager.GoBackToMenu(RaceFinishReason.EventFinished);
            // Cleared because the race scene is being left. Race-state code must not run again
            // until OnEnterWaitingForPlayersToFinishLoading reassigns it.
            raceManager = null;

            // Kill the race controller
            raceController.ShutDown();

            // From Finished, this wraps to SelectingNewTrack.
            GoToNextState();
        }
	}

    private void OnEnterPlayerNotInRace()
    {
        periodicTimer = 0.0f;

        // Quickly populate the info about the current track.
        UpdateTrack();
    }

    private void UpdatePlayerNotInRace(float dt)
    {
        periodicTimer -= dt;
        // We're currently spectating a race... Eventually we might code this...
        if (periodicTimer <= 0.0f)
        {
			// Switch states if we're the host...			
            bool masterClient = false;

            masterClient = IsLobbyOwner();
            if (!masterClient) 
            {
                string strState = SteamSDK.Instance.API.Networking.GetLobbyData(lobbyId, "State");
                int idState = 0;
                bool sane = int.TryParse(strState, out idState);

                // A missing or unreadable "State" value is treated the same as a new round. Any
                // spectator then restarts the lobby flow locally.
                masterClient = !sane || idState == (int)OnlineLobbyState.SelectingNewTrack || 
                                        idState == (int)OnlineLobbyState.AcceptingNewPlayers;
            }

            if (masterClient)
            {
                // ChangeState is used directly because GoToNextState would also go to
                // SelectingNewTrack, but this makes the intent clear.
                ChangeState(OnlineLobbyState.SelectingNewTrack);                
            }

            periodicTimer = 0.5f;
		}
    }

    #endregion

    /// <summary>
    /// Missing or non-numeric data maps to SelectingNewTrack. Other values are returned unchecked,
    /// even ones outside the enum.
    /// </summary>
    public static int GetLobbyState(ulong lobbyId)
    {
        string state = SteamSDK.Instance.API.Networking.GetLobbyData(lobbyId, "State");

        int stateInt = 0;
        
        if (!int.TryParse(state, out stateInt))
        {
            stateInt = (int)OnlineLobbyState.SelectingNewTrack;
        }

        return stateInt;
    }
}
