/*
 * Drives one wheel's visuals from its WheelSim. The graphic follows the simulated position, spins
 * by the angular velocity and turns with steering on steer wheels. The wheel also lays skid marks
 * and starts or stops smoke. Skid marks are chained through lastSkidmarkIndex, the index
 * SkidmarkManager returned for the previous mark, and -1 starts a new trail.
 */
using System;
using UnityEngine;

public class Wheel
{
    private const float WheelSpeedLostPerSecInAir = 0.5f;
    public const float CosAngleToAddSkidmarks = 0.93969f;
    public const float RPMsPropForBurnout = 1.25f;
    public const float RPMsPropForWheelLock = 0.5f;

    public Car car;
    public Transform wheelGraphic;
    public WheelSim collider;
    public bool driveWheel;
    public bool steerWheel;

    public ParticleSystem smokeFX;
    private int lastSkidmarkIndex = -1;
    private int groundLayer = LayerMask.NameToLayer( "Ground" );

    public static Color GluedSkidmarksColor
    {
        get
        {
            // Used in place of the manager's default color while the car is glued.
            return new Color(0.1f, 0.7f, 0.3f, 1.0f);
        }
    }

    public void ResetVisuals()
    {
        // The next mark starts a fresh trail rather than joining the last one.
        lastSkidmarkIndex = -1;
    }

    public void UpdateVisuals()
    {
        float dt = Time.deltaTime;
        float radius = steerWheel ? car.frontWheelRadius : car.rearWheelRadius; 

        wheelGraphic.position = collider.WheelPos;

        // skid marks
        UpdateSkidmarks( radius );
        
        if ( steerWheel )
        {
            Transform steerPivot = wheelGraphic.parent;
            Vector3 localRot = steerPivot.localEulerAngles;
            // Steer is scaled by the maximum turning angle, so 0.5 of a 30-degree maximum sets 15;
            // the angle is also stored on the car.
            localRot.y = car.Steer * car.GetMaxWheelsTurningAngle();
            steerPivot.localEulerAngles = localRot;
            car.steerWheelsValue = localRot.y;
        }

        // x-axis
        float rotation = ( collider.AngularVelocity * dt );
        // The frame's turn is in radians and is converted for Rotate: 10 rad/s over 0.02 s is 0.2
        // rad, about 11.5 degrees.
        float degRotation = Mathf.Rad2Deg * rotation;
        wheelGraphic.Rotate( new Vector3( degRotation, 0, 0 ) );
    }

    private void UpdateSkidmarks( float wheelRadius )
    {
        // No marks are added and the smoke state is left as it is while time is paused.
        if ( Time.timeScale == 0 )	// if paused
            return;

        WheelHit hit;
        collider.GetGroundHit( out hit );

        if ( (car.skidmarkManager == null) || !collider.IsGrounded || (hit.collider == null) || (hit.collider.gameObject.layer != groundLayer) )
        {
            // When the wheel is airborne or off the ground layer, the trail is broken, so the next
            // contact starts a new one.
            lastSkidmarkIndex = -1;
            return;
        }

        // create skid marks when needed
        int markIndex = -1;
        Vector3 fowardDir = car.transform.forward;
        Vector2 fowardDirXZ = new Vector2( fowardDir.x, fowardDir.z );
        Vector3 relVel = collider.GroundVelocity;
        Vector2 relVelXZ = new Vector2( relVel.x, relVel.z );
        Vector3 normal = hit.normal;
        float lifeDecay = (Time.fixedDeltaTime * Time.timeScale);
        // The mark is shifted along the ground velocity by one time-scaled fixed step.
        Vector3 skidPos = hit.point + (relVel * lifeDecay); 
        bool createSmoke = false;
        bool showFireSkidmarks = ( car.boosting && this.driveWheel && (car.groundSpeed >= car.boostFX.minSpeedToShowFireSkidmarks) );

        fowardDirXZ.Normalize();
        relVelXZ.Normalize();
        float dotParLongVel = Vector2.Dot( fowardDirXZ, relVelXZ );        

        // glued skidmarks
        if ( car.glued )
        {
            // A trail's first node gets intensity 0 and later nodes get 1, so each trail fades in
            // from its start.
            float intenValue = ((lastSkidmarkIndex == -1) ? 0 : 1);
            markIndex = car.skidmarkManager.AddSkidMark( skidPos, normal, intenValue, lastSkidmarkIndex, GluedSkidmarksColor );
        }
        // else if drifting, asphalt skidmarks
        else if ( car.slipperyWheels || car.drifting || showFireSkidmarks )
        {
            float intenValue = ((lastSkidmarkIndex == -1) ? 0 : 1);
            markIndex = car.skidmarkManager.AddSkidMark( skidPos, normal, intenValue, lastSkidmarkIndex );

            // when there is a irregular behaviour, we need to generate soil fx
            createSmoke = !car.slipperyWheels;
        }
        // asphalt skidmarks
        else
        {
            // When the wheel is not skidding, markIndex stays -1, which ends the current trail.
            if ( collider.IsSkidding )
            {
                // asphalt skidmarks
                markIndex = car.skidmarkManager.AddSkidMark( skidPos, normal, 1, lastSkidmarkIndex );
            }

            // skid fx
            createSmoke = ( collider.IsSkidding || car.engine.ESPActive );
        }

        // soil fx
        if ( createSmoke && !smokeFX.isPlaying )
        {
            smokeFX.Play();
            // Smoke is started or stopped only when its state changes, and on start it is turned
            // to face away from the ground velocity.
            smokeFX.transform.LookAt( (smokeFX.transform.position - relVel) );
        }
        else if ( !createSmoke && smokeFX.isPlaying )
        {
            smokeFX.Stop();
        }

        // Stored so the next frame's mark links to this one; -1 ends the trail.
        lastSkidmarkIndex = markIndex;
    }
}
