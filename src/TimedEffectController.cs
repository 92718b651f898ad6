/*
 * Plays the object's particle system for duration seconds, dimming its light over the last
 * timeToEndToModulateLight seconds, then stops emitting and destroys the object once no particles
 * are alive; with no particle system the object is destroyed at once.
 */
using UnityEngine;

public class TimedEffectController : MonoBehaviour {
	
	public float duration = 0.5f;
	
	public float timeToEndToModulateLight = 0.1f;

	private float timer = 0.0f;
	
	void Start() {
		if (particleSystem != null) {
			if (!particleSystem.isPlaying) {
				particleSystem.Play();
			}
		} else {
			Destroy(gameObject);
		}
	}
	
	void Update() {
		timer += Time.deltaTime;
		if (timer > duration) {
			if (particleSystem.isPlaying) {
				particleSystem.Stop();
			}
			
			if (light != null) {
				light.enabled = false;
			}
			
			if (!particleSystem.IsAlive()) {
				Destroy(gameObject);
			}
		} else if (light != null) {
			float tAux = duration - timer;
			float p = Mathf.Clamp01(tAux / timeToEndToModulateLight);
			light.intensity = p;
		}
	}
	
	public bool IsOver {
		get {
			return (timer > duration);
		}
	}
}
