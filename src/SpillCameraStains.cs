using UnityEngine;

/// <summary>
/// This is thes script responsible for handling The Screen Stains splashed by the oil spill and glue spill
/// </summary>
public class SpillCameraStains : MonoBehaviour {
	
	private float inSpillTimer;
	private bool inSpill = true;
	
	public float timeToStopEmitingParticlesAfterLeavingSpill = 0.1f;
	public PowerUpType spillType = PowerUpType.OilSpill;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		float deltaTime = Time.deltaTime;
		
		inSpillTimer	+= deltaTime;
		// Stays true only while StillInSpill keeps resetting the timer; e.g. with 0.1 the
		// particles stop 0.1 s after the last call.
		inSpill 		= (inSpillTimer < timeToStopEmitingParticlesAfterLeavingSpill);
		
		// do we need to change play back?
		if (particleSystem.isPlaying != inSpill) {
			if (inSpill == false) {
				particleSystem.Stop();
			} else {
				particleSystem.Play();
			}
		}
			
		// if player has exited oil spill for more than 5 seconds we can delete
		if (inSpill == false && inSpillTimer > 5) {
			GameObject.Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Must be called every frame the car is in the spill to keep the stains emitting.
	/// </summary>
	public void StillInSpill ()
	{
		inSpillTimer	= 0;
		inSpill 		= true;
	}
}
