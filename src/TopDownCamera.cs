/*
 * Keeps an overhead camera above a rigidbody target and aims it ahead along the target's velocity.
 * Both the height offset and the look-ahead grow as horizontal speed rises between two thresholds.
 * ApplySpring runs after these ideals are computed and before the camera is placed.
 */
using UnityEngine;

public class TopDownCamera : BaseGameCamera
{
	public Vector3 cameraUp = new Vector3(0.0f, 0.0f, 1.0f);
	public Vector3 initialPos = new Vector3(0.0f, 50.0f, 0.0f);
	public Vector3 maxVelPos = new Vector3(0.0f, 60.0f, 0.0f);

	public float minSpeedToStartChangingCamKmh = 75.0f;
	public float speedForMaxDistKmh = 200.0f;
	public float maxTargetAheadDist = 20.0f;

	public float positionToTargetFactor = 0.5f;

	public SeeThroughCamera seeThroughCamera;
	float speedForMaxDist;
	float minSpeedToStartChangingCam;

	void Start()
	{
		speedForMaxDist = Utils.KmhToMs(speedForMaxDistKmh);
		minSpeedToStartChangingCam = Utils.KmhToMs(minSpeedToStartChangingCamKmh);
		localPos = UpdateCameraPos(0.0f, Vector3.zero);
		targetLocalPos = UpdateTargetPos(0.0f, Vector3.zero);
		
		idealLocalPos = localPos;
		idealTargetLocalPos = targetLocalPos;
	}

	void Update()
	{
		DebugUtils.Assert(target != null && target.rigidbody != null, "Invalid camera: we need a target that's got a rigid body!");

		if (seeThroughCamera != null)
		{
			seeThroughCamera.gameObject.SetActive(true);
		}

		Vector3 vel = target.rigidbody.velocity;
		float speedXZ = Mathf.Sqrt(vel.x * vel.x + vel.z * vel.z);
		
		idealLocalPos = UpdateCameraPos(speedXZ, vel);
		idealTargetLocalPos = UpdateTargetPos(speedXZ, vel);
		
		// The camera is also shifted by positionToTargetFactor times the look-ahead, which is half
		// of it by default.
		idealLocalPos += positionToTargetFactor * idealTargetLocalPos;

		ApplySpring();

		transform.position = target.position + localPos;
		transform.LookAt(target.position + targetLocalPos, cameraUp);
	}

	protected override Vector3 UpdateCameraPos(float speedXZ, Vector3 vel)
	{
		// With the defaults, t goes from 0 to 1 as horizontal speed goes from 75 to 200 km/h. At
		// 137.5 km/h t is 0.5, giving a height offset of (0, 55, 0) and, in UpdateTargetPos, a
		// look-ahead of 10 units along the velocity.
		float t = Mathf.Clamp01((speedXZ - minSpeedToStartChangingCam) / (speedForMaxDist - minSpeedToStartChangingCam));
		Vector3 p = Vector3.Lerp(initialPos, maxVelPos, t);
		return p;
	}

	protected override Vector3 UpdateTargetPos(float speedXZ, Vector3 vel)
	{
		float t = Mathf.Clamp01((speedXZ - minSpeedToStartChangingCam) / (speedForMaxDist - minSpeedToStartChangingCam));
		Vector3 normVel = vel.normalized;
		Vector3 aheadDist = t * maxTargetAheadDist * normVel;
		
		return aheadDist;
	}
}
