using UnityEngine;

public class MenusCamera : MonoBehaviour
{
	/// <summary>
	/// Radians; all pitch and yaw fields here are in radians, while the inspector fields are in
	/// degrees.
	/// </summary>
	public const float DefaultPitch = 0.34906584f; //(Pi/9)
	public const float DefaultYaw = 0f;
	
	public float minDistanceToCar = 5f;
	public float maxDistanceToCar = 10f;
	
	public float springStiffness = 1f;
	public float springDamping = 10f;
	
	public float maxYawOffsetDeg = 45f; //max yaw offset in degrees
	public float minPitchDeg = 5f; //min pitch in degrees
	public float maxPitchDeg = 60f; //max pitch in degrees

	public float mouseToAngleConst = 0.01f;
	
	public Vector3 renderTargetPos = new Vector3(0f, -250f, 0f);
	
	public bool AllowYawRotation { get; set; }
	public bool AllowPitchRotation { get; set; }
	
	private Vector3 localX = new Vector3(1f, 0f, 0f);
	private Vector3 localY = new Vector3(0f, 1f, 0f);
	private Vector3 localZ = new Vector3(0f, 0f, 1f);
	
	private Vector3 target;
	private float maxYawOffset;
	private float minPitch;
	private float maxPitch;
	
	private float pitch, yaw;
	private float targetPitch, targetYaw;
	private float pitchVel, yawVel;
	
	//The following fields and functions are for interpolation of the cameras between initial pos
	//and the real position
	private bool transitioning;
	private Vector3 transitionTarget = Vector3.zero;
	private Vector3 transitionPos = Vector3.zero;
	private Vector3 lastMousePos;
	
	private RenderTexture renderTarget;
	
	public float Yaw { get { return yaw; } }
	public float Pitch { get { return pitch; } }
	
	public Vector3 LocalX { get { return localX; } }
	public Vector3 LocalY { get { return localY; } }
	public Vector3 LocalZ  { get { return localZ; } }
	
	public bool Transitioning { get { return transitioning; } }
	public Vector3 Target { get { return target; } }
	
	void Start ()
	{
		Vector3 renderTarget = renderTargetPos;
		
		this.renderTarget = RenderTargetUtils.CreateRenderTarget(camera);
		RenderTargetUtils.CreateRenderTargetMesh(this.renderTarget, renderTarget);
		// Same setup as MenusCamerasManager; both put the render target at renderTargetPos.
		RenderTargetUtils.CreateRenderTargetCamera(renderTarget, true);

		UICamera uiCamera = FindObjectOfType (typeof(UICamera)) as UICamera;
		// The UI is rendered into this camera's render texture, so the UI camera must exist or
		// this throws.
		uiCamera.camera.targetTexture = this.renderTarget;
		
		maxYawOffset = (Mathf.PI/180)*maxYawOffsetDeg;
		minPitch = (Mathf.PI/180)*minPitchDeg;
		maxPitch = (Mathf.PI/180)*maxPitchDeg;
		
		uiCamera.useMouse = false;
	}
	
	void Update ()
	{
	}
	
	//Target should be position of the car to focus on
	public void SetCameraTarget(Vector3 pos)
	{
		transitioning = false;
		
		target = pos;
		
		//Get local y and z with respect to starting position
		localY = new Vector3(0f, 1f, 0f);
		// The local frame faces the car's horizontal direction from the world origin. A car at the
		// origin gives a zero vector and a frame that is not valid.
		localZ = pos;
		localZ.y = 0f;
		localZ.Normalize();
		//Get local x from  local y and local z
		localX = new Vector3(localZ.z, 0f, -localZ.x);
		
		targetYaw = yaw = 0f;
		targetPitch = pitch = MenusCamera.DefaultPitch;
		yawVel = pitchVel = 0f;
	}
	
	void UpdateInputs()
	{
	}
	
	void UpdateMovement()
	{
		float dt = Time.deltaTime;
		
		//Apply linear springs (linear to the difference of angles) to the rotation variables
		float damping = Mathf.Max(0f, 1f - springDamping * dt);
		
		yawVel *= damping;
		pitchVel *= damping;
		
		// Stiffness is added per frame without dt, so spring strength depends on frame rate.
		yawVel += springStiffness * (targetYaw - yaw);
		pitchVel += springStiffness * (targetPitch - pitch);
		
		yaw += yawVel * dt;
		pitch += pitchVel * dt;
	}
	
	void UpdatePosition()
	{
	}
	
	float Distance()
	{
		//Set the distance to the target
		//If yaw == 0, it means we are in the middle, therefore we want to have 
		//the shortest distance to the target (minDistance)
		float dist = 1f - (yaw + maxYawOffset) / (2f * maxYawOffset);
		float auxDistToTarget = Mathf.Lerp(minDistanceToCar, maxDistanceToCar, dist);
		return auxDistToTarget;
	}
	
	//Cameras transition management for game state transitions
	public void StartTransition()
	{
		transitioning = true;
		transitionTarget = target;
		transitionPos = transform.position;
	}
	
	public void UpdateTransition(Vector3 target, Vector3 pos)
	{
		//Check time to update and interpolate positions
		this.target = target;
		this.transitionTarget = target;
		this.transitionPos = pos;
		
		transform.position = pos;
		transform.LookAt(target);
	}
	
	public Vector3 CalculateInitialPosForTarget(Vector3 target)
	{
		Vector3 up = new Vector3(0f, 1f, 0f);
		Vector3 dir = target;
		dir.y = 0f;
		dir.Normalize();
		
		float cos = Mathf.Cos(MenusCamera.DefaultPitch);
		float sin = Mathf.Sin(MenusCamera.DefaultPitch);
		
		// Unit vector raised DefaultPitch above the horizontal direction from the origin to the
		// target.
		Vector3 camDir = sin*up+cos*dir;
		
		// Starts at the midpoint distance. Example: 5 and 10 give 7.5.
		float centerDist = 0.5f*(minDistanceToCar + maxDistanceToCar);
		Vector3 initialPos = target + centerDist*camDir;
		
		return initialPos; 
	}
}
