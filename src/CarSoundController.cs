/*
 * Plays a car's audio. Awake first fills any unassigned clips from the DefaultSoundEffects
 * singleton. It then builds a child object that holds one looping AudioSource per engine clip,
 * each with its own disabled reverb filter, plus sources for skid, crash, gearbox, boost, wind and
 * one-shot race events. Each frame, Update sets engine pitch and volume from normalized RPM, skid
 * volume from drift time, the boost fade, wind from ground speed and the reverb fade. Collisions
 * play speed-tiered crash one-shots, and entering or leaving a ReverbZone trigger fades reverb in
 * or out. Gearbox, power-up and boost-bar events are subscribed on the first Update.
 */
using System;
using UnityEngine;

public class CarSoundController : DebugRenderObj
{
	[Serializable]
	public class EngineSound
	{
		public AudioClip sound;

		internal AudioSource audioSource;

		/// <summary>
		/// Lower end of the normalized rev range (0 at minEngineRPM, 1 at maxEngineRPM) in which
		/// this clip is chosen; pitch goes from minPitch to maxPitch across the range.
		/// </summary>
		public float minRevsProp;

		public float maxRevsProp = 1f;

		public float minPitch = 1f;

		public float maxPitch = 1.5f;
	}

	public enum ReverbState
	{
		NotInReverbZone,
		FadingIn,
		InReverbZone,
		FadingOut
	}

	public enum SoundState
	{
		NotPlaying,
		FadingIn,
		Playing,
		FadingOut
	}

	/// <summary>
	/// Ground speed at which a non-human car's engine sources reach engineMaxDistMaxSpeed; faster
	/// speeds clamp to that distance.
	/// </summary>
	public const float EngineMaxSpeed = 69.44444f;

	/// <summary>
	/// Scales engineMinVolume and engineMaxVolume each time IsHuman changes to false.
	/// </summary>
	public const float NonHumanSoundsVolumeFactor = 0.6f;

	/// <summary>
	/// Shared by every instance; when set, UpdateEngineSound fills logInfoStr and DebugRender draws
	/// it.
	/// </summary>
	public static bool DrawCarAudioInfo = false;

	/// <summary>
	/// Engine clips and their rev ranges; at most two play at once, crossfaded where their ranges
	/// overlap.
	/// </summary>
	public EngineSound[] engineSounds;

	public float engineMinVolume = 0.4f;

	public float engineMaxVolume = 1f;

	/// <summary>
	/// AudioSource.maxDistance for non-human engine sources at zero ground speed, lerped toward
	/// engineMaxDistMaxSpeed as speed rises.
	/// </summary>
	public float engineMaxDistMinSpeed = 30f;

	public float engineMaxDistMaxSpeed = 100f;

	public AudioClip shiftGearUpSound;

	public float shiftGearUpVolume = 1f;

	public AudioClip shiftGearDownSound;

	public float shiftGearDownVolume = 1f;

	public AudioClip crashLowSpeed;

	public AudioClip crashHighSpeed;

	public float crashLowSpeedVolume = 1f;

	public float crashHighSpeedVolume = 1f;

	/// <summary>
	/// Converted by Utils.KmhToMs and squared in Awake, because collisions compare against
	/// relativeVelocity.sqrMagnitude.
	/// </summary>
	public float minSpeedForLowCrashKmh = 10f;

	public float minSpeedForHighCrashKmh = 70f;

	public float minTimeBetweenCrashSounds = 0.25f;

	public AudioClip skidSound;

	public float skidSoundMaxVolume = 0.5f;

	/// <summary>
	/// Seconds of continuous drifting needed to reach skidSoundMaxVolume; with 0.1, the skid is at
	/// half volume after 0.05 s.
	/// </summary>
	public float timeDriftingForMaxVolume = 0.1f;

	public AudioClip boostSound;

	public float boostSoundVolume = 1f;

	public float boostFadeInTime = 0.25f;

	public float boostFadeOutTime = 0.5f;

	public AudioClip windSound;

	public float maxWindVolume = 1f;

	public float minWindVolume;

	public float minWindPitch = 1f;

	public float maxWindPitch = 2.5f;

	public AudioClip hornSound;

	public float hornVolume = 1f;

	/// <summary>
	/// Multiplies engine and skid volumes while Time.timeScale is 0; the default of 0 silences them
	/// during a pause.
	/// </summary>
	public float pausedVolumeMultiplier;

	private Car car;

	/// <summary>
	/// Defaults to true, which matches the logarithmic rolloff Awake gives every source.
	/// </summary>
	private bool isHuman = true;

	private bool callbacksRegistered;

	private float minSpeedForLowCrashSq;

	private float minSpeedForHighCrashSq;

	private AudioSource crashAudio;

	private AudioSource skidAudio;

	private AudioSource gearboxAudio;

	private AudioSource boostAudio;

	private AudioSource windAudio;

	private AudioSource powerUpAudio;

	private int wheelsLayer = 14;

	private float timeDrifting;

	/// <summary>
	/// Starts at 0, so collisions in the first minTimeBetweenCrashSounds seconds make no crash
	/// sound.
	/// </summary>
	private float timeSinceLastCrash;

	private SoundState boostState;

	private float boostTimer;

	private ReverbState reverbState;

	private float reverbTimer;

	/// <summary>
	/// Replaced by the zone's own fade-in or fade-out time on each enter or exit.
	/// </summary>
	private float reverbZoneFadeTime = 0.25f;

	/// <summary>
	/// One filter per engine source; only engine sounds get reverb.
	/// </summary>
	private AudioReverbFilter[] reverbFilters;

	private string logInfoStr = string.Empty;

	/// <summary>
	/// The setter reads the sources Awake creates, so it must not be used before Awake; assigning
	/// the current value does nothing.
	/// </summary>
	public bool IsHuman
	{
		get
		{
			return isHuman;
		}
		set
		{
			if (value != isHuman)
			{
				isHuman = value;
				if (!isHuman)
				{
					for (int i = 0; i < engineSounds.Length; i++)
					{
						// Starting range; while the car is non-human, UpdateEngineSound changes it
						// with ground speed each frame.
						engineSounds[i].audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
						engineSounds[i].audioSource.maxDistance = engineMaxDistMinSpeed;
					}
					skidAudio.rolloffMode = AudioRolloffMode.Linear;
					gearboxAudio.rolloffMode = AudioRolloffMode.Linear;
					boostAudio.rolloffMode = AudioRolloffMode.Linear;
					windAudio.rolloffMode = AudioRolloffMode.Linear;
					engineMinVolume *= NonHumanSoundsVolumeFactor;
					engineMaxVolume *= NonHumanSoundsVolumeFactor;
					skidAudio.mute = true;
					gearboxAudio.mute = true;
					boostAudio.mute = true;
					windAudio.mute = true;
					powerUpAudio.mute = true;
					// Disabled sources make PlayRaceEventSound and the gear-shift handlers skip
					// playing.
					skidAudio.enabled = false;
					gearboxAudio.enabled = false;
					boostAudio.enabled = false;
					windAudio.enabled = false;
					powerUpAudio.enabled = false;
				}
				else
				{
					for (int j = 0; j < engineSounds.Length; j++)
					{
						engineSounds[j].audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
					}
					skidAudio.rolloffMode = AudioRolloffMode.Logarithmic;
					gearboxAudio.rolloffMode = AudioRolloffMode.Logarithmic;
					boostAudio.rolloffMode = AudioRolloffMode.Logarithmic;
					windAudio.rolloffMode = AudioRolloffMode.Logarithmic;
					skidAudio.mute = false;
					gearboxAudio.mute = false;
					boostAudio.mute = false;
					windAudio.mute = false;
					powerUpAudio.mute = false;
				}
			}
		}
	}

	/// <summary>
	/// Read from the user options on every use; it scales one-shot volumes (crash, gear, race
	/// events), not the looping engine, skid or wind volumes.
	/// </summary>
	private float SoundVolume
	{
		get
		{
			return GameSetupInfo.Instance.User.Options.SoundVolume;
		}
	}

	private void Awake()
	{
		car = GetComponent<Car>();
		// Must run before the sources are built so the clips assigned below already include the
		// defaults.
		GetDefaultSounds();
		// For example, 10 km/h becomes about 2.78 m/s, stored squared as about 7.7.
		minSpeedForLowCrashSq = Utils.KmhToMs(minSpeedForLowCrashKmh);
		minSpeedForLowCrashSq *= minSpeedForLowCrashSq;
		minSpeedForHighCrashSq = Utils.KmhToMs(minSpeedForHighCrashKmh);
		minSpeedForHighCrashSq *= minSpeedForHighCrashSq;
		wheelsLayer = LayerMask.NameToLayer("Wheels");
		// Zero local offset and rotation, so every source sits at the car's origin and moves with
		// it.
		GameObject audioSourcesRoot = new GameObject("CarAudioSources");
		audioSourcesRoot.transform.parent = base.transform;
		audioSourcesRoot.transform.localPosition = new Vector3(0f, 0f, 0f);
		audioSourcesRoot.transform.localRotation = Quaternion.identity;
		reverbFilters = new AudioReverbFilter[engineSounds.Length];
		for (int i = 0; i < engineSounds.Length; i++)
		{
			GameObject engineSoundObject = new GameObject("Engine Sounds " + i);
			engineSoundObject.transform.parent = audioSourcesRoot.transform;
			engineSoundObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			engineSoundObject.transform.localRotation = Quaternion.identity;
			engineSounds[i].audioSource = engineSoundObject.AddComponent<AudioSource>();
			engineSounds[i].audioSource.clip = engineSounds[i].sound;
			engineSounds[i].audioSource.loop = true;
			engineSounds[i].audioSource.playOnAwake = true;
			engineSounds[i].audioSource.volume = engineMinVolume;
			engineSounds[i].audioSource.pitch = engineSounds[i].minPitch;
			engineSounds[i].audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
			// Kept stopped until UpdateEngineSound selects the clip and calls Play.
			engineSounds[i].audioSource.Stop();
			reverbFilters[i] = engineSoundObject.AddComponent<AudioReverbFilter>();
			// Stays off until SetReverbIntensity receives a value above 0.
			reverbFilters[i].enabled = false;
		}
		skidAudio = audioSourcesRoot.AddComponent<AudioSource>();
		skidAudio.clip = skidSound;
		skidAudio.loop = true;
		skidAudio.playOnAwake = true;
		skidAudio.volume = 0f;
		skidAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		// The skid loop plays all the time at volume 0; UpdateDriftingSound only changes its
		// volume.
		skidAudio.Play();
		crashAudio = audioSourcesRoot.AddComponent<AudioSource>();
		crashAudio.loop = false;
		crashAudio.playOnAwake = false;
		crashAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		crashAudio.Stop();
		gearboxAudio = audioSourcesRoot.AddComponent<AudioSource>();
		gearboxAudio.clip = shiftGearUpSound;
		gearboxAudio.volume = shiftGearUpVolume;
		gearboxAudio.loop = false;
		gearboxAudio.playOnAwake = false;
		gearboxAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		gearboxAudio.Stop();
		boostAudio = audioSourcesRoot.AddComponent<AudioSource>();
		boostAudio.clip = boostSound;
		boostAudio.volume = boostSoundVolume;
		boostAudio.loop = true;
		boostAudio.playOnAwake = false;
		boostAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		boostAudio.Stop();
		windAudio = audioSourcesRoot.AddComponent<AudioSource>();
		windAudio.clip = windSound;
		windAudio.volume = minWindVolume;
		windAudio.pitch = minWindPitch;
		windAudio.loop = true;
		windAudio.playOnAwake = true;
		windAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		windAudio.Play();
		// The wind source plays even without a clip, so it is muted when no default wind clip was
		// found either.
		if (windSound == null)
		{
			windAudio.mute = true;
		}
		powerUpAudio = audioSourcesRoot.AddComponent<AudioSource>();
		powerUpAudio.loop = false;
		powerUpAudio.playOnAwake = false;
		powerUpAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		powerUpAudio.Stop();
	}

	private void Update()
	{
		// Runs once; later frames skip it because RegisterCallbacks sets the flag.
		if (!callbacksRegistered)
		{
			RegisterCallbacks();
		}
		float deltaTime = Time.deltaTime;
		timeSinceLastCrash += deltaTime;
		UpdateEngineSound();
		UpdateDriftingSound();
		UpdateBoostSound(deltaTime);
		UpdateWindSound();
		UpdateReverb(deltaTime);
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Non-human cars never play crash sounds, and crashes inside the cooldown are dropped
		// without resetting it.
		if (!isHuman || timeSinceLastCrash < minTimeBetweenCrashSounds)
		{
			return;
		}
		// Contacts in which either collider is on the Wheels layer are ignored, so a collision
		// touching only wheels is silent.
		int nonWheelContacts = 0;
		ContactPoint[] contacts = collision.contacts;
		foreach (ContactPoint contactPoint in contacts)
		{
			if (contactPoint.thisCollider.gameObject.layer != wheelsLayer && contactPoint.otherCollider.gameObject.layer != wheelsLayer)
			{
				nonWheelContacts++;
			}
		}
		if (nonWheelContacts == 0)
		{
			return;
		}
		// A CustomCrashSound on the hit collider or its children replaces the clip in both speed
		// tiers, while the tier's volume still applies.
		CustomCrashSound customCrashSound = collision.collider.GetComponentInChildren<CustomCrashSound>();
		AudioClip audioClip = null;
		if (customCrashSound != null)
		{
			audioClip = customCrashSound.sound;
		}
		float volume;
		float sqrMagnitude = collision.relativeVelocity.sqrMagnitude;
		// The high tier is checked first; at or below the low threshold nothing plays and the
		// cooldown is not reset.
		if (sqrMagnitude > minSpeedForHighCrashSq)
		{
			volume = crashHighSpeedVolume * SoundVolume;
			if (audioClip != null)
			{
				crashAudio.PlayOneShot(audioClip, volume);
			}
			else
			{
				crashAudio.PlayOneShot(crashHighSpeed, volume);
			}
			timeSinceLastCrash = 0f;
		}
		else if (sqrMagnitude > minSpeedForLowCrashSq)
		{
			volume = crashLowSpeedVolume * SoundVolume;
			if (audioClip != null)
			{
				crashAudio.PlayOneShot(audioClip, volume);
			}
			else
			{
				crashAudio.PlayOneShot(crashLowSpeed, volume);
			}
			timeSinceLastCrash = 0f;
		}
	}

	private void OnTriggerEnter(Collider trigger)
	{
		ReverbZone reverbZone = trigger.GetComponent<ReverbZone>();
		if (reverbZone != null)
		{
			EnterReverbZone(reverbZone.fadeInTime);
		}
	}

	private void OnTriggerExit(Collider trigger)
	{
		ReverbZone reverbZone = trigger.GetComponent<ReverbZone>();
		if (reverbZone != null)
		{
			ExitReverbZone(reverbZone.fadeOutTime);
		}
	}

	public override void DebugRender()
	{
		if (DrawCarAudioInfo)
		{
			DrawHelper.DrawTextLine(logInfoStr);
		}
	}

	private void GetDefaultSounds()
	{
		// Only unassigned clips are filled, and their volumes are multiplied by the default
		// factor. The wind range is replaced, not multiplied. With no instance, the inspector
		// values stay and missing clips stay null.
		DefaultSoundEffects instance = DefaultSoundEffects.Instance;
		if (instance == null)
		{
			return;
		}
		if (shiftGearUpSound == null)
		{
			shiftGearUpSound = instance.defaultGearUpSound;
			shiftGearUpVolume *= instance.defaultGearUpVolume;
		}
		if (shiftGearDownSound == null)
		{
			shiftGearDownSound = instance.defaultGearDownSound;
			shiftGearDownVolume *= instance.defaultGearDownVolume;
		}
		if (crashLowSpeed == null)
		{
			crashLowSpeed = instance.defaultCrashLowSpeedSound;
			crashLowSpeedVolume *= instance.defaultCrashLowSpeedVolume;
		}
		if (crashHighSpeed == null)
		{
			crashHighSpeed = instance.defaultCrashHighSpeedSound;
			crashHighSpeedVolume *= instance.defaultCrashHighSpeedVolume;
		}
		if (skidSound == null)
		{
			skidSound = instance.defaultSkiddingSound;
			skidSoundMaxVolume *= instance.defaultSkiddingVolume;
		}
		if (hornSound == null)
		{
			hornSound = instance.defaultCarHornSound;
			hornVolume *= instance.defaultCarHornVolume;
		}
		if (boostSound == null)
		{
			boostSound = instance.defaultBoostSound;
			boostSoundVolume *= instance.defaultBoostVolume;
		}
		if (windSound == null)
		{
			windSound = instance.windSound;
			minWindVolume = instance.minWindVolume;
			maxWindVolume = instance.maxWindVolume;
			minWindPitch = instance.minWindPitch;
			maxWindPitch = instance.maxWindPitch;
		}
	}

	/// <summary>
	/// Needs car.gearbox and car.logicPlayer.PowerUpMgr to exist by the first Update.
	/// </summary>
	private void RegisterCallbacks()
	{
		car.gearbox.GearShiftedUp += OnGearShiftedUp;
		car.gearbox.GearShiftedDown += OnGearShiftedDown;
		car.logicPlayer.PowerUpMgr.PowerUpAcquired += OnPowerUpAcquired;
		car.logicPlayer.PowerUpMgr.PowerUpTriggered += OnPowerUpTriggered;
		car.BoostBarFull += OnBoostBarFull;
		callbacksRegistered = true;
	}

	private void UpdateEngineSound()
	{
		if (engineSounds.Length == 0)
		{
			return;
		}
		float rpm = car.engine.rpm;
		// Not clamped; with min 1000, max 7000 and rpm 4000 this gives 0.5, and revs outside the
		// range give values below 0 or above 1.
		float normalizedRevs = (rpm - car.engine.minEngineRPM) / (car.engine.maxEngineRPM - car.engine.minEngineRPM);
		int selectedCount = 0;
		int[] selectedClips = new int[2]
		{
			-1,
			-1
		};
		for (int i = 0; i < engineSounds.Length; i++)
		{
			// The first two clips in array order whose ranges contain the revs are kept; every
			// other clip is paused at volume 0.
			if (engineSounds[i].minRevsProp <= normalizedRevs && engineSounds[i].maxRevsProp >= normalizedRevs && selectedCount < 2)
			{
				selectedClips[selectedCount] = i;
				selectedCount++;
			}
			else
			{
				engineSounds[i].audioSource.Pause();
				engineSounds[i].audioSource.volume = 0f;
			}
		}
		if (DrawCarAudioInfo)
		{
			logInfoStr = string.Format("Revs = {0} ({1:0.000}) selected indexes = {2} and {3}\n", rpm, normalizedRevs, selectedClips[0], selectedClips[1]);
		}
		if (!isHuman)
		{
			// Audible range grows with speed; at t = 0.5 with the defaults, maxDistance is
			// lerp(30, 100, 0.5) = 65.
			float t = Mathf.Clamp01(car.groundSpeed / EngineMaxSpeed);
			float maxDistance = Mathf.Lerp(engineMaxDistMinSpeed, engineMaxDistMaxSpeed, t);
			for (int j = 0; j < engineSounds.Length; j++)
			{
				engineSounds[j].audioSource.maxDistance = maxDistance;
			}
		}
		// When no range covers the revs, clip 0 plays at full weight; Mathf.Lerp clamps its pitch
		// fraction, so pitch stays between its minPitch and maxPitch.
		if (selectedCount == 0)
		{
			selectedCount = 1;
			selectedClips[0] = 0;
		}
		float[] clipWeights;
		if (selectedCount == 2)
		{
			// Order the pair so selectedClips[0] is the lower clip; the crossfade runs over their
			// overlap, from the upper clip's minimum to the lower clip's maximum. With ranges 0..0.6
			// and 0.4..1 at revs 0.5, the weight is (0.5-0.4)/(0.6-0.4)=0.5 for each.
			if (engineSounds[selectedClips[0]].minRevsProp > engineSounds[selectedClips[1]].minRevsProp)
			{
				int swap = selectedClips[0];
				selectedClips[0] = selectedClips[1];
				selectedClips[1] = swap;
			}
			clipWeights = new float[2];
			float blend = (normalizedRevs - engineSounds[selectedClips[1]].minRevsProp) / (engineSounds[selectedClips[0]].maxRevsProp - engineSounds[selectedClips[1]].minRevsProp);
			clipWeights[0] = 1f - blend;
			clipWeights[1] = blend;
		}
		else
		{
			clipWeights = new float[1]
			{
				1f
			};
		}
		// With the defaults 0.4 and 1 at revs 0.5, this gives 0.7; Mathf.Lerp clamps revs outside
		// 0..1.
		float overallVolume = Mathf.Lerp(engineMinVolume, engineMaxVolume, normalizedRevs);
		for (int k = 0; k < selectedCount; k++)
		{
			int clipIndex = selectedClips[k];
			// Position within this clip's own range; for range 0.4..1 at revs 0.7, this gives 0.5
			// and a pitch of lerp(1, 1.5, 0.5) = 1.25.
			float pitchFraction = (normalizedRevs - engineSounds[clipIndex].minRevsProp) / (engineSounds[clipIndex].maxRevsProp - engineSounds[clipIndex].minRevsProp);
			float pitch = Mathf.Lerp(engineSounds[clipIndex].minPitch, engineSounds[clipIndex].maxPitch, pitchFraction);
			float volume = clipWeights[k] * overallVolume;
			if (Time.timeScale == 0f)
			{
				volume *= pausedVolumeMultiplier;
			}
			if (DrawCarAudioInfo)
			{
				logInfoStr += string.Format("Sound[{0}] volume = {1:0.00} ({2:0.00} * {3:0.00} * {4:0.00}), pitch = {5:0.00}\n", clipIndex, volume, clipWeights[k], overallVolume, 1f, pitch);
			}
			engineSounds[clipIndex].audioSource.volume = volume;
			engineSounds[clipIndex].audioSource.pitch = pitch;
			if (!engineSounds[clipIndex].audioSource.isPlaying)
			{
				engineSounds[clipIndex].audioSource.Play();
			}
		}
	}

	private void UpdateDriftingSound()
	{
		if (car.drifting)
		{
			timeDrifting += Time.deltaTime;
			// Ramps linearly from the start of each drift, because timeDrifting resets whenever
			// the car stops drifting.
			float t = Mathf.Min(timeDrifting / timeDriftingForMaxVolume, 1f);
			float skidVolume = skidSoundMaxVolume * t;
			if (Time.timeScale == 0f)
			{
				skidVolume *= pausedVolumeMultiplier;
			}
			skidAudio.volume = skidVolume;
		}
		else
		{
			timeDrifting = 0f;
			skidAudio.volume = 0f;
		}
	}

	/// <summary>
	/// Fade state machine: NotPlaying starts a fade-in when boosting begins. FadingIn runs to
	/// boostFadeInTime even if boosting stops. Playing starts a fade-out when boosting ends.
	/// FadingOut counts down and then pauses the source.
	/// </summary>
	private void UpdateBoostSound(float dt)
	{
		switch (boostState)
		{
		case SoundState.NotPlaying:
			if (car.boosting)
			{
				boostState = SoundState.FadingIn;
				boostAudio.Play();
				boostTimer = 0f;
			}
			break;
		case SoundState.Playing:
			if (!car.boosting)
			{
				// The timer counts down from boostFadeOutTime, so with 0.5 s and 0.25 s left, the
				// volume is half of boostSoundVolume.
				boostTimer = boostFadeOutTime;
				boostState = SoundState.FadingOut;
			}
			break;
		case SoundState.FadingIn:
			boostTimer += dt;
			if (boostTimer >= boostFadeInTime)
			{
				boostAudio.volume = boostSoundVolume;
				boostState = SoundState.Playing;
			}
			else
			{
				float t = boostTimer / boostFadeInTime;
				boostAudio.volume = t * boostSoundVolume;
			}
			break;
		case SoundState.FadingOut:
			boostTimer -= dt;
			if (boostTimer <= 0f)
			{
				boostAudio.Pause();
				boostTimer = 0f;
				boostAudio.volume = boostSoundVolume;
				boostState = SoundState.NotPlaying;
			}
			else
			{
				float t = boostTimer / boostFadeOutTime;
				boostAudio.volume = t * boostSoundVolume;
			}
			break;
		}
	}

	private void UpdateWindSound()
	{
		if (isHuman)
		{
			// Wind is full at 200 km/h. Volume uses the squared fraction, so at 100 km/h pitch is
			// halfway up its range and volume only a quarter of the way. Non-human cars skip this
			// entirely.
			float fullWindSpeed = Utils.KmhToMs(200f);
			float speedFraction = Mathf.Clamp01(car.groundSpeed / fullWindSpeed);
			windAudio.pitch = Mathf.Lerp(minWindPitch, maxWindPitch, speedFraction);
			windAudio.volume = Mathf.Lerp(minWindVolume, maxWindVolume, speedFraction * speedFraction);
		}
	}

	public void PlayRaceEventSound(AudioClip sound, float volume)
	{
		// Skipped when the source is disabled (non-human), the clip is null or the volume is 0 or
		// less.
		if (powerUpAudio.enabled && sound != null && volume > 0f)
		{
			powerUpAudio.PlayOneShot(sound, volume * SoundVolume);
		}
	}

	public void PlayCoinCollectedSound()
	{
		if (DefaultSoundEffects.Instance != null)
		{
			AudioClip coinCollectedSound = DefaultSoundEffects.Instance.coinCollectedSound;
			float coinCollectedVolume = DefaultSoundEffects.Instance.coinCollectedVolume;
			if (coinCollectedSound != null && coinCollectedVolume > 0f)
			{
				powerUpAudio.PlayOneShot(coinCollectedSound, coinCollectedVolume * SoundVolume);
			}
		}
	}

	/// <summary>
	/// Boost and wind are not stopped. UpdateEngineSound restarts engine clips on the next frame if
	/// this component keeps updating; nothing restarts the skid loop.
	/// </summary>
	public void KillSounds()
	{
		for (int i = 0; i < engineSounds.Length; i++)
		{
			engineSounds[i].audioSource.Stop();
		}
		crashAudio.Stop();
		powerUpAudio.Stop();
		skidAudio.Stop();
		gearboxAudio.Stop();
	}

	/// <summary>
	/// Destroys only the AudioSource components, not their objects; boost, wind and the reverb
	/// filters remain. UpdateEngineSound and KillSounds use these fields, so they cannot run
	/// afterwards without error.
	/// </summary>
	public void DestroyAudioSources()
	{
		for (int i = 0; i < engineSounds.Length; i++)
		{
			UnityEngine.Object.Destroy(engineSounds[i].audioSource);
			engineSounds[i].audioSource = null;
		}
		UnityEngine.Object.Destroy(crashAudio);
		UnityEngine.Object.Destroy(powerUpAudio);
		UnityEngine.Object.Destroy(skidAudio);
		UnityEngine.Object.Destroy(gearboxAudio);
		crashAudio = null;
		powerUpAudio = null;
		skidAudio = null;
		gearboxAudio = null;
	}

	private void UpdateReverb(float deltaTime)
	{
		switch (reverbState)
		{
		case ReverbState.NotInReverbZone:
			break;
		case ReverbState.InReverbZone:
			break;
		case ReverbState.FadingIn:
			// Fade in: intensity is timer / fade time, so with a 0.5 s fade, 0.2 s in gives 0.4.
			reverbTimer += deltaTime;
			if (reverbTimer >= reverbZoneFadeTime)
			{
				SetReverbIntensity(1f);
				reverbState = ReverbState.InReverbZone;
			}
			else
			{
				float intensity = reverbTimer / reverbZoneFadeTime;
				SetReverbIntensity(intensity);
			}
			break;
		case ReverbState.FadingOut:
			reverbTimer += deltaTime;
			if (reverbTimer >= reverbZoneFadeTime)
			{
				SetReverbIntensity(0f);
				reverbState = ReverbState.NotInReverbZone;
			}
			else
			{
				// Fade out always starts from full intensity, whatever level a fade-in had
				// reached.
				float intensity = 1f - reverbTimer / reverbZoneFadeTime;
				SetReverbIntensity(intensity);
			}
			break;
		default:
			DebugUtils.Assert(false, "Invalid reverb state");
			break;
		}
	}

	private void EnterReverbZone(float fadeInTime)
	{
		// Entering while inside or fading in is ignored, so overlapping zones do not restart the
		// fade; entering while fading out starts a fresh fade-in from 0.
		if (reverbState != ReverbState.InReverbZone && reverbState != ReverbState.FadingIn)
		{
			reverbState = ReverbState.FadingIn;
			reverbZoneFadeTime = fadeInTime;
			reverbTimer = 0f;
		}
	}

	private void ExitReverbZone(float fadeOutTime)
	{
		if (reverbState != ReverbState.NotInReverbZone && reverbState != ReverbState.FadingOut)
		{
			reverbState = ReverbState.FadingOut;
			reverbZoneFadeTime = fadeOutTime;
			reverbTimer = 0f;
		}
	}

	private void SetReverbIntensity(float intensity)
	{
		for (int i = 0; i < reverbFilters.Length; i++)
		{
			// Density and diffusion scale from 0 to 100; the filter is turned off only at exactly
			// 0.
			reverbFilters[i].density = 100f * intensity;
			reverbFilters[i].diffusion = 100f * intensity;
			bool enabled = intensity > 0f;
			reverbFilters[i].enabled = enabled;
		}
	}

	public void OnGearShiftedUp(Gearbox gearbox)
	{
		// Skipped when gearbox.currentGear is 1 or lower at the time of the event.
		if (gearboxAudio.enabled && gearbox.currentGear > 1)
		{
			// The volume is set on the source because PlayOneShot is called here without a volume
			// scale.
			gearboxAudio.volume = shiftGearUpVolume * SoundVolume;
			gearboxAudio.PlayOneShot(shiftGearUpSound);
		}
	}

	public void OnGearShiftedDown(Gearbox gearbox)
	{
		if (gearboxAudio.enabled && gearbox.currentGear > 1)
		{
			gearboxAudio.volume = shiftGearDownVolume * SoundVolume;
			gearboxAudio.PlayOneShot(shiftGearDownSound);
		}
	}

	public void OnPowerUpAcquired(LogicPlayer player, PowerUpType powerUpType)
	{
		// The check uses the event's player, so only the local player's pickups make a sound.
		if (player.IsLocalPlayer && DefaultSoundEffects.Instance != null)
		{
			AudioClip pickUpSound = DefaultSoundEffects.Instance.pickUpSound;
			float pickUpVolume = DefaultSoundEffects.Instance.pickUpVolume;
			if (pickUpSound != null && pickUpVolume > 0f)
			{
				powerUpAudio.PlayOneShot(pickUpSound, pickUpVolume * SoundVolume);
			}
		}
	}

	public void OnPowerUpTriggered(LogicPlayer player, IPowerUp powerUp)
	{
		if (player.IsLocalPlayer && DefaultSoundEffects.Instance != null)
		{
			AudioClip audioClip = null;
			float volume = 0f;
			switch (powerUp.Type)
			{
			case PowerUpType.GlueSpill:
				audioClip = DefaultSoundEffects.Instance.gluePowerUpSound;
				volume = DefaultSoundEffects.Instance.gluePowerUpVolume;
				break;
			case PowerUpType.OilSpill:
				audioClip = DefaultSoundEffects.Instance.oilPowerUpSound;
				volume = DefaultSoundEffects.Instance.oilPowerUpVolume;
				break;
			case PowerUpType.Mine:
				audioClip = DefaultSoundEffects.Instance.minePowerUpSound;
				volume = DefaultSoundEffects.Instance.minePowerUpVolume;
				break;
			case PowerUpType.Trap:
				audioClip = DefaultSoundEffects.Instance.trapPowerUpSound;
				volume = DefaultSoundEffects.Instance.trapPowerUpVolume;
				break;
			case PowerUpType.Missile:
				audioClip = DefaultSoundEffects.Instance.missilePowerUpSound;
				volume = DefaultSoundEffects.Instance.missilePowerUpVolume;
				break;
			// Ball8 and any type not listed keep a null clip, so nothing plays.
			case PowerUpType.Ball8:
				break;
			}
			if (audioClip != null && volume > 0f)
			{
				powerUpAudio.PlayOneShot(audioClip, volume * SoundVolume);
			}
		}
	}

	public void OnBoostBarFull(Car car)
	{
		if (car.logicPlayer.IsLocalPlayer && DefaultSoundEffects.Instance != null)
		{
			AudioClip boostFullSound = DefaultSoundEffects.Instance.boostFullSound;
			float boostFullVolume = DefaultSoundEffects.Instance.boostFullVolume;
			// Not played while the car is already boosting.
			if (boostFullSound != null && boostFullVolume > 0f && !car.boosting)
			{
				powerUpAudio.PlayOneShot(boostFullSound, boostFullVolume * SoundVolume);
			}
		}
	}
}
