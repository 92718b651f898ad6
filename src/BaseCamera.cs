/*
 * Provides the spring shared by the camera classes that derive from this one. Subclasses supply
 * ideal camera and look-at positions through the two abstract methods, and ApplySpring eases the
 * current positions toward those ideals.
 */
using UnityEngine;

public abstract class BaseCamera : MonoBehaviour
{
	public Transform target;
	
	protected Vector3 localPos = Vector3.zero;
	protected Vector3 targetLocalPos = Vector3.zero;
	
	protected Vector3 idealLocalPos;
	protected Vector3 idealTargetLocalPos;

	public float cameraSpringStiffness = 0.25f;
	public float cameraSpringDamping = 10.0f;


	protected Vector3 localPosVel = Vector3.zero;
	protected Vector3 targetLocalPosVel = Vector3.zero;

	protected abstract Vector3 UpdateCameraPos(float speedXZ, Vector3 vel);
	protected abstract Vector3 UpdateTargetPos(float speedXZ, Vector3 vel);

	/// <summary>
	/// Damps both velocities, pulls them toward the ideal positions, then moves the positions by
	/// velocity times dt. With dt 0.02 and damping 10, the multiplier is 0.8. It is clamped at 0,
	/// so a long frame stops motion instead of reversing it. Stiffness is not scaled by dt, so the
	/// pull per frame does not depend on frame time.
	/// </summary>
	protected void ApplySpring() {
		float dt = Time.deltaTime;
		
		float dampingStrength = dt*cameraSpringDamping;
		float dampingMul = Mathf.Max(0, 1 - dampingStrength);

		localPosVel *= dampingMul;
		targetLocalPosVel *= dampingMul;

		float springStrength = cameraSpringStiffness;
		
		localPosVel += (idealLocalPos - localPos)*springStrength;
		targetLocalPosVel += (idealTargetLocalPos - targetLocalPos)*springStrength;
		
		localPos += dt*localPosVel;
		targetLocalPos += dt*targetLocalPosVel;
	}
}
