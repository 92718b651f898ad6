/*
 * Caches every child ParticleSystem, inactive ones included, and plays or stops them all together
 * on request.
 */
using UnityEngine;

public class PickUpGeomObject : MonoBehaviour {
	public PowerUpType powerUpType = PowerUpType.Invalid;
	ParticleSystem[] effects;

	void Start(){
		if(effects == null)
		{
			effects = GetComponentsInChildren<ParticleSystem>(true);
		}
	}

	public void ShowEffects(bool show){
		// Filled lazily here as well, because ShowEffects can be called before Start has run.
		if(effects == null)
		{
			effects = GetComponentsInChildren<ParticleSystem>(true);
		}

		foreach(ParticleSystem particles in effects){
			if(show == true)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
	}
}
