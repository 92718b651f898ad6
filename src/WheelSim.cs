using System;
using UnityEngine;

/// <summary>
/// Runs one wheel per physics step: ground raycast, suspension, spin, then grip forces applied to
/// the car's rigidbody at the contact point.
/// </summary>
public class WheelSim : MonoBehaviour
{
	public static bool RenderForcesInGizmos = true;
	public static bool RenderWheelForcesEnabled = true;
    public PhysicMaterial wheelPhysicsMat;

    public const float ExtraMarginRaycast = 0.5f;
	
	// Wheel Physics Constants
	public float radius = 0.25f;                    // in meters
	public float wheelMass = 50.0f;                 // in kilograms
	public float angularDamping = 0.1f;             // because aim wheels in real life don't spin around forever 
	public float maxAngAccelToAdaptToGroundSpeed = 2000.0f;  // to make the wheel behave better on transition from in the air (angVel = maximum) to on the ground (angVel = small)
	
	// To model the friction forces to be applied to the wheel when in the ground
	public WheelSlipFrictionCurveDesc forwardFriction = new WheelSlipFrictionCurveDesc();
	public WheelSlipFrictionCurveDesc sidewaysFriction = new WheelSlipFrictionCurveDesc();
	/// <summary>
	/// Built with no descriptor here; Start replaces both curves with ones over the inspector
	/// descriptors.
	/// </summary>
	private WheelSlipFrictionCurve forwardFrictionCurve = new WheelSlipFrictionCurve(null);
	private WheelSlipFrictionCurve sidewaysFrictionCurve = new WheelSlipFrictionCurve(null);
	
	public SuspensionDesc suspensionSpring = SuspensionDesc.DefaultSuspension;
	
	// Wheel Properties that we need to keep track of
	private Car car;
	private Rigidbody vehicleRigidBody;
	private Vector3 wheelGroundVelocity = new Vector3(0,0,0);
	private RaycastHit raycastHit;
	private float raycastLength = 1;
	private Suspension suspension;
	private float motorTorque=0;
	private float brakeTorque=0;
	private float handBrakeTorque = 0;
	private float absBrakeMultiplier = 1;
	private bool isGrounded;
	private bool lastIsGrounded;
	private bool isSkidding;
	private float angularVelocity;  // in rad/s
	private float groundFwdSpeed;
	private float groundSideSpeed;
	private float totalGroundSpeed;
	private float forwardSlip;
	private float sidewaysSlip;
	private bool absActive;
	/// <summary>
	/// Start sets this to 0.5*m*r^2, a solid disc: 50 kg and 0.25 m give 1.5625 kg·m².
	/// </summary>
	private float wheelInertiaTensor = 1;
	private Vector3 lastSideForce = new Vector3(0,0,0);
	private Vector3 lastFwdForce = new Vector3(0,0,0);
	private int raycastMask;
	private Collider[] carColliders;
	private int groundLayer;
	private int groundMask;
	internal float fwdForceMagnitude = 0;
	internal float sideForceMagnitude = 0;
	
	/// <summary>
	/// About 9.549, so 10 rad/s reads as roughly 95.5 RPM.
	/// </summary>
	public static float radToRPMFactor = 60f/(2*Mathf.PI);
	
	public bool IsGrounded { get { return isGrounded; } }
	
	public bool IsSkidding{ get { return isSkidding; } }
	
	public float AngularVelocity { get { return angularVelocity; } }
	
	public float RPM { get { return angularVelocity*radToRPMFactor; } }

	const float forceScaleFactor = 0.002f;
	
    public bool ABSActive
    {
        get { return absActive; }
    }

    public bool LastIsGrounded
    {
        get { return lastIsGrounded; }
    }

    public float MotorTorque
    {
        get { return motorTorque; }
        set { motorTorque = value; }
    }

    public float BrakeTorque
    {
        get { return brakeTorque; }
        set { brakeTorque = value; }
    }
    
    public float HandBrakeTorque
    {
        get { return handBrakeTorque; }
        set { handBrakeTorque = value; }
    }
	
	public Car Vehicle
	{
		get { return car; }
		set { car = value; }
	}
	
	public Rigidbody VehicleRigidBody
	{
		get { return vehicleRigidBody; }
	}

	public Vector3 GroundVelocity
	{
		get { return wheelGroundVelocity; }
	}

	public float GroundFwdSpeed
	{
		get { return groundFwdSpeed; }
	}

	public float GroundSideSpeed
	{
		get { return groundSideSpeed; }
	}

	public float TotalGroundSpeed
	{
		get { return totalGroundSpeed; }
	}

	public float ForwardSlip
	{
		get { return forwardSlip; }
	}

	public float SidewaysSlip
	{
		get { return sidewaysSlip; }
	}

	public Vector3 WheelPos
	{
		get
		{
			// Displacement is measured down along -up from the transform; before Start there is no
			// suspension, so the transform position is returned.
			float displacement = suspension!=null ? suspension.displacement : 0.0f;
			Vector3 pos = transform.position - transform.up*displacement;
			return pos;
		}
	}
	
	void Start() {
		gameObject.layer = LayerMask.NameToLayer("Wheels");
		forwardFrictionCurve = new WheelSlipFrictionCurve(forwardFriction);
		sidewaysFrictionCurve = new WheelSlipFrictionCurve(sidewaysFriction);
		wheelInertiaTensor = 0.5f*wheelMass*radius*radius;
		
		// The search starts at this object itself and stops at the first Car found up the
		// hierarchy.
		for (Transform xform = transform; xform != null && car == null; xform = xform.parent) {
			car = xform.GetComponent<Car>();
		}
		
		suspension = new Suspension(this);

        // Add sphere collider
        SphereCollider wheelCollider = gameObject.AddComponent<SphereCollider>();
        wheelCollider.radius = radius;
        // Puts the sphere at the suspension's upper position, below the transform.
        wheelCollider.center = new Vector3(0, -suspension.Desc.upperPos, 0);
        if (wheelPhysicsMat != null)
        {
            wheelCollider.material = wheelPhysicsMat;
            wheelCollider.sharedMaterial = wheelPhysicsMat;
        }

        groundLayer = LayerMask.NameToLayer("Ground");
		groundMask = 1<<groundLayer;
		int checkpointsLayer = LayerMask.NameToLayer("Checkpoints");
		int triggersLayer = LayerMask.NameToLayer("Triggers");
		// Every layer except checkpoints and triggers.
		raycastMask  = ~((1<<checkpointsLayer) | (1<<triggersLayer));
		
		if(car != null) {
			vehicleRigidBody = car.rigidbody;
			carColliders = car.GetComponentsInChildren<Collider>();
		}
	}

	const float SlowFwdSpeed = 10.0f;
	const float FastFwdSpeed = 40.0f;
	const float MinABSBrakeMultiplier = 0.1f;
	
	void FixedUpdate() {
        // Dont update if we are paused
        if (Time.timeScale==0.0f)
		{
			return;
		}
		
		float dt = Time.deltaTime;

        // Forces stay zero on airborne steps, so gizmos and GetGroundHit never show the previous
        // step's values.
        ResetUpdateAttribs();

		// This will try to find the ground below the wheel and update the suspension accordingly
		DoWheelRaycast();
		
		// Deal with upadting the suspension and if we are on the ground calculate side and forward forces
	    suspension.Update(dt, raycastHit);
		
		// Needs this step's raycastHit; the spin adaptation after it needs groundFwdSpeed.
		CalculateGroundVelocities();
		
		AdaptAngularVelocityToGroundSpeed(dt);
		
		// Runs after the adaptation, so the slip read by CalculateForwardForce comes from this
		// step's motor and brake torque.
		UpdateWheelRPM(dt);
		
		// Update side and forward forces
		
		if (isGrounded) {
			lastFwdForce = CalculateForwardForce(dt);
			lastSideForce = CalculateSidewaysForce(dt);
			
			// Now apply the forces to the contact point of the wheel with the world
			Vector3 totalForce = lastFwdForce + lastSideForce;
			Vector3 groundPos = raycastHit.point;
			// Applied at the contact point, so the push also produces torque on the body.
			vehicleRigidBody.AddForceAtPosition(totalForce,groundPos, ForceMode.Force);
			
			// Reads this step's forwardSlip; the multiplier it sets only affects braking in the
			// next step's UpdateWheelRPM.
			UpdateABS(dt);
		} else {
			absActive = false;
			absBrakeMultiplier = 1.0f;
		}
	}
	
	void OnDrawGizmos() {
		Gizmos.color = Color.green;
		Vector3 upperPos = transform.position - transform.up * suspensionSpring.upperPos;
		Vector3 lowerPos = transform.position - transform.up * suspensionSpring.lowerPos;
		Gizmos.DrawLine(upperPos, lowerPos);
		Gizmos.DrawLine(upperPos-0.05f*transform.forward, upperPos+0.05f*transform.forward);
		Gizmos.DrawLine(lowerPos-0.05f*transform.forward, lowerPos+0.05f*transform.forward);
		
		Vector3 wheelPos = WheelPos;
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(wheelPos-0.05f*transform.forward, wheelPos+0.05f*transform.forward);
		
		Gizmos.color = new Color(0.6f, 1f ,0.4f);
		Utils.DrawGizmosCircle(wheelPos, transform.right, radius);
		
		// Render some arrows that represent the local forces applied to this wheel along (forward, sideways, vertical) directions
		if (RenderForcesInGizmos)
		{
			// render suspension (axial) forces
			Gizmos.color = Color.red;
			if (suspension != null)
				Utils.DrawGizmosArrow(transform.position, transform.position+forceScaleFactor*suspension.lastSuspensionForce);
			
			// render forward force
			Gizmos.color = Color.blue;
			Utils.DrawGizmosArrow(raycastHit.point, raycastHit.point+forceScaleFactor*lastFwdForce);
				
			// render sideways force
			Gizmos.color = Color.green;
			Utils.DrawGizmosArrow(raycastHit.point, raycastHit.point+forceScaleFactor*lastSideForce);
		}
	}
	
	public void RenderWheelForces()
	{
		DrawHelper.DrawArrow(transform.position, transform.position+suspension.lastSuspensionForce*forceScaleFactor, new Color(1f, 1f, 0f, 1f));
		DrawHelper.DrawArrow(transform.position, transform.position+lastFwdForce*forceScaleFactor, new Color(0f, 0f, 1f, 1f));
		DrawHelper.DrawArrow(transform.position, transform.position+lastSideForce*forceScaleFactor, new Color(1f, 0f,0f,1f));
	}
	
	public void DrawWheelInfo(Vector2 pos)
	{
		DrawSuspensionState(pos);

		string infoText = String.Format("Fwd Slip = {0:0.00}\nSide Slip = {1:0.00}", forwardSlip, sidewaysSlip);
		DrawHelper.DrawText(infoText, pos+new Vector2(-0.025f,-0.115f));
		
		Color absColorEnabled = ABSActive ? Color.red : Color.gray;
		DrawHelper.DrawText("ABS", pos+new Vector2(0.05f, -0.05f), absColorEnabled); 
	}

	private void DrawSuspensionState(Vector2 pos)
	{
		Vector2 pos2 = new Vector2(pos.x, pos.y-0.1f);
		DrawHelper.DrawLine2D(pos, pos2, Color.white);
		
		Vector2 horzOffset = new Vector2(0.005f, 0);
		
		DrawHelper.DrawLine2D(pos-horzOffset, pos+horzOffset, Color.white);
		DrawHelper.DrawLine2D(pos2-horzOffset, pos2+horzOffset, Color.white);
		// 0 at upperPos and 1 at lowerPos: upperPos 0.1, lowerPos 0.4 and displacement 0.25 give
		// 0.5, drawn 0.05 below pos.
		float alpha = (suspension.displacement - suspensionSpring.upperPos)/(suspensionSpring.lowerPos - suspensionSpring.upperPos);
		Vector2 wheelPosPos = new Vector2(pos.x, pos.y+alpha*-0.1f);
		DrawHelper.DrawLine2D(wheelPosPos-2*horzOffset, wheelPosPos+2*horzOffset, Color.red);
	}

	// Exported interface
	
    // Logically the core computations are now done inside the Wheel class, 
    // but in order to store such wheels inside a car (more convenient multiplying by powerFactor, 
    // brakingFactor ...) we need such function to be callable from outside)
    public bool GetGroundHit(out WheelHit wheelHit)
    {
        // When not grounded raycastHit was reset, so collider is null and point is zero. force
        // holds only the forward force magnitude.
        wheelHit = new WheelHit();  // all the rest is default initialized

        wheelHit.collider = raycastHit.collider;
        wheelHit.point = raycastHit.point;
        wheelHit.normal = raycastHit.normal;
        wheelHit.forwardDir = transform.forward;
        wheelHit.forwardSlip = forwardSlip;
        wheelHit.sidewaysDir = transform.right;
        wheelHit.sidewaysSlip = sidewaysSlip;
        wheelHit.force = lastFwdForce.magnitude;

        return isGrounded;
    }
	
	public void SetFrictionCurves(WheelSlipFrictionCurveDesc fwdFrictionCurveDesc, WheelSlipFrictionCurveDesc sideFrictionCurveDesc)
	{
		forwardFriction = fwdFrictionCurveDesc;
		sidewaysFriction = sideFrictionCurveDesc;
		// The curves share the descriptor objects with the public fields, so later edits to those
		// fields reach the curves too.
		forwardFrictionCurve.desc = fwdFrictionCurveDesc;
		sidewaysFrictionCurve.desc = sideFrictionCurveDesc;
	}
	
	// Reset intermediate steps variables
	private void ResetUpdateAttribs()
	{
		forwardSlip = 0;
		sidewaysSlip = 0;
		lastFwdForce = new Vector3(0,0,0);
		lastSideForce = new Vector3(0,0,0);
		fwdForceMagnitude = 0;
		sideForceMagnitude = 0;
	}

	// Issues a raycast downwards to detect the ground. If hit then isGrounded is set to true
	private void DoWheelRaycast()
	{
		Vector3 rayDir = -transform.up;
		// The extra margin applies only when the wheel was grounded last step, so contact holds
		// while the suspension briefly extends.
		float extraMargin = isGrounded ? ExtraMarginRaycast : 0f;
		
		// Let d = distance from upper-pos of the suspension to the ground.
		// We want to find out the ground if d <= suspensionLengthRest + radius
		// but we give him an extra margin in case he is lifted from the ground, 
		// so that the returned displacement information is reliable
		// so we check if  d <= suspensionLengthRest + radius + max_dist_checkpoints_o_objects_outside_ground
		// To avoid hitting checkpoints and triggers we set a custom layer mask
		float dLength = suspensionSpring.lowerPos - suspensionSpring.upperPos;
		// The origin sits one radius above the upper position, so the ray must cover the travel
		// plus the whole diameter. upperPos 0.1, lowerPos 0.4 and radius 0.25 give 0.8, or 1.3
		// with the margin.
		float dMax = dLength + 2*radius;
		raycastLength = dMax + extraMargin;
		Vector3 rayOrigin = transform.position + (radius-suspensionSpring.upperPos)*transform.up;
		
		float minDist = Single.MaxValue;
		
		// First attempt, if we know we can hit the ground, then we only do this raycast
		bool success = Physics.Raycast(rayOrigin, rayDir, out raycastHit, dMax, groundMask);
		if (!success)
		{
			// Perform a raycast and get the first collision we can find, without colliding
			// in a slider/trigger/checkpoint
			RaycastHit[] hits = Physics.RaycastAll(rayOrigin, rayDir, raycastLength, raycastMask);
			for (int i=0; i<hits.Length; i++)
			{
				// RaycastAll has no guaranteed order, so the nearest match is kept. The car's own
				// colliders and triggers are skipped, and hits past dMax count only on the ground
				// layer.
				if (hits[i].distance<minDist 
                    && IsValidCollider(hits[i].collider)
                     && (hits[i].distance < dMax || hits[i].collider.gameObject.layer == groundLayer)
                    )
				{
					minDist = hits[i].distance;
					raycastHit = hits[i];
				}
			}
		}	
		else
		{
			minDist = raycastHit.distance;
		}
		
		// Update suspension state
		lastIsGrounded = isGrounded;
		// With no accepted hit minDist is still MaxValue, so this is false.
		isGrounded = minDist <= raycastLength;
		
		if (!isGrounded) {
			raycastHit = new RaycastHit();
		}
	}
	
	private bool IsValidCollider(Collider collider)
	{
		// Without car colliders no collider is excluded.
		int i = carColliders != null ? Array.IndexOf(carColliders, collider) : -1;
		bool valid = collider != null && !collider.isTrigger && i<0;
		return valid;
	}
	
	private void CalculateGroundVelocities()
	{
		if(isGrounded)
		{
			wheelGroundVelocity = vehicleRigidBody.GetPointVelocity(raycastHit.point);
			groundFwdSpeed = Vector3.Dot(wheelGroundVelocity, transform.forward);
			groundSideSpeed = Vector3.Dot(wheelGroundVelocity, transform.right);
			// The component along the wheel's up axis is left out.
			totalGroundSpeed = Mathf.Sqrt(groundFwdSpeed*groundFwdSpeed + groundSideSpeed*groundSideSpeed); 
		}
		else
		{
			// Airborne, the velocity is taken at the wheel centre and the speeds are zeroed, so
			// slip and forces stay zero.
			wheelGroundVelocity = vehicleRigidBody.GetPointVelocity(WheelPos);
			groundFwdSpeed = 0;
			groundSideSpeed = 0;
			totalGroundSpeed = 0;
		}
	}
	
	private void UpdateWheelRPM(float dt)
	{
		// 1) First of all apply force of angular damping
		float dRPM = angularDamping*angularVelocity * dt;
		if (angularVelocity>=0) {
			dRPM = Mathf.Min(angularVelocity, dRPM);
		} else {
			dRPM = Mathf.Max(angularVelocity, dRPM);	
		}
		angularVelocity -= dRPM;
		
		// 2) Now apply forces due to wheel motor, brakes and ABS
		float angAccelDueTorque = motorTorque/wheelInertiaTensor;
		float dRPMDueTorque = angAccelDueTorque * dt;
		angularVelocity += dRPMDueTorque;

		// finally apply braking forces (if any) due to brake or hand brake
		float totalBrakeTorque = absBrakeMultiplier*brakeTorque + handBrakeTorque;
		float angAccelDueBrakes = totalBrakeTorque/wheelInertiaTensor;
		float dRPMDueBrakes = angAccelDueBrakes * dt;
		// Brakes only slow the wheel toward zero and never reverse it.
		if (angularVelocity>=0) {
			dRPMDueBrakes = Mathf.Min(angularVelocity, dRPMDueBrakes);
		} else {
			dRPMDueBrakes = Mathf.Max(angularVelocity, -dRPMDueBrakes);
		}
		angularVelocity -= dRPMDueBrakes;
	}
	
	private void AdaptAngularVelocityToGroundSpeed(float dt)
	{
		if (!isGrounded) {
			return;
		}
		
		// Effective RPM that would yield non-skidding forward speed from rigidbody.getPointVelocity
		// See below how it is used
		float groundAngularVelocity = groundFwdSpeed / radius;
		
		// Boost to handle the case when we just touched the ground (a.k.a. adapt)
		// Apply this boosting only if the force needed to boost it is below a certain threshold
		float angVelBoostNeeded = groundAngularVelocity - angularVelocity;
		// 2000 at dt 0.02 allows 40 rad/s of change per step. A larger gap counts as skidding.
		float maxAngAccelForBoost = maxAngAccelToAdaptToGroundSpeed * dt;
		
		// Because of the early return, this keeps its last grounded value while airborne.
		isSkidding = Mathf.Abs(angVelBoostNeeded) > maxAngAccelForBoost;  // determine is skidding
		
		if (!isSkidding) {
			angularVelocity = groundAngularVelocity;
		} else {
			angVelBoostNeeded = Mathf.Clamp(angVelBoostNeeded, -maxAngAccelForBoost, maxAngAccelForBoost);
			angularVelocity += angVelBoostNeeded;
		}
	}
	
	private Vector3 CalculateForwardForce(float dt)
	{
		Vector3 fwdForce = new Vector3(0,0,0);
		
		// For ks we take the absolutel value, otherwise if the vehicle is inverted we cannot model
		// the slip correctly
		float wheelHubSpeed = Mathf.Abs(groundFwdSpeed);
		// A floor of 10 m/s keeps the divisor from getting small: 50 rad/s, 0.25 m and 5 m/s give
		// (12.5-5)/10 = 0.75.
		if (wheelHubSpeed<SlowFwdSpeed) { wheelHubSpeed = SlowFwdSpeed; }
		
		forwardSlip = (angularVelocity*radius - groundFwdSpeed) / wheelHubSpeed;
		
		float slipSign = Mathf.Sign(forwardSlip);  // direction of force = corrects the slip
		// This is per wheel: extremumValue 10 with mass 1000 gives up to 10000 N.
		float forceMagnitude = forwardFrictionCurve[forwardSlip] * car.mass;  // friction curves multiplied by vehicle mass
		fwdForceMagnitude = slipSign * forceMagnitude;
		fwdForce = fwdForceMagnitude * transform.forward;
		return fwdForce;
	}
	
	private Vector3 CalculateSidewaysForce(float dt)
	{
		Vector3 sideForce = new Vector3(0,0,0);
		
		if ( Mathf.Abs(groundSideSpeed) < float.Epsilon ) {
			return sideForce;
		}
		
		// First step: See if the sideways velocity of the wheel is too high to be taken into account
		// For this we simply check if the velocity will stop within < 4 frames (time = dt). In this way
		// we ensure that high sideways velocities do not affect the simulation (Rigidbody.addForceAtPosition
		// is quite nasty when trying to do sideways drift with a lot of RPM involved)
		float maxImpulsePossible = float.MaxValue;
		if (dt>float.Epsilon) {
			// The force that would cancel the side speed in 4 steps: mass 1000, 2 m/s and dt 0.02
			// give 25000 N.
			maxImpulsePossible = Mathf.Abs(groundSideSpeed * vehicleRigidBody.mass)/(4*dt);
		}
		
		// For ks we take the absolutel value, otherwise if the vehicle is inverted we cannot model
		// the slip correctly. We clamp it to be at least MinGroundFwdSpeed otherwise we would have a division
		// by a very small number and that can generate insta accels
		float wheelHubSpeed = Mathf.Clamp(Mathf.Abs(groundFwdSpeed), SlowFwdSpeed, FastFwdSpeed);
		
		// slip angle (alpha) = tan-1(V_sideways/|V_forward|)
		sidewaysSlip = Mathf.Abs(groundSideSpeed / wheelHubSpeed);

		float slipSign = -Mathf.Sign(groundSideSpeed);  // Force is on the opposite direction of the slip to correct it
		
		// No correction: try to model the potential skidding and correcting forces along the sideways axis
		float forceMagnitude = sidewaysFrictionCurve[sidewaysSlip] * car.mass;  // friction curves multiplied by vehicle mass
		sideForceMagnitude = forceMagnitude;
		// The cap is applied before the sign, so it bounds the magnitude either way.
		sideForceMagnitude = Mathf.Min(sideForceMagnitude, maxImpulsePossible);
		
		sideForceMagnitude *= slipSign;
		sideForce = sideForceMagnitude * transform.right;
		return sideForce;
	}
	
	// ABS
	private void UpdateABS(float dt)
	{
		absActive = false;
		absBrakeMultiplier = 1.0f;
		
		// ABS stays off when not braking, at or below 10 m/s, or while the car is drifting.
		if (brakeTorque <= 0f || Mathf.Abs(groundFwdSpeed)<=SlowFwdSpeed || car.drifting) {
			return;
		}
		
		// If braking and forwardSlip > threshold then activate ABS
		float absSlip = Mathf.Abs( forwardSlip );
		if (absSlip > forwardFriction.extremumSlip) {
            absActive = true;
			// Extremum 0.25, asymptote 1.0 and slip 0.625 give alpha 0.5, so the multiplier
			// becomes 0.55.
			float alpha = (absSlip - forwardFriction.extremumSlip)/(forwardFriction.asymptoteSlip - forwardFriction.extremumSlip);
			alpha = Mathf.Clamp01(alpha);
			// when alpha = 0 -> don't touch brakes
			// when alpha = 1 -> set absBrakeMultiplier to its minimum
			absBrakeMultiplier = Mathf.Lerp(1.0f, MinABSBrakeMultiplier, alpha);
		}
	}
}

[Serializable]
public class WheelSlipFrictionCurveDesc {
	public float extremumSlip = 0.25f;
	public float extremumValue = 10.0f;
	public float asymptoteSlip = 1.0f;
	public float asymptoteValue = 5.0f;
	
	public WheelSlipFrictionCurveDesc() {}
	public WheelSlipFrictionCurveDesc(WheelFrictionCurve curve) {
		extremumSlip = curve.extremumSlip;
		extremumValue = curve.extremumValue;
		asymptoteSlip = curve.asymptoteSlip;
		asymptoteValue = curve.asymptoteValue;
	}
	
	/// <summary>
	/// Copies only the four slip and value fields of Unity's curve.
	/// </summary>
	public static implicit operator WheelSlipFrictionCurveDesc(WheelFrictionCurve curve)
	{
		return new WheelSlipFrictionCurveDesc(curve);
	}
}

public class WheelSlipFrictionCurve {
	public WheelSlipFrictionCurveDesc desc;
	
	public WheelSlipFrictionCurve(WheelSlipFrictionCurveDesc curveDesc) {
		this.desc = curveDesc;
	}
	
	public float this[float slip]
	{
		get { return Get(slip); }
	}
	
	/// <summary>
	/// Piecewise linear and even in slip. With the defaults, 0.125 gives 5, 0.625 gives 7.5, and 1
	/// or more gives 5.
	/// </summary>
	public float Get(float slip){
		
		if (slip<0) { slip = -slip; }
		float value;
		
		if (slip<=desc.extremumSlip) {
			float alpha = slip/desc.extremumSlip;
			value = alpha * desc.extremumValue;
		} else if (slip>=desc.asymptoteSlip) {
			value = desc.asymptoteValue;
		} else {
			float alpha = (slip-desc.extremumSlip)/(desc.asymptoteSlip - desc.extremumSlip);
			value = Mathf.Lerp(desc.extremumValue, desc.asymptoteValue, alpha);
		}	
		return value;
	}
}
