/*
 * Turns the camera toward a point and, on request, narrows its field of view as the point gets
 * farther away; UpdateCamera follows a player plus an offset and restores the field of view read
 * in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ReplayCamera : MonoBehaviour 
{
	public const float MinFoV = 5.0f;
	public const float MaxFoV = 90.0f;
	public const float FocusSphereRadius = 5.0f;
	
	public bool followPlayer = true;
	public Vector3 offsetFromPlayer = new Vector3(0.0f, 0.0f, 0.0f);
	
	private float initialFoV;
	
	void Awake() {
		DebugUtils.Assert(this.camera != null, "This replay camera is not an actual camera!");
		this.initialFoV = this.camera.fieldOfView;
	}
	
	public virtual void UpdateCamera(LogicPlayer target) {
		if (this.followPlayer) {
			Vector3 targetPos = target.transform.position + offsetFromPlayer;
			FocusOnPoint(targetPos, false);
		}
	}
	
	public void FocusOnPoint(Vector3 targetPos, bool focusFoV) {
		// Calculate dir from camera to point:
		Vector3 dirVecF = targetPos - this.transform.position;
		dirVecF.Normalize();
		
		// Get suitable up vector:
		Vector3 upVectorF = Vector3.up;
		// Looking nearly straight up or down, world up is almost parallel to the view, so the
		// camera's own up is used, or the X axis if that is parallel too.
		if (Mathf.Abs(dirVecF.y) > 0.9999f) {
			upVectorF = this.transform.up;
		    float diff = Vector3.Dot(dirVecF, upVectorF);
		    if (diff > 0.9999f) {
		      upVectorF = new Vector3(1.0f, 0.0f, 0.0f);
		    }
		}
		
		//Orient towards the target pos:
		this.transform.LookAt(targetPos, upVectorF);
		
		// Calculate relative fov:
		if (focusFoV) {
			float d = (targetPos - this.transform.position).magnitude;
			float hmFactor = 2.0f*FocusSphereRadius/d;
			// At distance 10 this is atan(1) = 45 degrees; at 100 about 5.7.
			float fov = Mathf.Rad2Deg*Mathf.Atan(hmFactor);
			fov = Mathf.Clamp(fov, MinFoV, MaxFoV);
			this.camera.fieldOfView = fov;
		} else {
			this.camera.fieldOfView = this.initialFoV;
		}
	}
}
