/*
 * Produces periodic lightning. After a random wait between minPeriod and maxPeriod it plays a
 * random thunder clip, makes the light bright and points it in a random direction, flickers its
 * intensity for lightningDuration seconds, then restores the light and schedules the next strike.
 * A single timer counts the wait while idle and the flash time while showingLightning, and both
 * transitions reset it to zero.
 */
using UnityEngine;

public class LightningManager : MonoBehaviour {

	public AudioClip[] thunderSounds;
	public Light light;

	private float timer;
	private float nextPeriod;
	private bool showingLightning;

	public float lightningMinIntensity = 2f;
	public float lightningMaxIntensity = 5f;
	public Color lightningColour = Color.white;
	public Vector3 lightMinEulerAngles = new Vector3(45.0f, -180.0f, 0.0f);
	public Vector3 lightMaxEulerAngles = new Vector3(90.0f, 180.0f, 0.0f);
	public float minPeriod = 10.0f;
	public float maxPeriod = 20.0f;
	public float lightningDuration = 0.05f;
	private float initialLightIntensity = 1.0f;
	private Color initialLightColour = Color.white;
	private Vector3 initialLightEulerAngles;

	private void Start() {

		timer = 0.0f;
		nextPeriod = GenerateNewRandomPeriod();

		// These values are captured once so StopLightning can put the light back to its scene
		// settings.
		initialLightIntensity = light.intensity;
		initialLightColour = light.color;
		initialLightEulerAngles = light.transform.eulerAngles;

		// Adds a non-looping AudioSource when none is attached. PlayOneShot in StartLightning
		// passes its own clip.
		if(audio == null) {
			AudioSource s = gameObject.AddComponent<AudioSource>();
			s.clip = thunderSounds[0];
			s.Stop();
			s.loop = false;
		}

	}

	private void Update() {

		float dt = Time.deltaTime;
		timer += dt;

		if(!showingLightning) {

			if(timer >= nextPeriod) {
				StartLightning();
			}

		} else {

			UpdateLightningIntensity(dt);

			if(timer >= lightningDuration) {
				StopLightning();
			}

		}

	}

	public void StartLightning() {

		float volume = GameSetupInfo.Instance.User.Options.SoundVolume;
		// A volume of zero skips the thunder sound. Otherwise the user volume is used directly as
		// the one-shot volume scale.
		if(volume > 0) {
			int soundIndex = Random.Range(0, thunderSounds.Length);
			AudioClip sound = thunderSounds[soundIndex];
			audio.PlayOneShot(sound, volume);
		}

		light.intensity = lightningMaxIntensity;
		light.color = lightningColour;
		float xAngle = Random.Range(lightMinEulerAngles.x, lightMaxEulerAngles.x);
		float yAngle = Random.Range(lightMinEulerAngles.y, lightMaxEulerAngles.y);
		float zAngle = Random.Range(lightMinEulerAngles.z, lightMaxEulerAngles.z);
		light.transform.eulerAngles = new Vector3(xAngle, yAngle, zAngle);

		showingLightning = true;
		timer = 0.0f;

	}

	private void StopLightning() {

		light.intensity = initialLightIntensity;
		light.color = initialLightColour;
		light.transform.eulerAngles = initialLightEulerAngles;
		showingLightning = false;
		timer = 0.0f;
		nextPeriod = GenerateNewRandomPeriod();

	}

	private void UpdateLightningIntensity(float dt) {

		// The first half of the flash pulls intensity down toward the minimum, and the second half
		// pushes it back toward the maximum. With a max of 5, a min of 2 and a duration of 0.05,
		// maxRate is 2 * 3 / 0.05 = 120 per second. Each frame moves by a random 60 to 120 times
		// dt, clamped to the range.
		if(timer < (0.5f * lightningDuration)) {
			float maxRate = (2.0f * (lightningMaxIntensity - lightningMinIntensity) / lightningDuration);
			float diff = Random.Range(0.5f * maxRate, maxRate) * dt;
			light.intensity = Mathf.Max(light.intensity - diff, lightningMinIntensity);
		} else {
			float maxRate = (2.0f * (lightningMaxIntensity - lightningMinIntensity) / lightningDuration);
			float diff = Random.Range(0.5f * maxRate, maxRate) * dt;
			light.intensity = Mathf.Min(light.intensity + diff, lightningMaxIntensity);
		}

	}

	private float GenerateNewRandomPeriod() {

		float period = Random.Range(minPeriod, maxPeriod);
		return period;

	}

}
