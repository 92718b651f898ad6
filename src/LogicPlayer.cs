/*
 * Tracks one racer's game state each frame. It locates the car on the track and turns wraps of the
 * lap fraction into lap counts. It runs the stuck, power-up and respawn helpers, watches the race
 * order, gathers stats and decides when this player's race is over. Results go out through events,
 * and the object also subscribes to its own events in OnEnable. Respawning takes two steps:
 * RespawnPlayer stores the target and a delay, and Update calls DoRespawnPlayer once the delay
 * runs out.
 */
using UnityEngine;
using System.Collections.Generic;

public class LogicPlayer : DebugRenderObj {
	/// <summary>
	/// Starts at -1, so the first crossing of the start line brings it to 0 and raises
	/// StartLineCrossed rather than LapFinished.
	/// </summary>
	private int lapsFinished = -1;

	/// <summary>
	/// Holds this player's index in RaceManager.PlayersSortedByPos from the previous update. It
	/// stays -1 until the player is first found, which prevents an overtake event on the first
	/// update.
	/// </summary>
	private int lastPositionInRace = -1;

	public Track track;
	public int playerIndex;

	public ParticleSystem pickUpPowerUpFX;

	public Transform carLights;

	private Vector2 trackUV;
	private Vector2 linkUV;
	private TrackLink currentLink;

	private float progressInLap;
	private int leaderboardPos;

	public enum PlayerState {
		Paused,
		Playing,
		Finished,
		InReplay,
		Count
	}

	/// <summary>
	/// The largest change in lap fraction accepted in one update. Bigger jumps are ignored unless
	/// they are a forward wrap past the start line.
	/// </summary>
	public const float MaxStepForwardInTick = 0.2f;
	public const int NumIterationsTrackPosUpdate = 2;
	
	public event LogicPlayerNotification LapFinished;
	public event LogicPlayerNotification StartLineCrossed;
	public event LogicPlayerNotification PlayerRespawned;
	public event PowerUpAcquiredNotification PowerUpAcquired;
	public event LogicPlayerNotification PlayerEliminated;
	public event LogicPlayerNotification PlayerFinishedRace;
	public event PlayerOvertakenNotification PassedAnotherPlayer;

	private LogicPlayer.PlayerState state;

	public PlayerState State {
		get { return state; }
		internal set { state = value; }
	}

	public Vector2 TrackUV {
		get { return trackUV; }
	}

	public Vector2 LinkUV {
		get { return linkUV; }
	}

	public TrackLink CurrentLink {
		get { return currentLink; }
	}

	private bool finished;

	private bool isEliminated;

	public bool Stuck {
		// True when the stuck manager reports it, or when input asks for a respawn while the
		// respawn controller is idle.
		get { return stuckMgr.Stuck || (car.inputController.ForceRespawn && respawnController.CurrentState == global::RespawnController.State.Idle); }
	}

	public RespawnReason StuckReason {
		get { return stuckMgr.Reason; }
	}
	
	public int LapsFinished {
		get { return lapsFinished; }
	}
	
	public float ProgressInLap {
		get { return progressInLap; }
	}
	
	public bool Finished {
		get { return finished; }
		// Only a change from false to true is accepted, and it stamps finishTime with the current
		// totalTime and sets state to Finished. Setting false on a finished player only asserts.
		internal set {
			if(finished != value) {
				if(!finished && value) {
					finished = value;
					finishTime = totalTime;
					state = LogicPlayer.PlayerState.Finished;
				} else {
					DebugUtils.Assert(false, "Do we want to change the status of a finished player (to not finished)?!");
				}
			}
		}
	}

	public bool IsEliminated {
		get { return isEliminated; }
	}

	public bool InReplay {
		get { return state == LogicPlayer.PlayerState.InReplay; }
	}

	List<float> lapTimes;
	float totalTime;
	float lastLapFinishTime;

	public List<float> LapTimes {
		get { return lapTimes; }
	}
	
	public float TotalTime {
		get { return totalTime; }
	}

	private float finishTime;

	public float FinishTime {
		get { return finishTime; }
		internal set { finishTime = value; }
	}

	public float RaceProgress {
		get {
			// Before finishing, this is laps plus lap fraction, so 2 laps and 0.4 gives 2.4. Once
			// finishTime is set, it reports whole laps only.
			if(finishTime == 0.0f) {
				return (lapsFinished + progressInLap);
			} else {
				return lapsFinished;
			}
		}
	}
	
	public int LeaderboardPos {
		get { return leaderboardPos; }
		set { leaderboardPos = value; }
	}

	Car car;

	RaceStats stats;
	float distanceDrifted = 0.0f;
	float timeJumped = 0.0f;

	RaceManager raceManager;

	CarStuckManager stuckMgr;
	PowerUpManager powerUpMgr;
	RespawnController respawnController;

	CarSoundController soundController;

	private bool enableRespawnFades;
	private bool respawning;
	private float respawnTimer;
	private RespawnReason respawnReason;
	private Vector3 respawnPos;
	private Vector3 respawnDir;
	private float respawnSpeed;

	public float randomPartToFakeResults = 0.05f;
	public float respawnFadeToBlackTime = 0.25f;

	public PowerUpManager PowerUpMgr {
		get { return powerUpMgr; }
	}

	public PowerUpType CurrentPowerUpType {
		get { return powerUpMgr.CurrentPowerUpType; }
	}
	
	public InputType InputType {
		get { return car.InputType; }
	}

	public bool IsAIPlayer {
		get {
			switch(car.InputType) {
				case InputType.Online: return raceManager.IsRemoteAIPlayer(playerIndex);
				case InputType.AI: return true;
				default: return false;
			}
		}
	}

	public bool IsLocalPlayer {
		get {
			return car.InputType != InputType.AI && car.InputType != InputType.Online;
		}
	}

	public Car CarComponent {
		get { return car; }
	}

	public RespawnController RespawnController {
		get { return respawnController; }
	}

	internal bool DebugRenderPlayerLogic;

	private void Start() {

		DebugUtils.Assert(track != null, "You need to set the track to the player to be able to update it's track position!");

		lapsFinished = -1;
		progressInLap = 0.0f;
		lapTimes = new List<float>();
		totalTime = 0.0f;
		lastLapFinishTime = 0.0f;

		// Respawn fades are used only for player 0, in non-online games, with at most one local
		// human player.
		enableRespawnFades = (playerIndex == 0) && (GameSetupInfo.Instance.GameType != GameType.Online) && (GameSetupInfo.Instance.NumLocalHumanPlayers <= 1);

		car = GetComponent<Car>();
		soundController = GetComponent<CarSoundController>();

		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;

		// These helpers are built around this player and must exist before Update runs. The
		// power-up trigger event feeds the powerUpsUsed stat.
		stuckMgr = new CarStuckManager(this);
		powerUpMgr = new PowerUpManager(this);
		respawnController = new global::RespawnController(this);
		powerUpMgr.PowerUpTriggered += OnPowerUpTriggered;

		// Car lights are shown only on night levels. At quality level 2 or above each light is
		// forced to per-pixel rendering, and every light's intensity is halved, including lights
		// on inactive children.
		if(carLights != null && raceManager != null) {
			carLights.gameObject.SetActive(raceManager.isNightLevel);
			Light[] carLightsList = carLights.GetComponentsInChildren<Light>(true);
			for(int i = 0; i < carLightsList.Length; ++i) {
				if(QualitySettings.GetQualityLevel() >= 2) {
					carLightsList[i].renderMode = LightRenderMode.ForcePixel;
				}
				carLightsList[i].intensity = carLightsList[i].intensity * 0.5f;
			}
		}
	
	}

	private void Update() {

		if(!finished && raceManager != null) {
			// update the total time while the player is still racing
			totalTime = raceManager.RaceTime;
		}

		float dt = Time.deltaTime;
		// While paused, the position search covers the whole track instead of working from the
		// current link.
		bool useAllTrack = (state == LogicPlayer.PlayerState.Paused);

		UpdateTrackPosition(useAllTrack);

		if(state != LogicPlayer.PlayerState.Paused) {
			stuckMgr.Update();
			powerUpMgr.Update();
			respawnController.Update();
			UpdatePositionInRace();

			if(!InReplay && !finished) {
				UpdateRaceStats(dt);
			}

			// RaceFinished sets finished itself, so this block runs at most once. It fixes
			// finishTime and records whether the car was both drifting and boosting at that
			// moment.
			if(!finished && RaceFinished()) {
				finishTime = totalTime;
				finished = true;
				finishedRaceBoostingAndDrifting = car.drifting && car.boosting;

				if(PlayerFinishedRace != null) {
					PlayerFinishedRace(this);
				}
			}

			if(respawning) {
				respawnTimer -= dt;
				if(respawnTimer <= 0.0f) {
					DoRespawnPlayer();
				}
			}
		}

	}

	/// <summary>
	/// The player listens to its own events, so while it is enabled LapFinished has a listener and
	/// OnLapFinished runs for every completed lap.
	/// </summary>
	private void OnEnable() {
		LapFinished += OnLapFinished;
		PassedAnotherPlayer += OnPassedAnotherPlayer;
	}

	private void OnDisable() {
		LapFinished -= OnLapFinished;
		PassedAnotherPlayer -= OnPassedAnotherPlayer;
	}
	
	private void OnTriggerEnter(Collider other) {
		PickUpItem pickUp = other.GetComponent<PickUpItem>();
		// Pickups are ignored for Online cars. A trigger tagged Respawn instead tells the stuck
		// manager that the car entered an outside trigger volume.
		if(pickUp != null && pickUp.Available && car.InputType != InputType.Online) {
			powerUpMgr.AcquirePowerUp(pickUp);
			if(pickUpPowerUpFX != null) {
				pickUpPowerUpFX.Play(true);
			}
			if(PowerUpAcquired != null) {
				PowerUpAcquired(this, pickUp);
			}
		} else if(other.gameObject.tag == "Respawn") {
			stuckMgr.EnterOutsideTriggerVolume();
		}
	}

	public override void DebugRender() {
		if(DebugRenderPlayerLogic) {
			Vector3 posTrack = track.GetPoint(trackUV);
			DrawHelper.DrawCircle(posTrack, new Vector3(0.0f, 1.0f, 0.0f), 3.0f, new Color(1.0f, 0.8f, 0.4f));

			DrawHelper.DrawTextLine("Player " + playerIndex + ". Lap = " + lapsFinished + " - " + progressInLap +
			                        " (link " + track.GetLinkIndex(currentLink) + " - " + linkUV + ") - TrackUV = " + trackUV);

			string times = "Lap Times: ";
			foreach(float t in lapTimes) {
				times += t + ", ";
			}
			DrawHelper.DrawTextLine(times);
		}
	}

	public void RespawnPlayer(Vector3 pos, Vector3 forward, float speed, RespawnReason reason) {
		respawning = true;
		respawnPos = pos;
		respawnDir = forward;
		respawnSpeed = speed;
		respawnReason = reason;
		// With fades, the actual move waits respawnFadeToBlackTime while the screen goes black.
		// Otherwise the timer is zero and the move happens on the next unpaused Update. Replay
		// respawns never fade.
		if(enableRespawnFades && reason != RespawnReason.Replay) {
			respawnTimer = respawnFadeToBlackTime;
			FadeEffect.Instance.StartFadeToBlack(respawnFadeToBlackTime, null);
		} else {
			respawnTimer = 0.0f;
		}

		if(IsLocalPlayer && DefaultSoundEffects.Instance != null && DefaultSoundEffects.Instance.respawnSound != null) {
			soundController.PlayRaceEventSound(DefaultSoundEffects.Instance.respawnSound, DefaultSoundEffects.Instance.respawnVolume);
		}
	}

	private void DoRespawnPlayer() {
		Vector3 pos = transform.position;
		transform.rotation = Quaternion.LookRotation(respawnDir, Vector3.up);
		transform.position = respawnPos + (Vector3.up * 0.1f);

		stuckMgr.CarRespawned();
		car.ResetCar();
		
		rigidbody.velocity = respawnDir * respawnSpeed;

		// Uses a full-track search, since the car may now be far from its previous link.
		UpdateTrackPosition(true);

		ThirdPersonCamera[] cameras = raceManager.CameraManager.ThirdPersonCameras;
		int cameraIndex = raceManager.GetCameraIndex(playerIndex);
		// The camera is reset only when the index matches an existing third-person camera, so an
		// index of -1 is skipped.
		if(cameraIndex >= 0 && cameraIndex < cameras.Length) {
			ThirdPersonCamera camera = raceManager.CameraManager.ThirdPersonCameras[cameraIndex];
			camera.ResetCamera();
		}

		// In stats-gathering races, a single respawn ends the player's run.
		if(GameSetupInfo.Instance.RaceType == RaceType.StatsGathering) {
			finished = true;
		}

		if(PlayerRespawned != null) {
			PlayerRespawned(this);
		}

		MetricsManager.Instance.RecordMetricsEvent(new PlayerRespawnMetrics(this, respawnPos, pos));

		if(enableRespawnFades) {
			FadeEffect.Instance.StartFadeFromBlack(respawnFadeToBlackTime, null);
			raceManager.ShowHUDMessage(0, RespawnManager.GetLocalizedRespawnReasonMsg(respawnReason), 3.0f);
		}

		respawning = false;
	}

	public void Reset() {

		gameObject.SetActive(true);

		// Returns the player to pre-race values: lap count -1, empty lap times, not finished and
		// paused. Clearing currentLink forces the next UpdateTrackPosition to search the whole
		// track.
		lapsFinished = -1;
		progressInLap = 0.0f;
		lapTimes = new List<float>();
		totalTime = 0.0f;
		lastLapFinishTime = 0.0f;

		finished = false;
		finishTime = 0.0f;
		isEliminated = false;
		state = LogicPlayer.PlayerState.Paused;

		currentLink = null;

		respawnController.Reset();
		stuckMgr.Reset();

	}

	public void NotifyPlayerEliminated() {
		// Goes through the Finished setter, so finishTime is stamped and state becomes Finished
		// before the elimination sequence starts.
		Finished = true;
		isEliminated = true;
		respawnController.StartEliminationSequence();
		if(PlayerEliminated != null) {
			PlayerEliminated(this);
		}
	}

	public void PrepareForReplay() {

		// Lap counts and lap times are left unchanged. The position is found again over the whole
		// track, and then the lap fraction is set to zero.
		State = LogicPlayer.PlayerState.InReplay;
		gameObject.SetActive(true);
		respawnController.Reset();
		powerUpMgr.Reset();
		currentLink = null;
		InitializePosition();
		progressInLap = 0.0f;
		isEliminated = false;

	}

	void UpdateRaceStats(float dt) {

		if(stats == null) {
			return;
		}

		// calculate distance raced
		stats.distanceRaced = RaceProgress * track.TrackLength;

		// if we are drifting we have a more complex calculation
		// to see how much distance was covered drifting
		if(car.drifting) {
			// Only horizontal speed counts toward drift distance, added each frame as |v| * dt.
			Vector3 v = rigidbody.velocity;
			v.y = 0.0f;
			float dist = (v * dt).magnitude;
			distanceDrifted += dist;
			stats.distanceDrifted += dist;
		} else if(distanceDrifted != 0.0f) {
			stats.longestDrift = Mathf.Max(stats.longestDrift, distanceDrifted);
			distanceDrifted = 0.0f;
		}

		if(car.jumping) {
			timeJumped += dt;
			stats.timeInAir += dt;
		} else if(timeJumped != 0.0f) {
			stats.longestJump = Mathf.Max(stats.longestJump, timeJumped);
			timeJumped = 0.0f;
		}

		if(car.boosting) {
			stats.timeBoosting += dt;
		}
	}

	private bool finishedRaceBoostingAndDrifting;
	public bool FinishedRaceBoostingAndDrifting { 
		get { return finishedRaceBoostingAndDrifting; }
	}

	public RaceStats Stats {
		get { return stats; }
		set { stats = value; }
	}

	public bool Respawning {
		get { return respawning; }
	}

	private void InitializePosition() {
		// Runs a full-track search that fills currentLink and linkUV. The lap fraction starts at
		// trackUV.y, and no lap is counted.
		trackUV = track.FindTrackPositionAllTrack(transform.position, out currentLink, out linkUV);
		progressInLap = trackUV.y;
	}
	
	void UpdateTrackPosition(bool useAllTrack) {
		if(currentLink == null) {
			InitializePosition();
		}
		
		// Updates incrementally from the current link using NumIterationsTrackPosUpdate
		// iterations, or does a full search when useAllTrack is set.
		trackUV = track.UpdateTrackPosition(transform.position, ref currentLink, ref linkUV, NumIterationsTrackPosUpdate, useAllTrack);

		float newProgressInLap = trackUV.y;

		// A change within ±0.2 counts as normal driving. A forward wrap is accepted when the new
		// value is more than 0.8 below the old one: 0.95 to 0.1 gives 1.1 < 1.15 and counts a lap.
		// A backward wrap such as 0.05 to 0.95 fails both tests, so progress and laps stay
		// unchanged.
		if(newProgressInLap < progressInLap + MaxStepForwardInTick && newProgressInLap > progressInLap - MaxStepForwardInTick) {
			progressInLap = newProgressInLap;
		} else if(1.0f + newProgressInLap < progressInLap + MaxStepForwardInTick) {
			progressInLap = newProgressInLap;
			lapsFinished++;
			// The first increment, from -1 to 0, is the start-line crossing. Later increments are
			// completed laps.
			if(LapFinished != null && lapsFinished > 0) {
				LapFinished(this);
			} else if(StartLineCrossed != null && lapsFinished == 0) {
				StartLineCrossed(this);
			}
		}
	}

	void UpdatePositionInRace() {
		if(raceManager == null) {
			return;
		}
		
		List<LogicPlayer> sortedPlayers = raceManager.PlayersSortedByPos;
		// pos is -1 when this player is not in the sorted list, and then nothing changes.
		int pos = sortedPlayers.IndexOf(this);

		if(pos >= 0) {
			// A smaller index than last time counts as an overtake, and the player now directly
			// behind is reported as passed. For example, moving from index 3 to 2 reports the
			// player at index 3. Losing places raises nothing.
			if(pos < lastPositionInRace && lastPositionInRace >= 0) {
				if(PassedAnotherPlayer != null) {
					int nextIndex = pos + 1;
					if(nextIndex < sortedPlayers.Count) {
						PassedAnotherPlayer(this, sortedPlayers[nextIndex]);
					}
				}
			}
			lastPositionInRace = pos;
		}
	}

	/// <summary>
	/// This is not a pure query: it sets finished when the race type's end condition is met, and
	/// once finished it keeps returning true. Elimination and Evade leave the flag unchanged here.
	/// </summary>
	public bool RaceFinished() {
		if(finished) {
			return true;
		}

		GameSetupInfo info = GameSetupInfo.Instance;

		// check if finished based on the type of race
		switch(info.RaceType) {
			case RaceType.Race: {
				finished = lapsFinished >= info.NumLaps;
			} break;

			case RaceType.TimeTrial: {
				finished = lapsFinished >= info.NumLaps;
			} break;

			case RaceType.Elimination: {
				//player is eliminated after X seconds, not when race is over
			} break;

			case RaceType.Evade: {
				//player is eliminated after X seconds, not when race is over
			} break;

			case RaceType.TimeAttack: {
				finished = lapsFinished >= info.NumLaps || raceManager.TimeLeft <= 0.0f;
			} break;

			case RaceType.StatsGathering: {
				finished = raceManager.RaceTime >= 30.0f;
			} break;

			default: {
				DebugUtils.Assert(false, "Unknown race type: " + info.RaceType);
				finished = true;
			} break;
		}

		return finished;
	}

	public void ForceFinishRace() {
		// Sets a finishTime for a player whose race is cut short, then marks the player finished
		// and raises PlayerFinishedRace.
		switch(GameSetupInfo.Instance.RaceType) {
			case RaceType.Race: {
				finishTime = CalculateFakeFinalTime();
			} break;
				
			case RaceType.TimeTrial: {
				finishTime = CalculateFakeFinalTime();
			} break;
				
			case RaceType.Elimination: {
				// This is the time at which this leaderboard position would be eliminated. With 8
				// players and leaderboardPos 5, qualificationPosToFinish is 2, which gives
				// timeForFirstElimination + 2 * timeBetweenEliminations.
				int qualificationPosToFinish = (GameSetupInfo.Instance.NumPlayers - leaderboardPos) - 1;
				finishTime = raceManager.timeForFirstElimination + qualificationPosToFinish * raceManager.timeBetweenEliminations;
			} break;
				
			case RaceType.Evade: {
				int qualificationPosToFinish = (GameSetupInfo.Instance.NumPlayers - leaderboardPos) - 1;
				finishTime = raceManager.timeForFirstElimination + qualificationPosToFinish * raceManager.timeBetweenEliminations;
			} break;
				
			case RaceType.TimeAttack: {
				DebugUtils.Assert(false, "Faking a result in time attack?!");
				finishTime = totalTime;
			} break;

			case RaceType.StatsGathering: {
				finishTime = totalTime;
			} break;
				
			default: {
				DebugUtils.Assert(false, "Unknown race type: " + GameSetupInfo.Instance.RaceType);
			} break;
		}

		finished = true;
		state = LogicPlayer.PlayerState.Finished;

		if(PlayerFinishedRace != null) {
			PlayerFinishedRace(this);
		}
	}

	public void ForceAcquirePowerUp(PowerUpType powerUpType) {
		powerUpMgr.ForceAcquirePowerUp(powerUpType);
	}

	float CalculateFakeFinalTime() {
		// At least 1% of a lap, so a player that has not crossed the start line (lapsFinished -1)
		// still gets a long positive time.
		float lapProgress = Mathf.Max(lapsFinished + progressInLap, 0.01f);
		float totalLaps = GameSetupInfo.Instance.NumLaps;

		// Extrapolates the average time per lap so far over the remaining laps. With totalTime 90,
		// 1 lap plus 0.5 progress, and 3 laps, that is 60 per lap with 1.5 laps left, so 90 more
		// seconds. This is scaled by 1.0 to 1.05, giving a finish time of 180 to 184.5.
		float timePerLap = totalTime / lapProgress;
		float timeRemainingForEnd = totalLaps - lapProgress;
		float totalEstimate = timeRemainingForEnd * timePerLap;

		totalEstimate *= 1.0f + randomPartToFakeResults * Random.value; // introduce a bit of randomness in here

		float result = totalTime + totalEstimate;

		return result;
	}

	public void ForceFinishRace(float finishTime) {
		DebugUtils.Assert(GameSetupInfo.Instance.RaceType == RaceType.Race, "This function should be called only in online races... right?");

		finished = true;
		this.finishTime = finishTime;
		state = LogicPlayer.PlayerState.Finished;

		if(PlayerFinishedRace != null) {
			PlayerFinishedRace(this);
		}
	}

	public static Vector3 FindGroundPos(Vector3 pos) {

		// Casts 10 units down from 5 units above pos, against the Ground layer only, so ground
		// from 5 above to 5 below is found. Otherwise pos is returned unchanged.
		Ray ray = new Ray(pos + new Vector3(0, 5, 0), new Vector3(0, -1, 0));
		RaycastHit hitInfo;
		int filter = 1 << LayerMask.NameToLayer("Ground");
		if(Physics.Raycast(ray, out hitInfo, 10.0f, filter)) {
			return hitInfo.point;
		}
		return pos;

	}

	public void OnLapFinished(LogicPlayer player) {
		// Lap time is the race time since the last lap finish. Because lastLapFinishTime starts at
		// 0, the first lap is measured from race time 0.
		float lapTime = totalTime - lastLapFinishTime;
		lapTimes.Add(lapTime);
		lastLapFinishTime = totalTime;

		if(stats != null) {
			// A negative fastestLap is treated as no lap recorded yet.
			if(stats.fastestLap < 0.0f || stats.fastestLap > lapTime) {
				stats.fastestLap = lapTime;
			}
		}

		if(IsLocalPlayer) {
			// The last lap plays the race-finish sound instead of the lap sound.
			if(lapsFinished < GameSetupInfo.Instance.NumLaps && DefaultSoundEffects.Instance != null && DefaultSoundEffects.Instance.finishLapSound != null) {
				soundController.PlayRaceEventSound(DefaultSoundEffects.Instance.finishLapSound, DefaultSoundEffects.Instance.finishLapVolume);
			} else if(lapsFinished >= GameSetupInfo.Instance.NumLaps && DefaultSoundEffects.Instance != null && DefaultSoundEffects.Instance.finishRaceSound != null) {
				soundController.PlayRaceEventSound(DefaultSoundEffects.Instance.finishRaceSound, DefaultSoundEffects.Instance.finishRaceVolume);
			}
		}

		// lapsFinished has already been incremented, so lapsFinished - 1 is the zero-based index
		// of the lap just completed.
		MetricsManager.Instance.RecordLapFinished(playerIndex, totalTime, lapsFinished - 1, lapTime);
	}

	public void OnPassedAnotherPlayer(LogicPlayer player, LogicPlayer passedPlayer) {
		// Runs for this player's own overtakes. When a non-local racer passes a local one and the
		// race manager allows it, the passed car sounds its horn and the shared HornTimer restarts
		// at 0.
		if(passedPlayer.IsLocalPlayer && !player.IsLocalPlayer && raceManager.CanUseHorn) {
			if(DefaultSoundEffects.Instance != null && DefaultSoundEffects.Instance.defaultCarHornSound != null && passedPlayer.soundController != null) {
				passedPlayer.soundController.PlayRaceEventSound(passedPlayer.soundController.hornSound, DefaultSoundEffects.Instance.defaultCarHornVolume);
			}
			raceManager.HornTimer = 0.0f;
		}
	}

	public void OnPowerUpTriggered(LogicPlayer player, IPowerUp powerUp) {
		if(stats != null) {
			stats.powerUpsUsed++;
		}
	}

}
