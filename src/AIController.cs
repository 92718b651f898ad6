/*
 * Drives a car from the AIPlayer component on the same object. Each frame UpdateInputs clears the
 * inputs and, unless the player has finished, does two things. It sets throttle or brake from the
 * gap between ideal and ground speed. It then sets steering from the angle to AIPlayer.Target on
 * the horizontal plane. When AIPlayer wants to drift, steering is first pushed toward the next
 * turn for a short time and then follows the velocity, while throttle may be cut back. The
 * throttle step must run before steering, because drift correction overwrites throttle.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class AIController : BaseInputController
{
	#region Public consts

	/// <summary>
	/// Throttle or brake per unit of speed gap, so a gap of 20 or more gives full input.
	/// </summary>
	public const float DiffSpeedToThrottleFactor = 0.05f;
	/// <summary>
	/// Extra steer angle of π/6 radians, added toward the next turn when a drift starts. It is also
	/// the width of the band over which throttle is cut during a drift.
	/// </summary>
	public const float DriftingExtraAngle = Mathf.PI / 6.0f;
	/// <summary>
	/// Seconds after a drift starts during which the extra angle is applied, before steering
	/// switches to following the velocity.
	/// </summary>
	public const float TimeAfterStartDriftingToStabilize = 0.2f;

	#endregion

	private AIPlayer aiPlayer;
	/// <summary>
	/// Time the car has been drifting without a break; it drops back to zero on any frame the car
	/// is not drifting.
	/// </summary>
	private float driftingTimer = 0.0f;

	public AIController (Car car) : base(car)
	{
		this.aiPlayer = car.GetComponent<AIPlayer>();
	}

	public override InputType Type
	{
		get
		{
			return InputType.AI;
		}
	}

	public override void UpdateInputs()
	{
		// Clearing first means a finished car ends up with every input at zero and the handbrake
		// off.
		this.ResetInputs();

		if (this.car.logicPlayer.State != LogicPlayer.PlayerState.Finished)
		{
			this.UpdateThrottle();
			this.UpdateSteering();
			
			this.triggerPowerUp = this.aiPlayer.TriggerPowerUp;
			this.triggerBoost = this.aiPlayer.TriggerBoost;
		}
	}

	private void UpdateSteering()
	{
		this.driftingTimer = (this.car.drifting) ? (this.driftingTimer + Time.deltaTime) : 0.0f;

		Vector2 targetDir;
		{
			Vector3 target3D = this.aiPlayer.Target - this.car.transform.position;
			// Only x and z are used, so height differences between car and target don't affect
			// steering.
			targetDir = new Vector2(target3D.x, target3D.z);
			targetDir.Normalize();
		}

		Vector2 forwardDir;
		{
			forwardDir = new Vector2(this.car.transform.forward.x, this.car.transform.forward.z);
			forwardDir.Normalize();
		}

		bool steeringInDriftDirection = false;

		// Normal angle-based steering (no drifting)
		if (!this.aiPlayer.WantToDrift)
		{
			float cross = MathUtils.Cross(targetDir, forwardDir);
			float dot = Vector2.Dot (targetDir, forwardDir); 
			// Signed angle between target and heading in radians, within -π..π, with its sign set
			// by MathUtils.Cross. It is scaled by AIPlayer's factor and clamped to -1..1 at the
			// end of the method.
			float angle = Mathf.Atan2(cross, dot); 
			
			float steerFromAngleFactor = this.aiPlayer.GetAngleToSteeringFactor();
			
			this.steering = angle * steerFromAngleFactor;
		}
		// Drifting controls
		else
		{
			// Doing the next turn sign at the beggining
			float nextTurnSign = this.GetNextTurnSign();

			if (this.driftingTimer < TimeAfterStartDriftingToStabilize)
			{
				float cross = MathUtils.Cross(targetDir, forwardDir);
				float dot = Vector2.Dot (targetDir, forwardDir); 
				float angle = Mathf.Atan2(cross, dot); 
				
				// Example: with the target dead ahead (angle 0) and a positive next turn, the
				// angle becomes about 0.52 before scaling.
				float extraAngle = nextTurnSign > 0.0f ? DriftingExtraAngle : -DriftingExtraAngle;
				angle += extraAngle;

				float steerFromAngleFactor = this.aiPlayer.GetAngleToSteeringFactor();
				this.steering = angle * steerFromAngleFactor;
			}
			else
			{
				// After the settling time the velocity, not the nose, is aimed at the target, so
				// the slide itself carries the car toward it.
				Vector2 velocityDir = new Vector2(car.rigidbody.velocity.x, car.rigidbody.velocity.z);
				velocityDir.Normalize();

				float cross = MathUtils.Cross(targetDir, velocityDir);
				float dot = Vector2.Dot (targetDir, velocityDir); 
				float angle = Mathf.Atan2(cross, dot); 
				
				float steerFromAngleFactor = this.aiPlayer.GetAngleToSteeringFactor();
				
				this.steering = angle * steerFromAngleFactor;
			}
			
			// True only while the car is drifting and steering has the same sign as the next turn.
			steeringInDriftDirection = (this.car.drifting) && this.steering*nextTurnSign > 0.0f;

			// Reducing speed/angle until ideal drifting speed/angle reached
			if (steeringInDriftDirection && this.car.groundSpeed > this.aiPlayer.carIdealDriftingSpeed)
			{
				Vector2 relativeVelocityDir = new Vector2(this.car.relativeVelocity.x, this.car.relativeVelocity.z);
				relativeVelocityDir.Normalize();
				// Angle of the relative velocity measured from its z axis, from atan2(x, z).
				float relativeVelAngle = Mathf.Atan2(relativeVelocityDir.x, relativeVelocityDir.y);

				// Example: with an ideal drift angle of 0.3 and a velocity angle of 0.56, the
				// factor is (0.56 - 0.3) / 0.524 ≈ 0.5, so throttle is 0.5. At or below the ideal
				// angle throttle stays at 1, and at ideal + π/6 or more it drops to 0.
				float throttleCorrectiveFactor = Mathf.Clamp01((Mathf.Abs(relativeVelAngle) - this.aiPlayer.carIdealDriftingAngle)/DriftingExtraAngle); // 1.0f = no throttle
				this.throttle = 1.0f - throttleCorrectiveFactor;

				// Moving in straight direction until ideal drifting angle reached
				if (Mathf.Abs(relativeVelAngle) > this.aiPlayer.carIdealDriftingAngle + DriftingExtraAngle)
				{
					// Past the band throttle is already zero, and steering is dropped too until
					// the slide angle comes down.
					this.steering = 0.0f;
				}
			}

			// The handbrake is held only until the drift begins, then released.
			this.handbrake = !this.car.drifting;
		}

		this.steering = Mathf.Clamp(this.steering, -1.0f, 1.0f);
	}
	
	private void UpdateThrottle()
	{
		float idealSpeed = this.aiPlayer.IdealSpeed;
		float groundSpeed = this.car.groundSpeed;

		float diffSpeed = idealSpeed - groundSpeed;

        if (diffSpeed >= 0.0f)
        {
			// Example: ideal 30 and ground 20 give a gap of 10 and throttle 0.5. Ideal 10 and
			// ground 40 give a gap of -30 and brake 1 after the cap.
			this.throttle = Mathf.Min(DiffSpeedToThrottleFactor * diffSpeed, 1.0f);
	        this.brake = 0.0f;
		}
		else
		{
			this.throttle = 0.0f;
	        this.brake = Mathf.Min(-DiffSpeedToThrottleFactor * diffSpeed, 1.0f);
		}
	}

	private float GetNextTurnSign()
	{
		Vector3 dir = this.aiPlayer.CurrLink.DirectionNormalized;
		Vector3 nextDir = this.aiPlayer.TargetLink.DirectionNormalized;

		Vector2 dir2D = new Vector2(dir.x, dir.z);
		Vector2 nextDir2D = new Vector2(nextDir.x, nextDir.z);

		// Compares the current link's direction with the target link's to find which way the path
		// bends. Parallel links, whose cross product is zero, count as +1.
		float cross = MathUtils.Cross(nextDir2D, dir2D);
		float sign = cross >= 0.0f? 1.0f : -1.0f;

		return sign;
	}
}
