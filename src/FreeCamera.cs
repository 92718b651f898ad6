/*
 * Flies a camera with keys and mouse or with a gamepad, then keeps it inside the scene bounds.
 * Each Update runs the enabled input handlers, which change the transform directly. LimitMovement
 * then clamps the result and casts a ray from the previous position, so the camera stops just
 * short of colliders.
 */
using UnityEngine;

public class FreeCamera : MonoBehaviour
{
	public float movementSpeed = 10f;
	public float shiftSpeedMultiplier = 3f;
	public float angularSpeedDegs = 180f; //in degrees per second
	public float pixelsForMaxAngSpeed = 100f; //mouse pixels for maximum angular speed
	
	public float minPitchDegs = -60f; //pitch lower-bound in degrees
	public float maxPitchDegs = 60f; //pitch upper-bound in degrees
	
	public float minHeight;
	public float maxHeight = 100f;
	
	//Activation of controls
	public bool allowKeyMovement = true;
	public bool allowControllerMovement = true;
	
	public bool useFixedDeltaTime = true;
	
	private GamepadInputs gamepadInputs = new GamepadInputs();
	
	private TrackEditorLogic trackEditorLogic;
	
	void Start () {
		trackEditorLogic = FindObjectOfType(typeof(TrackEditorLogic)) as TrackEditorLogic;
	}

	void Update()
	{
		float dt;
		if (useFixedDeltaTime)
			dt = Time.fixedDeltaTime;
		else
			dt = Time.deltaTime;
		ManageInputs(dt);
	}
	
	public void InitToOtherCamera(Camera cam)
	{
		transform.position = cam.transform.position;
		transform.rotation = cam.transform.rotation;
		camera.fieldOfView = cam.fieldOfView;
	}

	void ManageInputs(float dt)
	{
		Vector3 prevPos = transform.position;
		if (allowKeyMovement) {
			ManageKeyInputs(dt);
		}
		if (allowControllerMovement) {
			ManageControllerInputs(dt);
		}
		LimitMovement(prevPos);
	}

	void ManageKeyInputs(float dt)
	{
		//Movement
		var movement = new Vector3(0, 0, 0);
		
		float xMovement = 0;
		if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
			xMovement++;
		if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
			xMovement--;
		
		float zMovement = 0;
		if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
			zMovement++;
		if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
			zMovement--;
		
		movement += xMovement * transform.right * movementSpeed;
		movement += zMovement * transform.forward * movementSpeed;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			movement *= shiftSpeedMultiplier;
		
		transform.position += movement * dt;
		
		//Rotation
		float h = Input.GetAxisRaw("Mouse X");
		float v = Input.GetAxisRaw("Mouse Y");
		// Mouse deltas are not scaled by dt. With the defaults, each unit of mouse movement turns
		// 1.8 degrees.
		float yawDelta = h * (angularSpeedDegs/pixelsForMaxAngSpeed);
		float pitchDelta = -v * (angularSpeedDegs/pixelsForMaxAngSpeed);
		
		float yaw = transform.localEulerAngles.y; 
		float pitch = transform.localEulerAngles.x;
		
		yaw += yawDelta;
		if (yaw < 0f)
			yaw += 360f;
		if (yaw > 360f)
			yaw -= 360;
		
		pitch += pitchDelta;
		// localEulerAngles returns 0..360, so a pitch of 350 becomes -10 here before clamping to
		// the pitch range.
		if (pitch > 180f)
			pitch -= 360;
		
		pitch = Mathf.Clamp (pitch, minPitchDegs, maxPitchDegs);
		
		transform.localEulerAngles = new Vector3(pitch, yaw, 0);
	}
	
	void ManageControllerInputs(float dt)
	{
		InputType inputType = GameSetupInfo.Instance.User.InputType;
		// Keyboard users skip the gamepad path entirely.
		if (inputType == InputType.Keyboard)
			return;
		
		gamepadInputs.Update(inputType);
		
		//Movement
		Vector3 movement = gamepadInputs.triggers * transform.forward * movementSpeed * shiftSpeedMultiplier;
		transform.position += movement * dt;
		
		//Rotation
		float yawDelta = gamepadInputs.horizontal * angularSpeedDegs * 0.05f;
		float pitchDelta = -gamepadInputs.vertical * angularSpeedDegs * 0.05f;
		
		float yaw = transform.localEulerAngles.y; 
		float pitch = transform.localEulerAngles.x;
		
		yaw += yawDelta;
		if (yaw < 0f)
			yaw += 360f;
		if (yaw > 360f)
			yaw -= 360;
		
		pitch += pitchDelta;
		if (pitch > 180f)
			pitch -= 360;
		
		pitch = Mathf.Clamp (pitch, minPitchDegs, maxPitchDegs);
		
		transform.localEulerAngles = new Vector3(pitch, yaw, 0);
	}
	
	void LimitMovement(Vector3 prevPos)
	{
		//Movement should be limited by bounds of the scene
		Vector2 bounds;
		if (trackEditorLogic != null) {
			bounds = trackEditorLogic.bounds;
		}
		else { bounds = new Vector2(400.0f, 400.0f); }
		Vector3 pos = transform.position;
		
		//Limit x, z and y coords
		pos.x = Mathf.Clamp(pos.x, -bounds.x, bounds.x);
		pos.z = Mathf.Clamp(pos.z, -bounds.y, bounds.y);
		// minHeight defaults to zero unless it is set in the Inspector.
		pos.y = Mathf.Clamp(pos.y, minHeight, maxHeight);
		
		Vector3 newDir = pos - prevPos;
		float mag = Vector3.Magnitude(newDir);
		if (mag < float.Epsilon) {return;}
		
		Vector3 dir = newDir.normalized;
		// The ray reaches half a unit beyond the move. On a hit, the camera is placed 0.25 off the
		// surface along its normal.
		mag += 0.5f;
		
		Ray ray = new Ray(prevPos, dir);
		RaycastHit hitInfo;
		
		if (Physics.Raycast(ray, out hitInfo, mag)) {
			pos = hitInfo.point + hitInfo.normal*0.25f;
		}
		
		transform.position = pos;
	}
}
