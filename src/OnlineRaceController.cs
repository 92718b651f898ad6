/*
 * Keeps an online race in step between lobby members by turning local race events into packets and
 * applying packets received from other members. Init finds the scene's RaceManager and hooks
 * events on each non-Online player and on the pick-up manager; each hooked event becomes a
 * broadcast packet. Incoming packets go through HandleRaceEvent or HandlePlayerEvent, which pick a
 * handler by sub-type, and the handler changes the RaceManager to match. Update, called each
 * frame, broadcasts a RaceUpdate, resends a client's finish message until the host acknowledges
 * it, and has the host send the pick-up layout once. FixedUpdate steers remote cars toward their
 * predicted positions, and ShutDown undoes Init's hooks.
 */
using UnityEngine;

public class OnlineRaceController
{
    /// <summary>
    /// Distance in world units above which a car that is being interpolated is snapped straight to
    /// its predicted state instead of being steered there.
    /// </summary>
    public const float DistToPredictedPosToTeleport = 10f;
    /// <summary>
    /// Squared so it can be compared against sqrMagnitude without a square root; 10 gives 100.
    /// </summary>
    public const float DistToPredictedPosToTeleportSq = DistToPredictedPosToTeleport * DistToPredictedPosToTeleport;

    /// <summary>
    /// Per-player correction state, indexed by playerIndex. interpolating and timeInterpolating
    /// control the correction that is running now, while the two counters and
    /// totalTimeInterpolating are only read by DebugRender.
    /// </summary>
    private class RectificationInfo
    {
        public bool interpolating = false;
        public float timeInterpolating = 0f;
        internal int timesInterpolated = 0;
        internal int timesTeleported = 0;
        internal float totalTimeInterpolating = 0.0f;
    }

    /// <summary>
    /// Only the lobby is bound here. Race state is bound later by Init, so a new controller reports
    /// Initialized as false and Update, FixedUpdate and both packet dispatchers do nothing until
    /// then.
    /// </summary>
    public OnlineRaceController(OnlineLobby lobby)
    {
        this.lobby = lobby;
    }

    /// <summary>
    /// True only between Init and ShutDown, because Init sets raceManager and ShutDown clears it.
    /// </summary>
    public bool Initialized { get { return raceManager != null; } }
    public OnlineLobby Lobby { get { return lobby; } }
    public RaceManager RaceManager { get { return raceManager; } }

    public void Init()
    {
        // Init needs a RaceManager already present in the scene, because every later step reads
        // from it.
        raceManager = Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;
        DebugUtils.Assert(raceManager != null, "If there's no race manager you shouldn't be initializing this object!");

        GameSetupInfo setup = GameSetupInfo.Instance;
        // Assumes setup.Players has at least NumPlayers entries and lists players in the same
        // order as the race manager's logic players.
        for (int i = 0; i < raceManager.NumPlayers; ++i)
        {
            if (setup.Players[i].PlayerType == PlayerType.Human)
            {
                // If more than one player is Human, the highest such index becomes the local
                // index. Update uses it for finish-message resends.
                localPlayerIndex = i;
            }

            LogicPlayer player = raceManager.GetLogicPlayer(i);
            // Only players that are not Online, meaning those simulated on this machine, get
            // handlers. Their events are broadcast, while events of Online players arrive over the
            // network and are not sent back out.
            if (setup.Players[i].PlayerType != PlayerType.Online)
            {
                player.PlayerFinishedRace += this.OnPlayerFinishedRace;
                player.PowerUpAcquired += this.OnPowerUpAcquired;
                player.PlayerRespawned += this.OnPlayerRespawned;
                player.CarComponent.BoostTriggered += this.OnStartBoosting;
                player.PowerUpMgr.PowerUpTriggered += this.OnPowerUpTriggered;
            }
        }

        raceManager.PickUpManager.PickUpRespawned += this.OnPickUpRespawned;

        // One entry per player so InterpolationUpdate can index the array directly by
        // player.playerIndex.
        playerRectifications = new RectificationInfo[raceManager.NumPlayers];
        for(int i = 0; i < raceManager.NumPlayers; ++i)
        {
            playerRectifications[i] = new RectificationInfo();
        }

        // Drops lag samples left from an earlier race so the average shown by DebugRender starts
        // fresh.
        lagAvg.Clear();
    }

    public void ShutDown()
    {
        // Must run while raceManager is still set. It removes exactly what Init added, using the
        // same non-Online test so the -= calls match the += calls.
        raceManager.PickUpManager.PickUpRespawned -= this.OnPickUpRespawned;

        GameSetupInfo setup = GameSetupInfo.Instance;
        for (int i = 0; i < raceManager.NumPlayers; ++i)
        {
            LogicPlayer player = raceManager.GetLogicPlayer(i);
            if (setup.Players[i].PlayerType != PlayerType.Online)
            {
                player.PlayerFinishedRace -= this.OnPlayerFinishedRace;
                player.PowerUpAcquired -= this.OnPowerUpAcquired;
                player.PlayerRespawned -= this.OnPlayerRespawned;
                player.CarComponent.BoostTriggered -= this.OnStartBoosting;
                player.PowerUpMgr.PowerUpTriggered -= this.OnPowerUpTriggered;
            }
        }

        // Clearing raceManager makes Initialized false. Resetting the two flags makes the next
        // race repeat the finish handshake and the initial pick-up send.
        raceManager = null;
        playerFinishedAckReceived = false;
        initialPickUpsSent = false;
    }

    public void Update(float dt)
    {
        if (!Initialized)
            return;

        // Client branch. After the local player finishes, the finish message is sent again each
        // time ackTimer runs out, until HandlePlayerFinishedAck sets playerFinishedAckReceived.
        // For example, OnPlayerFinishedRace sets ackTimer to 1; after about one second of dt the
        // timer reaches 0, the message goes out again, and the timer is reset to 1.
        if (!lobby.IsLobbyOwner())
        {
            if (!playerFinishedAckReceived)
            {
                if (lobby.playersState[localPlayerIndex].finishedRace)
                {
                    ackTimer -= dt;
                    if (ackTimer <= 0f)
                    {
                        PlayerFinishedRaceMessage finishRace = new PlayerFinishedRaceMessage();
                        finishRace.playerIndex = localPlayerIndex;
                        // The time is read from the lobby state that OnPlayerFinishedRace filled,
                        // so every resend carries the original finish time.
                        finishRace.time = lobby.playersState[localPlayerIndex].finishTime;

                        BroadcastPlayerEvent(PlayerEventMessageType.PlayerFinishedRace, finishRace);
                        ackTimer = 1f;
                    }
                }
            }
        }
        else
        {
            // Send initial pick-ups if needed
            if (!initialPickUpsSent)
            {
                // The host waits until the lobby state is SynchingRace or any later value in the
                // enum before sending the layout. initialPickUpsSent then stops it being sent
                // again.
                if (lobby.State >= OnlineLobbyState.SynchingRace)
                {
                    SendInitialPickUps();
                }
            }
        }

        // Every peer, host or client, broadcasts a RaceUpdate built from this controller each
        // frame. Receivers pass its player updates to their OnlineControllers in
        // HandleRaceUpdateMessage.
        RaceUpdateMessage raceUpdate = new RaceUpdateMessage(this);
        BroadcastRaceEvent(RaceEventMessageType.RaceUpdate, raceUpdate);
    }

    public void FixedUpdate()
    {
        if (!Initialized)
            return;

        // Holds the update time of the last player corrected this step, in index order, and stays
        // 0 when no player has a valid update.
        float maxTime = 0.0f;
        // Interpolate player positions as required
        for (int i = 0; i < raceManager.NumPlayers; ++i)
        {
            float fixedDt = Time.fixedDeltaTime;
            LogicPlayer player = raceManager.GetLogicPlayer(i);
            // Only cars whose input comes from an OnlineController and whose last update is valid
            // are corrected. Local cars have other controllers and are skipped by the cast.
            OnlineController playerController = player.CarComponent.inputController as OnlineController;
            if (playerController != null && playerController.IsLastPlayerUpdateValid)
            {
                InterpolationUpdate(fixedDt, player, playerController);
                maxTime = playerController.LastPlayerUpdateTime;
            }
        }
        // One lag sample per physics step, in seconds, taken only when some player was corrected.
        // For example, RaceTime 12.30 and an update time of 12.25 add a sample of 0.05.
        if (maxTime > 0.0f)
        {
            lagAvg.Add(raceManager.RaceTime - maxTime);
        }
    }

    public void DebugRender()
    {
        // The average is stored in seconds and shown in milliseconds, so 0.05 is drawn as "Lag =
        // 50.00".
        float avgTime = lagAvg.Avg * 1000.0f;
        string avgTimeMsg = string.Format("Lag = {0:0.00}", avgTime);
        DrawHelper.DrawTextLine(avgTimeMsg);

        // playerRectifications stays null until Init runs, so the per-player lines only appear
        // after Init.
        if (playerRectifications != null)
        {
            // Each player's debug data
            for (int i = 0; i < playerRectifications.Length; ++i)
            {
                string msg = string.Format("Player {0}. Times interpolated: {1} for a total of {2:0.00} secs. Times teleported: {3}", i, playerRectifications[i].timesInterpolated, playerRectifications[i].totalTimeInterpolating, playerRectifications[i].timesTeleported);
                DrawHelper.DrawTextLine(msg);
            }
        }
    }


#region Process Messages

    public void HandleRaceEvent(byte[] packet, uint size, ulong sender)
    {
        // Packets that arrive before Init or after ShutDown are dropped.
        if (raceManager == null)
        {
            return;
        }

        // Byte 0 of every packet is the OnlineMessageType and byte 1 is the sub-type, so handlers
        // read the payload from offset 2.
        RaceEventMessageType raceEventType = (RaceEventMessageType)packet[1];

        switch (raceEventType)
        {
            case RaceEventMessageType.PickUpSpawned:
                {
                    HandlePickUpSpawnedMessage(packet, size, sender);
                    break;
                }

            case RaceEventMessageType.RaceUpdate:
                {
                    HandleRaceUpdateMessage(packet, size, sender);
                    break;
                }

            default:
                {
                    DebugUtils.Assert(false, "Unknown race event message type: " + raceEventType);
                    break;
                }
        }
    }

    public void HandlePlayerEvent(byte[] packet, uint size, ulong sender)
    {
        // Same guard as for race events: without a RaceManager there is nothing to apply the event
        // to.
        if (raceManager == null)
        {
            return;
        }

        // The sub-type byte at index 1 chooses the handler; each handler gets the full packet and
        // the received size.
        PlayerEventMessageType playerEventType = (PlayerEventMessageType)packet[1];

        switch (playerEventType)
        {
            case PlayerEventMessageType.PlayerUpdate:
                {
                    HandlePlayerUpdate(packet, size, sender);
                    break;
                }

            case PlayerEventMessageType.PlayerAcquiresPowerUp:
                {
                    HandlePlayerAcquiredPowerUp(packet, size, sender);
                    break;
                }

            case PlayerEventMessageType.PlayerRespawned:
                {
                    HandlePlayerRespawned(packet, size, sender);
                    break;
                }

            case PlayerEventMessageType.PlayerUsedBoost:
                {
                    HandlePlayerUsedBoost(packet, size, sender);
                    break;
                }

            case PlayerEventMessageType.PlayerUsedPowerUp:
                {
                    HandlePlayerUsedPowerUp(packet, size, sender);
                    break;
                }

            case PlayerEventMessageType.PlayerFinishedRace:
                {
                    HandlePlayerFinishedRace(packet, size, sender);
                    break;
                }

            case PlayerEventMessageType.PlayerFinishedAck:
                {
                    HandlePlayerFinishedAck(packet, size, sender);
                    break;
                }

            default:
                {
                    DebugUtils.Assert(false, "Unknown player event message type: " + playerEventType);
                    break;
                }
        }
    }

    //
    // @NOTE: Only called by the lobby's host
    //
    private void SendInitialPickUps()
    {
        // Sends one PickUpSpawned message for every occupied slot, carrying its index, position
        // and power-up type. Empty slots are skipped, and because the index is sent explicitly,
        // clients still place each pick-up in the right slot.
        for (int i = 0; i < raceManager.PickUpManager.NumPickUps; ++i)
        {
            PickUpItem pickUpItem = raceManager.PickUpManager.GetPickUp(i);
            if (pickUpItem != null)
            {
                PickUpSpawnedMessage message = new PickUpSpawnedMessage();
                message.index = i;
                message.position = pickUpItem.transform.position;
                message.type = pickUpItem.PowerUp;

                BroadcastRaceEvent(RaceEventMessageType.PickUpSpawned, message);
            }
        }

        // Set even when no slot held a pick-up, so Update does not send the layout again.
        initialPickUpsSent = true;
    }

    /// <summary>
    /// Runs a two-state correction for one remote car. When idle, a large enough error starts
    /// interpolation; while interpolating, the car either converges, is teleported, or gets another
    /// step of corrective force.
    /// </summary>
    private void InterpolationUpdate(float dt, LogicPlayer player, OnlineController onlineController)
    {
        int playerIndex = player.playerIndex;

        Vector3 predictedPos = onlineController.PredictedPos;
        Vector3 currPos = player.transform.position;
        Vector3 deltaPos = currPos - predictedPos;

        // Only force interpolation once the error is large enough
        float acceptableSimError = onlineController.MaxOffsetFromPredictedPos();
        // Example: a MaxOffsetFromPredictedPos of 2 gives a squared threshold of 4, so a position
        // error of 2.5 (6.25 squared) starts interpolation.
        float acceptableSimErrorSq = acceptableSimError * acceptableSimError;

        if (playerRectifications[playerIndex].interpolating == false)
        {
            // It'll be smooth if we force some correction as soon as the difference is large enough
            bool shouldForceInterpolation = deltaPos.sqrMagnitude > acceptableSimErrorSq;
            if (shouldForceInterpolation)
            {
                StartInterpolatingPosition(player, onlineController);
            }
        }
        else
        {
            // Once we've converged, we can stop
            bool hasConverged = deltaPos.sqrMagnitude < 0.125f* acceptableSimErrorSq;

            // Checked on every interpolating step. An error above 10 units overrides convergence:
            // the car is snapped to the prediction and the interpolation ends.
            bool hasBeenOutOfSyncForTooLong = deltaPos.sqrMagnitude > DistToPredictedPosToTeleportSq;
            // Jump to the final position and angles since we've diverged too much
            if (hasBeenOutOfSyncForTooLong)
            {                
                TeleportToPredictedPosition(player, onlineController);
                hasConverged = true;
            }

            if (hasConverged)
            {
                playerRectifications[playerIndex].interpolating = false;
            }
            else
            {
                // Not converged yet, so another force and torque step is applied on this fixed
                // step.
                InterpolatePosition(player, onlineController);
                playerRectifications[playerIndex].timeInterpolating += Time.fixedDeltaTime;
            }
        }
    }
    
    private void StartInterpolatingPosition(LogicPlayer player, OnlineController onlineController)
    {
        // Resetting timeInterpolating restarts the strength ramp in InterpolatePosition at its
        // initial values. The first corrective force is applied in the same step that detected the
        // error.
        int playerIndex = player.playerIndex;

        playerRectifications[playerIndex].interpolating = true;
        playerRectifications[playerIndex].timeInterpolating = 0f;
        playerRectifications[playerIndex].timesInterpolated++;
        
        InterpolatePosition(player, onlineController);
    }

    private void InterpolatePosition(LogicPlayer player, OnlineController onlineController)
    {
        // Both force terms scale their error by 1/fixedDeltaTime. An error applied as an
        // acceleration over one step therefore aims to cover the gap within about a step before
        // the spring strength reduces it.
        float dt = Time.fixedDeltaTime;
        // Try to use the exact actual sim framerate (instead of just using the dt)
        // @NOTE: ACTUALLY it doesn't make us converge faster in this case since we are reaching our targets exactly every time
        // but when there is movement it does become faster since new deltas appear during the adjustment
        float invDt = 1.0f / dt;

        int playerIndex = player.playerIndex;
        // timeInterpolating sets the ramp below, while totalTimeInterpolating only accumulates for
        // DebugRender.
        playerRectifications[playerIndex].timeInterpolating += dt;
        playerRectifications[playerIndex].totalTimeInterpolating += dt;

        Vector3 predictedPos = onlineController.PredictedPos;
        Vector3 predictedEulerAngles = onlineController.PredictedEulerAngles;
        Vector3 predictedVelocity = onlineController.PredictedVelocity;
        Vector3 predictedAngularVelocity = onlineController.PredictedAngularVelocity;

        Vector3 currPos = player.transform.position;
        Vector3 currEulerAngles = player.transform.eulerAngles;
        Vector3 currVelocity = player.rigidbody.velocity;
        Vector3 currAngularVelocity = player.rigidbody.angularVelocity;
        
        // Convert euler angles to radians
        Vector3 predictedEulerAnglesInRadians = new Vector3(MathUtils.DegToRad * predictedEulerAngles.x,
                                                             MathUtils.DegToRad * predictedEulerAngles.y,
                                                             MathUtils.DegToRad * predictedEulerAngles.z);
        // Unity reports euler angles in degrees, so both sets are converted to radians so the
        // torque term uses the same units as angular velocity.
        Vector3 currEulerAnglesInRadians = new Vector3(MathUtils.DegToRad * currEulerAngles.x,
                                                        MathUtils.DegToRad * currEulerAngles.y,
                                                        MathUtils.DegToRad * currEulerAngles.z);

        // Ramp settings: over the first kInterpolationTime seconds both strengths rise linearly
        // from 0.1 to 0.25 and then stay at 0.25.
        const float kInterpolationTime = 1.0f;
        const float initialSpringForceStrength = 0.1f;
        const float finalSpringForceStrength = 0.25f;
        const float initialVelErrorInfluence = 0.1f;
        const float finalVelErrorInfluence = 0.25f;

        // Clamp the time index
        float t = Mathf.Clamp01(playerRectifications[player.playerIndex].timeInterpolating / kInterpolationTime);

        // Interpolate the amount of spring force added based on the time the interpolation has been active
        float springForceStrength = Mathf.Lerp(initialSpringForceStrength, finalSpringForceStrength, t);
        // Interpolate the amount the velocity influences the error based on the time the interpolation has been active
        float velErrorInfluence = Mathf.Lerp(initialVelErrorInfluence, finalVelErrorInfluence, t);
        

        //
        // Apply a spring force based on the error in pos/vel to the object
        //
        Vector3 deltaPos = predictedPos - currPos;
        // Example of the ramp: 0.5 s into a correction, t is 0.5 and both springForceStrength and
        // velErrorInfluence are 0.175.
        Vector3 deltaVel = predictedVelocity - currVelocity;

        // Position and velocity errors are both multiplied by invDt. For example, with a
        // fixedDeltaTime of 0.02 (invDt 50), a 0.1 unit position error, no velocity error and
        // strength 0.1, the result is (0.1 * 50) * 0.1 = 0.5 units/s² toward the prediction.
        Vector3 linearForce = (deltaPos * invDt + deltaVel * invDt) * springForceStrength;
        player.rigidbody.AddForce(linearForce, ForceMode.Acceleration);

        // The per-axis differences go through MathUtils.NormalizeAngle before the 45-degree cap is
        // tested.
        Vector3 deltaRotRadians = predictedEulerAnglesInRadians - currEulerAnglesInRadians;
        deltaRotRadians.x = MathUtils.NormalizeAngle(deltaRotRadians.x);
        deltaRotRadians.y = MathUtils.NormalizeAngle(deltaRotRadians.y);
        deltaRotRadians.z = MathUtils.NormalizeAngle(deltaRotRadians.z);

        bool needToClampEulerAngle = false;
        Vector3 fixedEulerAngles = currEulerAngles;
        // If the x or z error is over 45 degrees, that axis is set straight to the predicted
        // degrees on the transform and its torque term is zeroed. Yaw (y) is never snapped and is
        // always corrected by torque.
        const float eulerAnglesCap = MathUtils.DegToRad * 45.0f;
        // Never let the angle between the real values of the coordinate immediately turn back when going in the wrong direction
        if (Mathf.Abs(deltaRotRadians.x) > eulerAnglesCap)
        {
            fixedEulerAngles.x = predictedEulerAngles.x;
            deltaRotRadians.x = 0;
            needToClampEulerAngle = true;
        }
        if (Mathf.Abs(deltaRotRadians.z) > eulerAnglesCap)
        {
            fixedEulerAngles.z = predictedEulerAngles.z;
            deltaRotRadians.z = 0;
            needToClampEulerAngle = true;
        }
        
        // The transform is written only when at least one axis was snapped, so unclamped steps
        // leave rotation to the physics.
        if (needToClampEulerAngle)
        {
            player.transform.eulerAngles = fixedEulerAngles;
        }

        Vector3 deltaAVel = predictedAngularVelocity - currAngularVelocity;
        // Unlike the linear force, the angular-velocity error is not multiplied by invDt. Only the
        // angle error is scaled per step before the ramped influence is applied.
        Vector3 angularForce = (deltaRotRadians * invDt + deltaAVel) * velErrorInfluence;
        player.rigidbody.AddTorque(angularForce, ForceMode.Acceleration);
    }

    /// <summary>
    /// Replaces position, rotation and both velocities in one step, so no spring force is needed.
    /// The teleport counter only feeds DebugRender.
    /// </summary>
    private void TeleportToPredictedPosition(LogicPlayer player, OnlineController onlineController)
    {
        Logger.LogVerbose(LogChannels.Online, "Teleporting player " + player.playerIndex + " to predicted position");

        Vector3 predictedPos = onlineController.PredictedPos;
        Vector3 predictedEulerAngles = onlineController.PredictedEulerAngles;
        Vector3 predictedVelocity = onlineController.PredictedVelocity;
        Vector3 predictedAngularVelocity = onlineController.PredictedAngularVelocity;

        player.transform.position = predictedPos;
        player.transform.eulerAngles = predictedEulerAngles;
        player.rigidbody.velocity = predictedVelocity;
        player.rigidbody.angularVelocity = predictedAngularVelocity;

        playerRectifications[player.playerIndex].timesTeleported++;
    }
#endregion


#region Send/Convert Helpers
    //-------------------
    // Sending/receiving
    //-------------------

    public bool BroadcastPlayerEvent(PlayerEventMessageType playerEventType, ISerializable message)
    {
        Logger.Log(LogChannels.Online, "Broadcasting player event message of type [" + playerEventType + "] to all users in the lobby");

        // The packet is built once and the same bytes are sent to each recipient.
        byte[] packet = ConvertPlayerEventToByteArray(playerEventType, message);
        bool success = true;
        for (int i = 0; i < this.lobby.players.Count; ++i)
        {
            // Don't send to the local player
            if (this.lobby.players[i].SteamId != this.lobby.PlayerSteamId)
            {
                // SendMessage is called before the && test so a failed earlier send does not skip
                // later recipients. The result is false if any single send failed.
                success = (OnlineManager.SendMessage(packet, this.lobby.players[i].SteamId) && success);
            }
        }

        return success;
    }

    /// <summary>
    /// Single-recipient version. The host uses it to send the finish acknowledgement back to the
    /// sender only.
    /// </summary>
    public static bool SendPlayerEventToPlayer(ulong userId, PlayerEventMessageType playerEventType, ISerializable message)
    {
        Logger.Log(LogChannels.Online, "Sending player event message of type [" + playerEventType + "] to user " + userId);

        byte[] packet = ConvertPlayerEventToByteArray(playerEventType, message);

        return OnlineManager.SendMessage(packet, userId);
    }

    public bool BroadcastRaceEvent(RaceEventMessageType type, ISerializable message)
    {
        // Same broadcast loop as for player events: serialize once, skip the local SteamId, and
        // report false if any send failed.
        Logger.Log(LogChannels.Online, "Broadcasting race event message of type [" + type + "] to all users in the lobby");

        byte[] packet = ConvertRaceEventToByteArray(type, message);
        bool success = true;
        for (int i = 0; i < this.lobby.players.Count; ++i)
        {
            // Don't send to the local player
            if (this.lobby.players[i].SteamId != this.lobby.PlayerSteamId)
            {
                success = (OnlineManager.SendMessage(packet, this.lobby.players[i].SteamId) && success);
            }
        }

        return success;
    }

    public static bool SendRaceEventToPlayer(ulong userId, RaceEventMessageType type, ISerializable message)
    {
        Logger.Log(LogChannels.Online, "Sending race event message of type [" + type + "] to user " + userId);

        byte[] packet = ConvertRaceEventToByteArray(type, message);

        return OnlineManager.SendMessage(packet, userId);
    }

    private static byte[] ConvertPlayerEventToByteArray(PlayerEventMessageType subType, ISerializable message)
    {
        // PlayerUpdate uses a fixed 40-byte buffer with the two header bytes followed by
        // PackMessage output from offset 2, so a packed update must fit in 38 bytes. Other
        // sub-types go through the generic serializer.
        if (subType == PlayerEventMessageType.PlayerUpdate)
        {
            PlayerUpdateMessage playerUpdate = message as PlayerUpdateMessage;
            DebugUtils.Assert((playerUpdate != null), "Error converting message!");
            
            byte[] packet = new byte[40];
            packet[0] = (byte)OnlineMessageType.PlayerEvent;
            packet[1] = (byte)subType;

            int offset = 2;
            playerUpdate.PackMessage(packet, ref offset);

            return packet;
        }
        else
        {
            return ConvertMessageToByteArray(OnlineMessageType.PlayerEvent, (byte)subType, message);
        }
    }

    private static byte[] ConvertRaceEventToByteArray(RaceEventMessageType subType, ISerializable message)
    {
        if (subType == RaceEventMessageType.RaceUpdate)
        {
            RaceUpdateMessage raceUpdate = message as RaceUpdateMessage;
            DebugUtils.Assert((raceUpdate != null), "Error converting message!");

            // RaceUpdate packs itself, and its bytes are copied after the two header bytes; a
            // 100-byte payload gives a 102-byte packet.
            byte[] unpackedPacket = raceUpdate.PackMessage();

            byte[] packet = new byte[unpackedPacket.Length + 2];
            packet[0] = (byte)OnlineMessageType.RaceEvent;
            packet[1] = (byte)subType;
            for (int i = 0; i < unpackedPacket.Length; ++i)
            {
                packet[i + 2] = unpackedPacket[i];
            }

            return packet;
        }
        else
        {
            return ConvertMessageToByteArray(OnlineMessageType.RaceEvent, (byte)subType, message);
        }
    }

    private static byte[] ConvertMessageToByteArray(OnlineMessageType type, byte subType, ISerializable message)
    {
        byte[] packet;
        // A null message, as with PlayerFinishedAck, produces a packet of only the two header
        // bytes. Otherwise the BinarySerializer output follows the header.
        if (message != null)
        {
            byte[] messageData;
            BinarySerializer binSerializer = new BinarySerializer();
            binSerializer.SaveToMemory(message, out messageData);

            packet = new byte[messageData.Length + 2];
            for (int i = 0; i < messageData.Length; ++i)
            {
                packet[i + 2] = messageData[i];
            }
        }
        else
        {
            packet = new byte[2];
        }

        packet[0] = (byte)type;
        packet[1] = subType;

        return packet;
    }
#endregion


#region Process Received Messages
    private void HandlePickUpSpawnedMessage(byte[] packet, uint size, ulong sender)
    {
        PickUpSpawnedMessage message = new PickUpSpawnedMessage();
        int offset = 2;
        // Deserializes size - 2 bytes from offset 2. size is the received length, which the packet
        // array may exceed.
        bool success = BinaryDeserializer.LoadFromMemory(message, packet, offset, (int)size - 2);
        if (success)
        {
            string msg = string.Format("Pick up spawned at ({0:0.0}, {1:0.0}, {2:0.0}) with type {3})", message.position.x, message.position.y, message.position.z, message.type.ToString());
            Logger.Log(LogChannels.Online, msg);

            // Puts the pick-up into the slot given by the host with the host's position and type.
            // The host sends these from SendInitialPickUps and OnPickUpRespawned.
            raceManager.PickUpManager.ForceRespawnPickUp(message.index, message.position, message.type);            
        }
        else
        {
            Logger.LogWarning(LogChannels.Online, "Error deserializing PickUpSpawnedMessage");
        }        
    }

    public void HandleRaceUpdateMessage(byte[] packet, uint size, ulong sender)
    {
        RaceUpdateMessage message = new RaceUpdateMessage();
        int offset = 2;
        // RaceUpdate uses its own unpacking from offset 2 instead of the BinaryDeserializer,
        // matching how ConvertRaceEventToByteArray packed it.
        bool success = message.UnpackMessage(packet, ref offset);
        if (!success)
        {
            Logger.LogWarning(LogChannels.Online, "Error unpacking race update message!");
            return;
        }

        // Updates are applied only while the lobby is synching, playing or waiting for players to
        // finish; in any other lobby state a valid update is ignored.
        if (lobby.State == OnlineLobbyState.Playing || lobby.State == OnlineLobbyState.SynchingRace || lobby.State == OnlineLobbyState.WaitingForPlayersToFinishRace)
        {
            // Add all player updates
            for (int i = 0; i < message.playerUpdates.Length; ++i)
            {
                PlayerUpdateMessage playerUpdate = message.playerUpdates[i];
                // Entries with an out-of-range index, or for a car whose input controller is not
                // an OnlineController, are ignored, so updates only reach remotely driven cars.
                LogicPlayer player = IsValidPlayerIndex(playerUpdate.playerIndex) ? raceManager.GetLogicPlayer(playerUpdate.playerIndex) : null;
                OnlineController onlineController = (player != null) ? player.CarComponent.inputController as OnlineController : null;
                if (onlineController != null)
                {
                    // The race time sent with the message is stored with each update; FixedUpdate
                    // later reads it as LastPlayerUpdateTime for the lag sample.
                    onlineController.SetLastPlayerUpdate(message.time, playerUpdate);
                }
            }
        }
    }

    public void HandlePlayerUpdate(byte[] packet, uint size, ulong sender)
    {
        DebugUtils.Assert(false, "Not implemented. Do we really need it since we have it as part of the RaceUpdate?");
    }

    public void HandlePlayerFinishedRace(byte[] packet, uint size, ulong sender)
    {
        PlayerFinishedRaceMessage message = new PlayerFinishedRaceMessage();
        bool success = BinaryDeserializer.LoadFromMemory(message, packet, 2, (int)size - 2);
        // A packet that fails to deserialize or has an invalid index is dropped without an ack, so
        // a client that sent it keeps resending from Update.
        if (success && IsValidPlayerIndex(message.playerIndex))
        {
            Logger.Log(LogChannels.Online, "Player " + message.playerIndex + " finished the race in time: " + message.time);
            raceManager.ForcePlayerFinishRace(message.playerIndex, message.time);

            // Recording the finish in the lobby state keeps every peer's view of finished players
            // the same as the RaceManager's.
            lobby.playersState[message.playerIndex].finishedRace = true;

            // We need to acknowledge that we received this message            
            if (lobby.IsLobbyOwner())
            {
                // Only the host acknowledges, replying to the sender alone with a header-only
                // packet.
                SendPlayerEventToPlayer(sender, PlayerEventMessageType.PlayerFinishedAck, null);
            }
        }
    }

    public void HandlePlayerFinishedAck(byte[] packet, uint size, ulong sender)
    {
        // The payload is not read. Setting the flag stops the client's resend loop in Update.
        playerFinishedAckReceived = true;
        ackTimer = -1f;
    }

    public void HandlePlayerAcquiredPowerUp(byte[] packet, uint size, ulong sender)
    {
        PlayerAcquiresPowerUpMessage message = new PlayerAcquiresPowerUpMessage();
        int offset = 2;
        bool success = BinaryDeserializer.LoadFromMemory(message, packet, offset, (int)size - 2);
        if (success)
        {
            string msg = string.Format("Player {0} picks up power-up (from pick up {1}) of type {2}", message.playerIndex, message.pickUpIndex, message.type.ToString());
            Logger.Log(LogChannels.Online, msg);

            // Skips the power-up grant when the index is out of range, but the pick-up below is
            // still updated.
            LogicPlayer player = IsValidPlayerIndex(message.playerIndex) ? raceManager.GetLogicPlayer(message.playerIndex) : null;
            if (player != null)
            {
                player.ForceAcquirePowerUp(message.type);
            }
            // @NOTE: This is needed for object poolers to be disabled please do not remove
            PickUpItem pickUp = raceManager.PickUpManager.GetPickUp(message.pickUpIndex);
            if (pickUp != null)
            {
                // Runs even when player is null because of a bad index, in which case
                // PickUpAcquired receives null.
                pickUp.PickUpAcquired(player);
            }
        }
        else
        {
            Logger.LogWarning(LogChannels.Online, "Error deserializing PlayerAcquiredPowerUp");
        }
    }

    public void HandlePlayerRespawned(byte[] packet, uint size, ulong sender)
    {
        PlayerRespawnedMessage message = new PlayerRespawnedMessage();
        int offset = 2;
        bool success = BinaryDeserializer.LoadFromMemory(message, packet, offset, (int)size - 2);
        if (success)
        {
            string msg = string.Format("Player {0} respawned in ({1:0.00}, {2:0.00}, {3:0.00}) at time {4:0.00} ({5:0.00})", message.playerIndex, message.position.x, message.position.y, message.position.z, message.time, raceManager.RaceTime);
            Logger.Log(LogChannels.Online, msg);

            LogicPlayer player = IsValidPlayerIndex(message.playerIndex) ? raceManager.GetLogicPlayer(message.playerIndex) : null;
            if (player != null)
            {
                // The car is rebuilt from position, forward direction and scalar speed, tagged
                // with RespawnReason.Online. The sender's time is only logged.
                player.RespawnPlayer(message.position, message.forward, message.speed, RespawnReason.Online);
            }
        }
        else
        {
            Logger.LogWarning(LogChannels.Online, "Error deserializing PlayerRespawnedMessage");
        }
    }

    public void HandlePlayerUsedBoost(byte[] packet, uint size, ulong sender)
    {
        PlayerUsedBoostMessage message = new PlayerUsedBoostMessage();
        int offset = 2;
        bool success = BinaryDeserializer.LoadFromMemory(message, packet, offset, (int)size - 2);
        if (success)
        {
            string msg = string.Format("Player {0} used boost at time {1:0.00} ({2:0.00})", message.playerIndex, message.time, raceManager.RaceTime);
            Logger.Log(LogChannels.Online, msg);
            
            // The sender's boost time is only logged. Any BoostTriggered raised on an Online car
            // reaches none of this class's handlers, because Init hooks only non-Online players.
            LogicPlayer player = IsValidPlayerIndex(message.playerIndex) ? raceManager.GetLogicPlayer(message.playerIndex) : null;
            Car car = (player != null) ? player.CarComponent : null;
            if (car != null)
            {
                car.StartBoosting();
            }
        }
        else
        {
            Logger.LogWarning(LogChannels.Online, "Error deserializing PlayerUsedBoostMessage");
        }
    }

    public void HandlePlayerUsedPowerUp(byte[] packet, uint size, ulong sender)
    {
        PlayerUsesPowerUpMessage message = new PlayerUsesPowerUpMessage();
        int offset = 2;
        bool success = BinaryDeserializer.LoadFromMemory(message, packet, offset, (int)size - 2);
        if (success)
        {
            string msg = string.Format("Player {0} used power up of type {1} at time {2:0.00} ({3:0.00})", message.playerIndex, message.type.ToString(), message.time, raceManager.RaceTime);
            Logger.Log(LogChannels.Online, msg);

            LogicPlayer player = IsValidPlayerIndex(message.playerIndex) ? raceManager.GetLogicPlayer(message.playerIndex) : null;
            if (player != null)
            {
                PowerUpManager powerUpMgr = player.PowerUpMgr;
                int targetPlayerIndex = message.playerTarget;
                LogicPlayer target = null;
                // A target of -1, or any value outside the player range, becomes a null target.
                if ((targetPlayerIndex >= 0) && targetPlayerIndex < raceManager.NumPlayers)
                {
                    target = raceManager.GetLogicPlayer(targetPlayerIndex);
                }

                powerUpMgr.ForceTriggerPowerUp(message.type, message.position, target);
            }
        }
        else
        {
            Logger.LogWarning(LogChannels.Online, "Error deserializing PlayerUsesPowerUpMessage");
        }
    }

    private bool IsValidPlayerIndex(int playerIndex)
    {
        // Used by every handler before it indexes players, because indices come straight from
        // network data.
        return playerIndex >= 0 && playerIndex < raceManager.NumPlayers;
    }
 #endregion


 #region Delegates
    public void OnPlayerFinishedRace(LogicPlayer p)
    {
        Logger.Log(LogChannels.Online, "Player " + p.playerIndex + " finished the race in time " + p.FinishTime + ". Broadcasting message!");

        // Stored in the lobby state first, because Update's client resend loop reads finishedRace
        // and finishTime from there.
        lobby.playersState[p.playerIndex].finishedRace = true;
        lobby.playersState[p.playerIndex].finishTime = p.FinishTime;

        PlayerFinishedRaceMessage message = new PlayerFinishedRaceMessage();
        message.playerIndex = p.playerIndex;
        message.time = p.FinishTime;

        BroadcastPlayerEvent(PlayerEventMessageType.PlayerFinishedRace, message);

        // Only clients wait for an acknowledgement: the flag is cleared and the first resend is
        // scheduled one second later. The host needs no ack.
        if (!lobby.IsLobbyOwner())
        {
            playerFinishedAckReceived = false;
            ackTimer = 1f;
        }
    }

    public void OnPickUpRespawned(PickUpManager manager, PickUpItem item)
    {
        // Clients ignore their own respawn events, so their pick-ups change only through the
        // host's PickUpSpawned messages.
        if (!lobby.IsLobbyOwner())
        {
            return;
        }

        PickUpSpawnedMessage message = new PickUpSpawnedMessage();
        message.index = manager.GetPickUpIndex(item);
        message.position = item.transform.position;
        message.type = item.PowerUp;

        BroadcastRaceEvent(RaceEventMessageType.PickUpSpawned, message);
    }

    public void OnPowerUpAcquired(LogicPlayer player, PickUpItem pickUp)
    {
        PlayerAcquiresPowerUpMessage message = new PlayerAcquiresPowerUpMessage();
        message.playerIndex = player.playerIndex;
        message.pickUpIndex = raceManager.PickUpManager.GetPickUpIndex(pickUp);
        // Reads the player's current power-up type, so it relies on the player already holding the
        // new power-up when PowerUpAcquired fires.
        message.type = player.CurrentPowerUpType;

        BroadcastPlayerEvent(PlayerEventMessageType.PlayerAcquiresPowerUp, message);
    }

    public void OnPlayerRespawned(LogicPlayer player)
    {
        PlayerRespawnedMessage message = new PlayerRespawnedMessage();
        message.playerIndex = player.playerIndex;
        message.time = raceManager.RaceTime;
        message.position = player.transform.position;
        message.forward = player.transform.forward;
        // Only the speed is sent; the receiver rebuilds the velocity from it and the forward
        // direction.
        message.speed = player.rigidbody.velocity.magnitude;

        BroadcastPlayerEvent(PlayerEventMessageType.PlayerRespawned, message);
    }

    public void OnStartBoosting(Car car)
    {
        PlayerUsedBoostMessage message = new PlayerUsedBoostMessage();
        message.playerIndex = car.logicPlayer.playerIndex;
        message.time = raceManager.RaceTime;

        BroadcastPlayerEvent(PlayerEventMessageType.PlayerUsedBoost, message);
    }

    public void OnPowerUpTriggered(LogicPlayer player, IPowerUp powerUp)
    {
        PlayerUsesPowerUpMessage message = new PlayerUsesPowerUpMessage();
        message.playerIndex = player.playerIndex;
        message.position = player.transform.position;
        message.time = raceManager.RaceTime;
        message.type = powerUp.Type;

        // -1 means no target. Only a Missile with a current target sends a player index, and the
        // receiver turns -1 back into null.
        message.playerTarget = -1;
        if (message.type == PowerUpType.Missile)
        {
            MissilePowerUp missile = powerUp as MissilePowerUp;
            if (missile != null && missile.CurrentTarget != null)
            {
                message.playerTarget = missile.CurrentTarget.playerIndex;
            }
        }

        BroadcastPlayerEvent(PlayerEventMessageType.PlayerUsedPowerUp, message);
    }
#endregion

    /// <summary>
    /// The lobby supplies the member list for broadcasts, the owner check that splits host and
    /// client duties, and the per-player finish state.
    /// </summary>
    private OnlineLobby lobby;

    //
    // Race Manager
    //
    private RaceManager raceManager;
    /// <summary>
    /// Set in Init to the Human player's index. Update uses it to read and resend the local finish.
    /// </summary>
    private int localPlayerIndex;
    /// <summary>
    /// Cleared when the local player finishes and set when the host's ack arrives; ShutDown resets
    /// it for the next race.
    /// </summary>
    private bool playerFinishedAckReceived = false;
    /// <summary>
    /// Seconds until the next finish-message resend; it is counted down only while a client waits
    /// for the ack.
    /// </summary>
    private float ackTimer = 0f;

    //
    // Rectification
    //
    private RectificationInfo[] playerRectifications;
    /// <summary>
    /// Running average of lag samples in seconds: FixedUpdate adds to it, Init clears it, and
    /// DebugRender displays it.
    /// </summary>
    private AvgCalculator lagAvg = new AvgCalculator(60);

    //
    // Others
    //
    private bool initialPickUpsSent = false;

}
