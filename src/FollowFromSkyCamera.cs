/*
 * Follows a target from above and behind, pulling back and looking further ahead as its horizontal
 * speed rises. Update computes ideal offsets from the target's velocity, and the spring step from
 * BaseCamera moves localPos and targetLocalPos toward them. Those offsets then place and aim the
 * camera.
 */
using UnityEngine;

public class FollowFromSkyCamera : BaseCamera
{
	public Vector3 initialPos = new Vector3(0f, 30f, 30f);
	public Vector3 maxVelPos = new Vector3(0f, 40f, 40f);

	public float minSpeedToStartChangingCamKmh = 75f;
	public float speedForMaxDistKmh = 200f;
	public float maxTargetAheadDist = 20f;
	public float positionToTargetFactor = 0.5f;
	
	private float speedForMaxDist;
	private float minSpeedToStartChangingCam;

	void Start ()
	{
		// Converted only once here, so changing the km/h fields later has no effect.
		speedForMaxDist = Utils.KmhToMs(speedForMaxDistKmh);
		minSpeedToStartChangingCam = Utils.KmhToMs(minSpeedToStartChangingCamKmh);

		localPos = UpdateCameraPos(0f, Vector3.zero);
		targetLocalPos = UpdateTargetPos(0f, Vector3.zero);
		
		idealLocalPos = localPos;
		idealTargetLocalPos = targetLocalPos;
	}
	
	void Update ()
	{
		Vector3 vel = target.rigidbody.velocity;
		float speedXZ = Mathf.Sqrt(vel.x*vel.x + vel.z*vel.z);

		//Update camera positions
		idealLocalPos = UpdateCameraPos(speedXZ, vel);
		idealTargetLocalPos = UpdateTargetPos(speedXZ, vel);
		
		idealLocalPos += positionToTargetFactor * idealTargetLocalPos;

		//Apply spring motion equations to make smooth transitions
		ApplySpring();

		//Apply transformations to camera
		transform.position = target.position + localPos;
		transform.LookAt(target.position + targetLocalPos, new Vector3(0f, 1f, 0f));
	}
	
	protected override Vector3 UpdateCameraPos(float speedXZ, Vector3 vel)
	{
		//Update camera position
		float factor = Mathf.Clamp01((speedXZ - minSpeedToStartChangingCam) /
			(speedForMaxDist - minSpeedToStartChangingCam));
		// With the defaults, 137.5 km/h gives a factor of 0.5 and an offset of (0,35,35).
		Vector3 newPos = Vector3.Lerp(initialPos, maxVelPos, factor);
		
		//Move backwards
		Vector3 y = vel;
		y.y = 0;
		// Below 0.5 m/s, the target's facing replaces the flattened velocity so a near-zero vector
		// is never normalized.
		if (y.sqrMagnitude < 0.25f) {
			y = new Vector3(target.forward.x, 0f, target.forward.z);
		}
		y.Normalize();
		float z = newPos.z;
		newPos.z = 0;
		// The z offset becomes a distance behind the direction of motion.
		newPos -= z*y;
		
		return newPos;
	}
	
	protected override Vector3 UpdateTargetPos(float speedXZ, Vector3 vel)
	{
		float factor = Mathf.Clamp01((speedXZ - minSpeedToStartChangingCam) /
			(speedForMaxDist - minSpeedToStartChangingCam));
		
		Vector3 vel2 = vel.normalized;
		Vector3 newTarget = factor * maxTargetAheadDist * vel2;
		
		return newTarget;
	}
}
