/*
 * Records a race into ReplayData and plays it back. StartRecording subscribes to every player's
 * respawn, elimination, power-up and boost-bar events. UpdateRecording adds a keyframe at most
 * every 0.1 s of race time and a state frame on each call, and FinishRecording unsubscribes.
 * StartReplay builds an indexer and listens to the data's RaceEvent. UpdateReplay advances time
 * and reinterpolates, the getters feed recorded inputs and states to players,
 * UpdateKeyframeSynching pulls drifting players back toward keyframes, and recorded events are
 * applied again. SaveReplay serializes to a timestamped file, and the save callback prunes the
 * folder to at most 10 files.
 */
using UnityEngine;
using System.IO;

public class ReplayManager
{
   public const float TimeBetweenKeyframes = 0.1f;

   public const float MaxDistanceToConsiderInSync    = 0.01f;
   /// <summary>
   /// Squared, so it can be compared with SqrMagnitude without a square root; it equals 0.0001.
   /// </summary>
   public const float MaxDistanceToConsiderInSyncSq  = MaxDistanceToConsiderInSync * MaxDistanceToConsiderInSync;
   /// <summary>
   /// Length in seconds of the blend that pulls a drifting player back to its recorded path.
   /// </summary>
   public const float TimeToGoBackToSync             = 0.5f;

   public const float TimeToNextRespawnToStopSynching = 0.5f;

   private RaceManager raceManager;

   ///<summary> Replay data that was saved in this or a previous session </summary>
   private ReplayData data;

   ///<summary> Counter to track time between replay keyframes </summary>
   private float lastKeyframeTime;

   // State variables
   private bool recording;
   private bool replaying;

   /// <summary> Instance for indexing the replay  </summary>
   private ReplayData.ReplayIndexer replayIndex;

   ///<summary> The interpolated keyframe state durign the replay  </summary>
   private ReplayData.KeyframeData interpKeyframe;

   ///<summary> The interpolated frame state durign the replay  </summary>
   private ReplayData.FrameStateData interpStateFrame;

   /// <summary>
   /// Seconds left in each player's pull-back blend; 0 means that player is not being synced.
   /// </summary>
   private float[] timeSynchingPlayers;


   // properties
   public ReplayData Data { get { return this.data; } }
   /// <summary>
   /// Reads 0 before any replay has started.
   /// </summary>
   public float ReplayTime { get { return this.replayIndex != null ? this.replayIndex.Time : 0.0f; } }

   public bool Recording         { get { return this.recording; } }
   public bool Replaying         { get { return this.replaying; } }
   public bool EndOfReplay       { get { return this.replaying && this.replayIndex != null && this.replayIndex.EndOfReplay; } }

   public ReplayManager( RaceManager raceManager )
   {
      this.raceManager  = raceManager;
      this.data         = new ReplayData();
   }

   public void StartRecording()
   {
      // The assert only reports; recording still starts during a replay.
      DebugUtils.Assert( !this.replaying, "We shouldn't start recording while a replay is taking place" );

      this.data.StartRecording( raceManager );
      this.lastKeyframeTime = 0.0f;
      // Each handler added here must be removed with the same delegate in FinishRecording;
      // otherwise a second recording would log every event twice.
      for( int i = 0; i < raceManager.NumPlayers; ++i ) {

      	raceManager.GetLogicPlayer( i ).PlayerRespawned += PlayerRespawned;
      	raceManager.GetLogicPlayer( i ).PlayerEliminated += PlayerEliminated;
      	raceManager.GetLogicPlayer( i ).PowerUpAcquired += PlayerAcquiredPowerUp;
      	raceManager.GetLogicPlayer( i ).GetComponent<Car>().BoostBarFull += PlayerBoostBarFull;
      }

      this.recording = true;
   }

   public void UpdateRecording()
   {
      // add keyframe if necessary
      float currentTime = raceManager.RaceTime;
      // With a keyframe at 0.0 and frames at 0.05 and 0.1, the next keyframe lands at 0.1. Because
      // the stamp is the current time rather than +0.1, spacing stretches with frame time.
      if( currentTime - lastKeyframeTime >= TimeBetweenKeyframes ) {
         
         this.data.AddKeyframe( raceManager );
         this.lastKeyframeTime = currentTime;
      }
      
      // append frame data
      this.data.AddStateFrame( raceManager );  
   }

   public void FinishRecording()
   {
      for( int i = 0; i < raceManager.NumPlayers; ++i ) {

      	raceManager.GetLogicPlayer( i ).PlayerRespawned -= PlayerRespawned;
      	raceManager.GetLogicPlayer( i ).PlayerEliminated -= PlayerEliminated;
      	raceManager.GetLogicPlayer( i ).PowerUpAcquired -= PlayerAcquiredPowerUp;
      	raceManager.GetLogicPlayer( i ).GetComponent<Car>().BoostBarFull -= PlayerBoostBarFull;
      }

      this.recording = false;
   }

   public void StartReplay()
   {
      DebugUtils.Assert( !recording, "We shouldn't start replaying if the recording isn't finished" );

      this.replaying     = true;

      // init replay index and interpolated frame
      this.replayIndex           = new ReplayData.ReplayIndexer( data );
      // Sized by the current player count, which must match the count in the recorded data for the
      // keyframe arrays indexed later.
      this.timeSynchingPlayers   = new float[raceManager.NumPlayers];
      for( int i = 0; i < timeSynchingPlayers.Length; ++i ) {

         timeSynchingPlayers[i] = 0.0f;
      }

      // Interpolates at time 0 before the race manager is prepared, so state is available from the
      // first replay frame.
      this.interpKeyframe      = replayIndex.InterpolateKeyframe();
      this.interpStateFrame    = replayIndex.InterpolateStateFrames();

      // prepare the race manager for the replay
      raceManager.PrepareForReplay();

      // let's subscribe to the events of interest
      data.RaceEvent       += ReplayRaceEventTriggered;
   }

   public void UpdateReplay()
   {
      // Advances by frame delta, so playback runs at real-time speed.
      replayIndex.Time             += Time.deltaTime;
      this.interpKeyframe           = replayIndex.InterpolateKeyframe();
      this.interpStateFrame         = replayIndex.InterpolateStateFrames();
   }

   public void UpdateKeyframeSynching()
   {
      // Once the replay has ended, no player is synced any more.
      if( replayIndex.EndOfReplay ) {
         return;
      }

      float dt             = Time.deltaTime;

      int numPlayers       = timeSynchingPlayers.Length;
      for( int i = 0; i < numPlayers; ++i ) {

         // This first pass only starts a blend for players not already blending, so a running
         // blend is never restarted.
         if( timeSynchingPlayers[i] == 0.0f ) {

            // check if we are too away from where we should be. If so, activate the time synch.
            LogicPlayer player   = raceManager.GetLogicPlayer( i );
            float distSq         = Vector3.SqrMagnitude( interpKeyframe.playerPositions[i] - player.transform.position );

            // A blend starts only if the next recorded respawn is more than 0.5 s away, so a blend
            // never runs into a respawn.
            float timeToRespawn  = replayIndex.NextPlayerRespawnTime[i] - replayIndex.Time;

            if( distSq >= MaxDistanceToConsiderInSyncSq && timeToRespawn > TimeToGoBackToSync ) {

               timeSynchingPlayers[i]  = TimeToGoBackToSync;
            }
         }
      }

      for( int i = 0; i < numPlayers; ++i ) {

         if( timeSynchingPlayers[i] > 0.0f ) {
        
            timeSynchingPlayers[i] -= dt;
            if( timeSynchingPlayers[i] <= 0.0f ) {
               timeSynchingPlayers[i] = 0.0f;
            }

            // The factor rises from near 0 to 1 as the timer runs out. For example, 0.48 s left
            // gives 0.04. Each frame blends from the current pose, so the player converges faster
            // than linearly and lands exactly on the keyframe when the factor is 1.
            float lerpFactor = 1.0f - timeSynchingPlayers[i] / TimeToGoBackToSync;
            
            // do the interpolation
            LogicPlayer player = raceManager.GetLogicPlayer( i );
            // Moved through the rigidbody; the velocity is also blended toward the recorded one
            // below.
            player.rigidbody.MovePosition( Vector3.Lerp( player.transform.position , interpKeyframe.playerPositions[ i ] , lerpFactor ) );
            player.rigidbody.MoveRotation( Quaternion.Slerp( player.transform.rotation, interpKeyframe.playerOrientations[ i ] , lerpFactor ) );

            player.rigidbody.velocity = Vector3.Lerp( player.rigidbody.velocity, interpKeyframe.playerVelocities[i], lerpFactor );
         }
      }
   }

   public void FinishReplay()
   {
      // Must match the subscription made in StartReplay.
      data.RaceEvent       -= ReplayRaceEventTriggered;
      
      this.replaying       = false;
   }

   public void RestartReplay()
   {
      // Rewinds to the start, clears all blends and reinterpolates; the RaceEvent subscription
      // from StartReplay stays in place.
      this.replayIndex.Reset();
      for( int i = 0; i < timeSynchingPlayers.Length; ++i ) {

         timeSynchingPlayers[i] = 0.0f;
      }

      this.interpKeyframe      = replayIndex.InterpolateKeyframe();
      this.interpStateFrame    = replayIndex.InterpolateStateFrames();

      // prepare the race manager for the replay
      raceManager.PrepareForReplay();
   }

   public void GetInterpolatedPlayerInputs( int playerIndex, out float throttle, out float brake, out float steering, 
                                                out bool handbrake, out bool triggerBoost, out bool triggerPowerUp )
   {
      // Outside a replay, the inputs are neutral with the handbrake on.
      if( replaying ) {

         interpStateFrame.GetThrottleBrake( playerIndex,  out throttle, out brake );
         steering       = interpStateFrame.GetSteering( playerIndex );
         interpStateFrame.GetFlagInputs( playerIndex, out handbrake, out triggerBoost, out triggerPowerUp );
      }
      else {

         throttle = 0.0f;
         brake    = 0.0f;
         steering = 0.0f;
         handbrake   = true;
         triggerBoost = false;
         triggerPowerUp = false;
      }
   }

   public void GetInterpolatedVehicleState( int playerIndex, out Vector3 position, out Quaternion orientation, out Vector3 velocity )
   {
      position       = interpKeyframe.playerPositions[playerIndex];
      orientation    = interpKeyframe.playerOrientations[playerIndex];
      velocity       = interpKeyframe.playerVelocities[playerIndex];
   }

   private void ReplayRespawnPlayer( ReplayData.RespawnEventData respawnData )
   {  
      // find the players
      LogicPlayer player   = raceManager.GetLogicPlayer( respawnData.playerIndex );

      // reconstruct parameters from the replay data
      Vector3 f            = respawnData.respawnOrientation * Vector3.forward;

      // respawn as there were in the original recording
      player.RespawnPlayer( respawnData.respawnPosition, f, respawnData.respawnSpeed, RespawnReason.Replay );
   }

   private void ReplayPlayerElimination( ReplayData.EliminationEventData eliminationData )
   {
      // find the player
      LogicPlayer player   = raceManager.GetLogicPlayer( eliminationData.playerIndex );

      // notify of elimination
      player.NotifyPlayerEliminated();
   }

   private void ReplayPlayerAcquirePowerUp( ReplayData.PowerUpAcquiredData powerUpData )
   {
      // find the player
      LogicPlayer player        = raceManager.GetLogicPlayer( powerUpData.playerIndex );

      // force the player to acquire the power up
      player.ForceAcquirePowerUp( powerUpData.powerUpType );
   }

   private void ReplayPlayerBoostBarFull( ReplayData.BoostBarFullData boostBarData )
   {
      LogicPlayer player        = raceManager.GetLogicPlayer( boostBarData.playerIndex );
      Car         car           = player.GetComponent<Car>();

      // Recorded only as a "full" event, so the bar is set straight to its full value.
      car.BoostBar = 1.0f;
   }

   public void SaveReplay()
   {
      string replayFilename = GetReplayFilename();
      string replayDir = GetReplayDirectory();
      string replayFullpath = Path.Combine( replayDir, replayFilename );

      // Serializes into a 10 MiB buffer; if saving to memory fails, nothing is written and a
      // warning is logged.
      BinarySerializer serializer   = new BinarySerializer( 10 * 1024 * 1024 );
      byte[] replayBuffer;
      bool success = serializer.SaveToMemory( data, out replayBuffer );
      if( success ) {

         // OnFinishedSavingFile runs when the save job completes and prunes older replays.
         SaveSystem.Save( replayFullpath, replayBuffer, false, true, OnFinishedSavingFile );
      }
      else {

         Debug.LogWarning( "Error saving replay info to file! " + replayFilename );
         return;
      }      
   }

   private string GetReplayFilename()
   {
      // Produces names like replay_<hash>_YYYYMMDD_HHMMSS.bin, so one user's files sort by time.
      uint userId = Utils.Hash( GameSetupInfo.Instance.User.Name );
      System.DateTime date = System.DateTime.Now;
      string replayFilename = string.Format( "replay_{0}_{1:0000}{2:00}{3:00}_{4:00}{5:00}{6:00}.bin", 
                                             userId, date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second );
      return replayFilename;
   }

   private string GetReplayDirectory()
   {
      // A failure to create the directory is only logged; the path is still returned and used.
      string replayDir  = Path.Combine( GameConstants.SaveDirectory, "Replays" );
      try {

         if( !Directory.Exists( replayDir ) ) {

            Directory.CreateDirectory( replayDir );
         }
      }
      catch( System.Exception e ) {

         Debug.Log( e.ToString() );
         Debug.LogError( "Error creating the directory where the user info is to be serialized: " + replayDir);
      }      

      return replayDir;
   }

   private void CheckReplayFilesInDir( string directory )
   {
      // Counts every file in the folder, not only replays.
      string[] filenames   = Directory.GetFiles( directory );
      // Up to 10 files are kept; an 11th triggers deletion of exactly one file.
      if( filenames.Length <= 10 ) {
         return;
      }

      // The user hash comes before the timestamp, so sorted order is oldest-first only among files
      // of the same user.
      System.Array.Sort( filenames );

      // remove the first file after sorting, it's among the oldest saved
      File.Delete( filenames[0] );
   }

   #region race event triggers
   public void PlayerRespawned( LogicPlayer player )
   {
      float speed = player.rigidbody.velocity.magnitude; // speed is only keept in the Z axis. Take the total
      // Stores position, full rotation and total speed at race time; ReplayRespawnPlayer rebuilds
      // the direction from the rotation.
      data.AddRespawnEvent( player.playerIndex, raceManager.RaceTime, player.transform.position, player.transform.rotation, speed );
   }

   public void PlayerEliminated( LogicPlayer player )
   {
      data.AddEliminationEvent( player.playerIndex, raceManager.RaceTime, player.transform.position, player.transform.rotation );
   }

   public void PlayerAcquiredPowerUp( LogicPlayer player, PickUpItem pickUp )
   {
      // Records the type the player holds when the event fires.
      data.AddPowerUpAcquiredEvent( player.playerIndex, raceManager.RaceTime, player.CurrentPowerUpType );
   }

   public void PlayerBoostBarFull( Car car )
   {
      LogicPlayer player         = car.logicPlayer;
      data.AddBoostBarFullEvent( player.playerIndex, raceManager.RaceTime );
   }
   #endregion 


   #region Race Events
   public void ReplayRaceEventTriggered( ReplayData.RaceEventData data )
   {
      // Events raised while not replaying are ignored.
      if( !replaying ) {
         return;
      }

      // Type picks the subclass to cast to; `as` yields null if the object is not that subclass.
      switch( data.Type ) {

         case ReplayData.RaceEventType.Respawn: {
               ReplayData.RespawnEventData respawn = data as ReplayData.RespawnEventData;
               ReplayRespawnPlayer( respawn );
            } break;

         case ReplayData.RaceEventType.PowerUpAcquired: {
               ReplayData.PowerUpAcquiredData powerUpAcquired = data as ReplayData.PowerUpAcquiredData;
               ReplayPlayerAcquirePowerUp( powerUpAcquired );
            } break;

         case ReplayData.RaceEventType.BoostBarFull: {
               ReplayData.BoostBarFullData boostBarFull = data as ReplayData.BoostBarFullData;
               ReplayPlayerBoostBarFull( boostBarFull );
            } break;

         case ReplayData.RaceEventType.Elimination: {
               ReplayData.EliminationEventData playerElimination = data as ReplayData.EliminationEventData;
               ReplayPlayerElimination( playerElimination );
            } break;

         // An unknown event type is only reported by the assert, and nothing is applied.
         default: DebugUtils.Assert( false, "Unknown race event type: " + data.Type ); break;
      }
   }
   #endregion race events

   #region saving callbacks
   public void OnFinishedSavingFile( SaveSystem.SaveJob job, SaveResult result )
   {     
      // Prunes the folder the saved file was written to.
      string dir = Path.GetDirectoryName( job.filename );
      CheckReplayFilesInDir( dir );
   }
   #endregion
}
