/*
 * Plays the assigned clip in a loop from Start, adding an AudioSource first if there is none, and
 * does nothing when no clip is set.
 */
using UnityEngine;

public class BackgroundSFX : MonoBehaviour {
	public AudioClip sound;
	public float volume = 1.0f;
	
	// Use this for initialization
	void Start () {
		if(sound == null){
			return;
		}
		
		if(audio == null)
		{
		   gameObject.AddComponent<AudioSource>();
		}
		
		audio.clip = sound;
		audio.loop = true;
		audio.volume = volume;
		audio.Play();
	}
}
