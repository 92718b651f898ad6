/*
 * Orbits the camera around a target, or the origin when none is set. Each frame UpdateInput turns
 * mouse movement since the previous frame into yaw and pitch (left button), distance (right) or
 * height offset (middle), then PositionCamera places the camera on a sphere of that radius and
 * aims it at the offset target point.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PhotoCamera : MonoBehaviour
{
	public float yaw;
	public float pitch;
	public float distance = 6.0f;
	public float minPitchDegs = -70.0f;
	public float maxPitchDegs = 70.0f;
	public float mouseChangeToDegrees = 1.0f;
	public float mouseChangeToDistance = 0.05f;
	public float offsetY;
	
	public Transform target;
	
	private Vector2 lastMousePos;

	void Start () {
	}
	
	void Update() {
		UpdateInput();
		PositionCamera();
	}
	
	void UpdateInput() {
		if (Input.GetMouseButton(0)) {
			float mouseDeltaX = Input.mousePosition.x - lastMousePos.x;
			float mouseDeltaY = Input.mousePosition.y - lastMousePos.y;
			
			float deltaYaw = mouseChangeToDegrees * mouseDeltaX;
			float deltaPitch = mouseChangeToDegrees * mouseDeltaY;
		
			pitch = Mathf.Clamp(pitch + deltaPitch, minPitchDegs, maxPitchDegs);
			// Wraps yaw into -180..180; 190 becomes -170.
			yaw += deltaYaw;
			while (yaw > 180.0f) {
				yaw -= 360.0f;
			}
			while (yaw < -180.0f) {
				yaw += 360.0f;
			}
		} else if (Input.GetMouseButton(1)) {
			float mouseDeltaY = Input.mousePosition.y - lastMousePos.y;
			float deltaDist = mouseChangeToDistance * mouseDeltaY;
			
			distance = Mathf.Max(1.0f, distance + deltaDist);
		} else if (Input.GetMouseButton(2)) {
			float mouseDeltaY = Input.mousePosition.y - lastMousePos.y;
			float deltaOffsetY = mouseChangeToDistance * mouseDeltaY;
			
			offsetY += deltaOffsetY;
		}
		// Stored every frame, even with no button down, so a new drag starts from the last frame's
		// position without a jump.
		lastMousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
	}
	
	void PositionCamera() {
		Vector3 targetPos = target != null ? target.position : Vector3.zero;
		targetPos.y += offsetY;
		float yawRads = Mathf.Deg2Rad * yaw;
		float pitchRads = Mathf.Deg2Rad * pitch;
		
		// With pitch 0, yaw 0 and distance 6 the camera sits 6 units along +Z from the target
		// point.
		float y = distance * Mathf.Sin(pitchRads);
		float z = distance * Mathf.Cos(pitchRads) * Mathf.Cos(yawRads);
		float x = distance * Mathf.Cos(pitchRads) * Mathf.Sin(yawRads);
		
		Vector3 posRelativeToTarget = new Vector3(x, y, z);

		transform.position = targetPos + posRelativeToTarget;
		transform.LookAt(targetPos, Vector3.up);
	}
}
