/*
 * Holds scene-wide fallback clips and volumes for car and race sounds. The first instance to run
 * Start becomes Instance and survives scene loads; later instances destroy their own object.
 * Instance stays null until then, so a CarSoundController whose Awake runs earlier gets no
 * defaults.
 */
using UnityEngine;

public class DefaultSoundEffects : MonoBehaviour
{
	private static DefaultSoundEffects instance = null;

	public AudioClip defaultCrashLowSpeedSound;

	public AudioClip defaultCrashHighSpeedSound;

	public float defaultCrashLowSpeedVolume = 1f;

	public float defaultCrashHighSpeedVolume = 1f;

	public AudioClip defaultGearUpSound;

	public AudioClip defaultGearDownSound;

	public float defaultGearUpVolume = 1f;

	public float defaultGearDownVolume = 1f;

	public AudioClip defaultSkiddingSound;

	public float defaultSkiddingVolume = 1f;

	public AudioClip defaultBoostSound;

	public float defaultBoostVolume = 1f;

	public AudioClip defaultCarHornSound;

	public float defaultCarHornVolume = 1f;

	public AudioClip boostFullSound;

	public float boostFullVolume = 1f;

	public AudioClip pickUpSound;

	public float pickUpVolume = 1f;

	public AudioClip coinCollectedSound;

	public float coinCollectedVolume = 1f;

	public AudioClip gluePowerUpSound;

	public float gluePowerUpVolume = 1f;

	public AudioClip oilPowerUpSound;

	public float oilPowerUpVolume = 1f;

	public AudioClip minePowerUpSound;

	public float minePowerUpVolume = 1f;

	public AudioClip trapPowerUpSound;

	public float trapPowerUpVolume = 1f;

	public AudioClip missilePowerUpSound;

	public float missilePowerUpVolume = 1f;

	/// <summary>
	/// Unlike the other defaults, these wind values replace the car's whole wind range rather than
	/// scaling it.
	/// </summary>
	public AudioClip windSound;

	public float maxWindVolume = 1f;

	public float minWindVolume;

	public float minWindPitch = 1f;

	public float maxWindPitch = 2.5f;

	public AudioClip countdownSound;

	public float countdownVolume = 1f;

	public AudioClip finishLapSound;

	public float finishLapVolume = 1f;

	public AudioClip finishRaceSound;

	public float finishRaceVolume = 1f;

	public AudioClip respawnSound;

	public float respawnVolume = 1f;

	public static DefaultSoundEffects Instance
	{
		get
		{
			return instance;
		}
	}

	private void Start()
	{
		// Leaves the existing instance in place and removes the whole duplicate GameObject, along
		// with any other components on it.
		if (instance != null && instance != this)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			instance = this;
			Object.DontDestroyOnLoad(base.gameObject);
		}
	}
}
