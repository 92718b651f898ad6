/*
 * Simulates one wheel's spring from a downward raycast. Each Update turns the hit distance into a
 * displacement clamped to the travel in Desc. While the wheel is grounded, it then pushes the
 * vehicle rigidbody along the wheel's up axis at the wheel position. The spring term comes from
 * the displacement, and the damping term from its change since the previous call, scaled by the
 * vehicle mass.
 */
using UnityEngine;
using System;

public class Suspension
{
    WheelSim wheel;

    float carMass = 1000;
    
    internal float displacement;
    internal float lastDisplacement;
    float idealDisplacement;    
    float speed;
    float distToGround;	

    internal Vector3 lastSuspensionForce = new Vector3( 0, 0, 0 );

    public Suspension( WheelSim wheel )
    {
        this.wheel = wheel;
        idealDisplacement = 0;
        displacement = 0;
        lastDisplacement = displacement;

        // Mass is read once here, so a later change to the vehicle mass is not seen; 1000 is used
        // when the wheel has no vehicle.
        carMass = (wheel.Vehicle != null) ? wheel.Vehicle.mass : 1000f;
    }

    public SuspensionDesc Desc
    {
        get
        {
            return wheel.suspensionSpring;
        }
    }

    public void Update( float dt, RaycastHit raycastInfo ) 
    {
        CalculateDisplacement( raycastInfo );

        if ( wheel.IsGrounded && (wheel.VehicleRigidBody != null) )
        {
            lastSuspensionForce = CalculateSpringForce( raycastInfo, dt );

            wheel.VehicleRigidBody.AddForceAtPosition( lastSuspensionForce, wheel.transform.position, ForceMode.Force );
        }
        else
        {
            // Cleared so lastSuspensionForce reads zero while the wheel is off the ground.
            lastSuspensionForce = new Vector3(0,0,0);
        }
    }

    float CalculateDisplacement( RaycastHit raycastInfo )
    {
        if ( raycastInfo.collider != null )
        {
            // Example with radius 0.3, upperPos -0.1, lowerPos 0.1 and a 0.9 hit: 0.9 - 0.7 = 0.2,
            // so distToGround is 0.1 and the displacement is clamped to 0.1.
            idealDisplacement = raycastInfo.distance - (2 * wheel.radius - Desc.upperPos);
            distToGround = Mathf.Max( 0, ( idealDisplacement - Desc.lowerPos ) );      

            idealDisplacement = Mathf.Clamp( idealDisplacement, Desc.upperPos, Desc.lowerPos );
        }
        else
        {
            idealDisplacement = Desc.lowerPos;
            distToGround = 0;
        }

        if ( lastDisplacement >= idealDisplacement )
        {
            lastDisplacement = displacement;
            displacement = idealDisplacement;
        }
        else
        {
            lastDisplacement = displacement;			
            displacement = idealDisplacement;
        }

        return idealDisplacement;
    }

    Vector3 CalculateSpringForce( RaycastHit raycastInfo, float dt )
    {
        float spring = 0;

        // In the air
        if ( distToGround <= 0 )
        {
            float dispToUpper = displacement - Desc.upperPos;
            float upperToLower = Desc.lowerPos - Desc.upperPos; 

            // Equals (lowerPos - displacement) * spring; with the defaults, displacement -0.05
            // gives 0.15 * 10000 = 1500.
            spring = ( upperToLower - dispToUpper ) * Desc.spring;
        }
        // On the ground or enter the ground
        else 
        {
            // The hit lies past lowerPos, so the spring term is negative in proportion to the
            // overshoot.
            spring = -distToGround * Desc.spring;
        }

        // Positive when the displacement grows toward lowerPos; after the clamp below, only that
        // direction produces damping.
        speed = ( displacement - lastDisplacement ) / dt;
        float dumping = speed * Desc.damper * carMass;		
        dumping = Mathf.Max( dumping, 0f );
        float force = spring - dumping;

        if (spring > 0)
        {
            // Damping is not allowed to turn a pushing spring into a pull.
            force = Math.Max( force, 0f );
        }

        Vector3 forceVec = force * wheel.transform.up;

        return forceVec;
    }
}
