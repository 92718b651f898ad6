/*
 * Plays looping background music from one persistent instance. The static helpers do nothing when
 * no instance exists, and the race and menu helpers also skip when volume is zero. A zero volume
 * pauses playback, and raising the volume resumes it.
 */
using UnityEngine;
using System;
// Makes it easier to swap songs, and will be used to make ST menu and RO menu have different songs
public class MusicManager : MonoBehaviour {
	public AudioClip[] menuSongs;	 //Songs for both Forma Menu
	public AudioClip[] raceSongs;	//Songs for both Forma and Formula Stock races
	
	System.Random random;

	private static MusicManager instance = null;
	public static MusicManager Instance {
		get { return instance; }
	}

	public static float MusicVolume {
		get {
			if(instance != null) {
				return instance.Volume;
			}
			return 1;
		}

		set {
			if(instance != null) {
				instance.Volume = value;
			}
		}
	}

	public float Volume {
		get {
			return audio.volume;
		}

		// Clamps the value to 0..1. If no clip was ever chosen, unmuting picks a random menu song.
		set {
			float newVolume = Mathf.Clamp01(value);
			audio.volume = newVolume;

			if(newVolume == 0 && audio.isPlaying) {
				audio.Pause();
			} else if(newVolume != 0 && !audio.isPlaying) {
				if(audio.clip == null) {
					PlayRandomMenuSong();
				}
				audio.Play();
			}
		}
	}

	void Start () {
		// The first instance to run Start stays for the whole session. Later copies destroy their
		// whole GameObject.
		if(instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);
		
		SetupAudioSource();
		
		// Truncates the time's 64-bit binary form to int to use as a seed.
		long now = System.DateTime.Now.ToBinary();
		int seed = (int)now;
		random = new System.Random(seed);
		
		DebugUtils.Assert(menuSongs.Length > 0 && raceSongs.Length > 0, "There are no songs to play!");
	}

	void Update () {
	}
	
	public static void PlayRaceSong() {
		if(instance != null && instance.Volume > 0) {
			instance.PlayRandomRaceSong();
		}
	}

	public static void PlayMenuSong() {
		if(instance != null && instance.Volume > 0) {
			instance.PlayRandomMenuSong();
		}
	}

	// Used when The Editor is Opened
	public static void PlayEditorSong() {
		if(instance != null) {
			instance.StopMusic();
		}
	}

	void PlayRandomRaceSong() {
		// Next() never returns a negative value, so the modulo gives a valid index whenever the
		// array is not empty.
		int songIndex = random.Next() % raceSongs.Length;
		audio.clip = raceSongs[songIndex];
		audio.Play();
	}

	void PlayRandomMenuSong() {
		int songIndex = random.Next() % menuSongs.Length;
		audio.clip = menuSongs[songIndex];
		audio.Play();
	}

	void StopMusic() {
		audio.Stop();
	}

	/// <summary>
	/// Adds an AudioSource if missing, and sets it to loop so a chosen song repeats.
	/// </summary>
	void SetupAudioSource() {
		if(audio == null) {
			gameObject.AddComponent<AudioSource>();
		}
		audio.loop = true;
	}
}
