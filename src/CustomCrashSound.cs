/*
 * Marker whose clip CarSoundController plays instead of its default crash sounds.
 */
using UnityEngine;

public class CustomCrashSound : MonoBehaviour
{
	public AudioClip sound;
}
