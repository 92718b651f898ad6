/*
 * Drives a chase camera behind a target car from FixedUpdate. Each step picks a look-at point near
 * the car, then computes an ideal offset whose direction and length blend between low-speed and
 * top-speed settings. The camera moves toward that offset on a damped spring, and the result is
 * clamped to a band around the ideal distance. The user's preferred camera type, read at start,
 * picks which of two inspector parameter sets every property returns. A forced direction bypasses
 * the spring.
 */
using UnityEngine;

public class ThirdPersonCamera : BaseGameCamera
{
	//--- Inspector variables ---
	public CameraType camType;
	public float maxSpeedKmh = 250.0f;

	[System.Serializable]
	public class CameraConfigParams
	{
		public float[] distancesPerSpeed = new float[] { 10.0f, 12.0f, 13.5f, 14.5f };
		public float minDistFactor = 0.75f;
		public float maxDistFactor = 1.4f;
		public float dirSpeedFactor = 1.0f;
		public float dirSpeedFactorMaxSpeed = 0.5f;
		public float upFactor = 0.4f;
		public float upFactorMaxSpeed = 0.1f;
		public Vector3 targetOffset = new Vector3(0.0f, 1.0f, 0.0f);
		public Vector3 targetOffsetMaxSpeed = new Vector3(0.0f, 1.0f, 0.0f);
		public float springK = 15.0f;
		public float springDamp = 5.0f;
	}
	public CameraConfigParams farCameraParams = new CameraConfigParams();
	public CameraConfigParams nearCameraParams = new CameraConfigParams();
	//--- end of Inspector variables ---

	private Car targetCar;
	private float maxSpeed;
	/// <summary>
	/// This stays true only until the first CalculatePosition call, which then snaps to the ideal
	/// position instead of springing from wherever the camera started.
	/// </summary>
	private bool reset = true;
	private Vector3 vel = new Vector3(0.0f,0.0f,0.0f);

	private bool forceCameraDirection = false;
	private Vector2 forcedCameraDirection = new Vector2(0.0f, 1.0f);

	private Vector3 targetPos;
	private Vector3 idealPos;

	public UnityEngine.Camera uiCamera;

	public new Transform Target
	{
		get { return target; }
		set { target = value; targetCar = target.GetComponent<Car>(); }
	}
	public bool ForceCameraDirection
	{
		get { return forceCameraDirection; }
		set { forceCameraDirection = value; }
	}
	public Vector2 ForcedCameraDirection
	{
		get { return forcedCameraDirection; }
		set { forcedCameraDirection = value.normalized; }
	}

	//--- Camera configs ---
	public CameraConfigParams ConfigParams
	{
		// Only CameraType.Far selects the far set; any other type uses the near set.
		get { return camType == CameraType.Far? farCameraParams : nearCameraParams; }
	}
	protected float[] DistancesPerSpeed
	{
		get { return camType == CameraType.Far? farCameraParams.distancesPerSpeed : nearCameraParams.distancesPerSpeed; }
	}
	protected float MinDistFactor
	{
		get { return camType == CameraType.Far? farCameraParams.minDistFactor : nearCameraParams.minDistFactor; }
	}
	protected float MaxDistFactor
	{
		get { return camType == CameraType.Far? farCameraParams.maxDistFactor : nearCameraParams.maxDistFactor; }
	}
	protected float DirSpeedFactor
	{
		get { return camType == CameraType.Far? farCameraParams.dirSpeedFactor : nearCameraParams.dirSpeedFactor; }
	}
	protected float DirSpeedFactorMaxSpeed
	{
		get { return camType == CameraType.Far? farCameraParams.dirSpeedFactorMaxSpeed : nearCameraParams.dirSpeedFactorMaxSpeed; }
	}
	protected float UpFactor
	{
		get { return camType == CameraType.Far? farCameraParams.upFactor : nearCameraParams.upFactor; }
	}
	protected float UpFactorMaxSpeed
	{
		get { return camType == CameraType.Far? farCameraParams.upFactorMaxSpeed : nearCameraParams.upFactorMaxSpeed; }
	}
	protected Vector3 TargetOffset
	{
		get { return camType == CameraType.Far? farCameraParams.targetOffset : nearCameraParams.targetOffset; }
	}
	protected Vector3 TargetOffsetMaxSpeed
	{
		get { return camType == CameraType.Far? farCameraParams.targetOffsetMaxSpeed : nearCameraParams.targetOffsetMaxSpeed; }
	}
	protected float SpringK
	{
		get { return camType == CameraType.Far? farCameraParams.springK : nearCameraParams.springK; }
	}
	protected float SpringDamp
	{
		get { return camType == CameraType.Far? farCameraParams.springDamp : nearCameraParams.springDamp; }
	}
	//--- End of Camera configs ---

	void Start()
	{
		maxSpeed = Utils.KmhToMs(maxSpeedKmh);
		
		// The user's stored preference overrides the camType set in the inspector.
		camType = GameSetupInfo.Instance.User.Options.PreferredCameraType;
	}

	void Update()
	{
		//fix for when we're paused
		if (Time.timeScale == 0.0f)
		{
			// FixedUpdate does not run while timeScale is 0, so Update steps the camera instead.
			// The spring step then has dt 0, and the offset is only re-clamped.
			UpdateCamera();
		}

		if (uiCamera != null)
		{
			uiCamera.gameObject.SetActive(true);
			uiCamera.transform.localPosition = new Vector3(0,0,0);
			uiCamera.transform.localRotation = Quaternion.identity;
		}
	}

	void FixedUpdate()
	{
		UpdateCamera();
	}

	void OnDrawGizmos()
	{
		if (target != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(idealPos, transform.position);
			Gizmos.color = Color.green;
			Gizmos.DrawLine(target.position, targetPos);
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, targetPos);
			Gizmos.color = Color.blue;
			Gizmos.DrawRay(transform.position, vel);
		}
	}

	public override void ConfigureForMultiplePlayers(int numHumanPlayers, int index)
	{
		base.ConfigureForMultiplePlayers(numHumanPlayers, index);
		
		if (uiCamera)
			uiCamera.rect = camera.rect;
	}
	
	public void ResetCamera()
	{
		targetPos = CalculateTargetPoint();
		Vector3 forward = target.forward;
		Vector3 up = target.up;
		Vector3 vel = target.rigidbody.velocity;
		
		Vector3 offset = CalculateIdealOffset(targetPos, forward, up, vel, false);
		idealPos = targetPos + offset;
		transform.position = idealPos;
		
		transform.LookAt(targetPos, Vector3.up);
	}

	void UpdateCamera()
	{
		targetPos = CalculateTargetPoint();
		Vector3 pos = CalculatePosition(targetPos);
		transform.position = pos;
		transform.LookAt(targetPos, Vector3.up);
	}

	Vector3 CalculateTargetPoint()
	{
		//we want to head towards a point in front of us
		//this point is influenced by our current speed
		Vector3 tp = target.position;
		Vector3 toCam = tp - transform.position;
		toCam.Normalize();
		
		float speed = targetCar.groundSpeed;
		// spf is the speed as a fraction of maxSpeed, capped at 1. With maxSpeedKmh 250 (about
		// 69.4 m/s), a car at 34.7 m/s gets spf 0.5 and an offset halfway between the two target
		// offsets.
		float spf = Mathf.Min(speed / maxSpeed, 1.0f);
		Vector3 offset = (1.0f - spf) * TargetOffset + spf * TargetOffsetMaxSpeed;
		tp += offset;
		return tp;
	}

	Vector3 CalculatePosition(Vector3 targetPos)
	{
		if (targetCar == null)
			return Vector3.zero;

		Vector3 pos;
		Vector3 lastPos = transform.position;
		Vector3 forward = target.forward;
		Vector3 up = target.up;
		Vector3 vel = target.rigidbody.velocity;
		
		if (!forceCameraDirection)
		{
			Vector3 offset = CalculateIdealOffset(targetPos, forward, up, vel, false);
			idealPos = targetPos + offset;
			
			Vector3 lastOffset = lastPos - targetPos;
			
			pos = idealPos;
			if (!reset)
			{
				Vector3 newOffset = ApplySpringForces(offset, lastOffset);
				pos = targetPos + newOffset;
			}
		}
		else
		{
			// The x of the forced direction runs along the car's right and y along its forward, so
			// (0, 1) is straight ahead of the car.
			Vector3 forcedDir = forcedCameraDirection.x * target.right + forcedCameraDirection.y * target.forward;
			// Passing forcedDir as both forward and velocity keeps the mixed direction parallel to
			// it. The camera therefore sits opposite that direction with no upward tilt.
			Vector3 offset = CalculateIdealOffset(targetPos, forcedDir, up, forcedDir, true);
			idealPos = targetPos + offset;
			pos = idealPos;
		}
		
		reset = false;
		
		return pos;
	}
	
	Vector3 CalculateIdealOffset(Vector3 pos, Vector3 forward, Vector3 up, Vector3 vel, bool forcedDir)
	{
		//take a minimum speed so we don't have trouble with dividing a vector by 0
		float speed = Mathf.Max(0.1f, targetCar.groundSpeed);
		Vector3 velDir = vel *(1.0f / speed);
		
		float spf = Mathf.Min(speed / maxSpeed, 1.0f);
		
		// f = 1 aims purely along the car's forward and f = 0 purely along its velocity. With the
		// default factors, f goes from 1.0 at rest to 0.5 at top speed.
		float f = (1.0f - spf) * DirSpeedFactor + spf * DirSpeedFactorMaxSpeed;
		Vector3 mixedDir = f * forward + (1.0f - f) * velDir;

		float v = (1.0f - spf) * UpFactor + spf * UpFactorMaxSpeed;
		if (forcedDir)
		{
			v = 0.0f;
		}
		// Negating places the camera behind the blended direction, and the up term raises it.
		// Normalizing keeps only the direction; the ideal distance sets the length.
		mixedDir = -mixedDir + v * up;
		mixedDir.Normalize();
		
		float dist = CalculateIdealDistance(spf);
		
		Vector3 offset = mixedDir * dist;

		return offset;
	}
	
	float CalculateIdealDistance(float speedT)
	{
		float dist;
		
		float[] distances = DistancesPerSpeed;
		
		// This is a piecewise-linear lookup. With distances {10, 12, 13.5, 14.5}, speedT 0.5 gives
		// idx 1.5 and a distance of 12.75, while speedT 1 lands on the last index and returns 14.5
		// through the else branch.
		float idx = speedT * (distances.Length - 1);
		int idxi = Mathf.FloorToInt(idx);
		int idxi1 = idxi + 1;
		if (idxi1 < distances.Length)
		{
			float f = idx - idxi;
			dist = (1.0f - f) * distances[idxi] + f * distances[idxi1];
		}
		else
		{
			dist = distances[idxi];
		}
		
		return dist;
	}

	Vector3 ApplySpringForces(Vector3 idealOffset, Vector3 lastOffset)
	{
		float dt = Time.timeScale * Time.fixedDeltaTime;
		Vector3 delta = idealOffset - lastOffset;
		
		Vector3 aStretch = delta * SpringK;
		
		float b = SpringDamp * dt;
		// b is the fraction of velocity removed by damping this step, capped at 1 so damping can
		// stop but never reverse the velocity. With springDamp 5 and a 0.02 s step, 10% is
		// removed.
		b = Mathf.Min(b, 1.0f);
		vel = vel - b * vel;
		
		Vector3 dx = vel * dt;
		// Position advances by the current velocity plus half the spring acceleration times dt
		// squared; only then is the velocity updated with that acceleration.
		dx += 0.5f * dt * dt * aStretch;
		Vector3 newOffset = lastOffset + dx;

		vel += aStretch * dt;

		newOffset = ApplySpringConstrains(newOffset, idealOffset);
		
		return newOffset;
	}

	Vector3 ApplySpringConstrains(Vector3 offset, Vector3 idealOffset)
	{
		Vector3 newOffset = offset;
		
		float magIdealOffset = idealOffset.magnitude;
		float magMinOffset = magIdealOffset * MinDistFactor;
		float magMaxOffset = magIdealOffset * MaxDistFactor;
		
		float currMagOffset = offset.magnitude;
		// Offset length is clamped to between MinDistFactor and MaxDistFactor times the ideal
		// length, keeping its direction. An ideal length of 12 with factors 0.75 and 1.4 allows 9
		// to 16.8.
		if (currMagOffset < magMinOffset)
		{
			newOffset *= magMinOffset / currMagOffset;
		}
		else if (currMagOffset > magMaxOffset)
		{
			newOffset *= magMaxOffset / currMagOffset;
		}
		
		return newOffset;
	}

	protected override Vector3 UpdateCameraPos(float speedXZ, Vector3 vel)
	{
		DebugUtils.Assert(false, "Not implemented!");
		return transform.position;
	}

	protected override Vector3 UpdateTargetPos(float speedXZ, Vector3 vel)
	{
		DebugUtils.Assert(false, "Not implemented!");
		return target.position;
	}
}
