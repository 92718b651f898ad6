/*
 * Spawns crash effects from this vehicle's collisions. OnCollisionEnter places a light effect at
 * the highest contact point and records it against the other collider. While that contact
 * persists, OnCollisionStay keeps lengthening and moving the same effect, and Update drops entries
 * whose effect reports IsOver. A separate hard effect is spawned once, above the car, when the
 * speed into the surface is high enough.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VehicleCrashFX : MonoBehaviour
{
    public GameObject lightCrashEffect;
    public GameObject hardCrashEffect;
    public float minSpeedToConsiderCrashes = 1.0f;
    private int groundLayer;
    private float minSpeedToConsiderCrashesSqr;

    public float minSpeedForHardCrashKmh = 30.0f;
    public Vector3 hardCrashEffectOffset = new Vector3( 0, 1.0f, -0.25f );
    public float angleToConsiderHeadFirstCollisionDegs = 45.0f;
    public float headFirstHardCrashSpeedFactor = 0.5f;
    /// <summary>
    /// Cosine form of the head-on angle so it can be compared with a dot product; 45 degrees gives
    /// about 0.707.
    /// </summary>
    private float cosAngleToConsiderHeadFirst;

    public struct PairColliderEffect
    {
        public Collider collider;
        public TimedEffectController effectController;

        public PairColliderEffect( Collider col, TimedEffectController effect )
        {
            collider = col;
            effectController = effect;
        }
    }
    /// <summary>
    /// Live light effects, keyed by the collider that caused each one.
    /// </summary>
    List<PairColliderEffect> activeEffects = new List<PairColliderEffect>( 10 );

    void Start()
    {
        groundLayer = LayerMask.NameToLayer( "Ground" );
        minSpeedToConsiderCrashesSqr = minSpeedToConsiderCrashes * minSpeedToConsiderCrashes;
        cosAngleToConsiderHeadFirst = Mathf.Cos( Mathf.Deg2Rad * angleToConsiderHeadFirstCollisionDegs );
    }

    void Update()
    {
        // remove destroyed effects
        for ( int i = ( activeEffects.Count - 1 ); i >= 0; --i )
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            if ( activeEffects[i].effectController.IsOver )
                activeEffects.RemoveAt( i );
        }
    }

    void OnCollisionEnter( Collision collision )
    {
        Vector3 collisionPoint = GetCollisionPoint( collision );

        Vector3 vel = rigidbody.velocity;
        // Below 0.1 m/s the velocity has no usable direction, so the car's forward axis is used
        // instead.
        if ( vel.sqrMagnitude < 0.01f )
            vel = transform.forward;
        else
            vel.Normalize();

        // crash effects
        if ( lightCrashEffect != null )
        {
            GameObject effect = Instantiate( lightCrashEffect ) as GameObject;
            effect.name = "Crash Effect";
            effect.transform.position = collisionPoint;
            // Turns the effect to face back against the direction of travel.
            effect.transform.LookAt( (collisionPoint - vel) );

            TimedEffectController controller = effect.GetComponent<TimedEffectController>();
            // Prefabs without a TimedEffectController get one, so every tracked effect can report
            // IsOver.
            if ( controller == null )
                controller = effect.AddComponent<TimedEffectController>();

            if ( controller != null )
                AddNewEffect( collision.collider, controller );
        }

        // hard crash effect (when hits hyndrance in high speed)
        Vector3 collisionNormal = (collision.contacts[0].normal);
        // All contact normals are summed and normalized into one direction for the speed test.
        for ( int i = 1; i < collision.contacts.Length; ++i )
            collisionNormal += collision.contacts[i].normal;
        collisionNormal.Normalize();

        // Only the velocity component along that normal counts, converted to km/h.
        float speed = Utils.MsToKmh( Mathf.Abs( Vector3.Dot( rigidbody.velocity, collisionNormal ) ) );

        Vector3 fowardDir = rigidbody.velocity.normalized;
        float cosAngle = Mathf.Abs( Vector3.Dot( fowardDir, collisionNormal ) );

        float hardCrashSpeed = minSpeedForHardCrashKmh;
        // Within 45 degrees of the normal the threshold is halved from 30 to 15 km/h, so a head-on
        // hit at 10 m/s (36 km/h) qualifies.
        if ( cosAngle > cosAngleToConsiderHeadFirst )
            hardCrashSpeed *= headFirstHardCrashSpeedFactor;

        if ( (speed > hardCrashSpeed) && (hardCrashEffect != null) )
        {
            GameObject effect = Instantiate( hardCrashEffect ) as GameObject;
            effect.name = "Hard Crash Effect";
            // Placed at a world-space offset from the car rather than at the contact point, and
            // not tracked in activeEffects.
            effect.transform.position = transform.position + hardCrashEffectOffset;
            effect.transform.LookAt( (collisionPoint - vel) );
        }
    }

    void OnCollisionStay( Collision collision )
    {
        // ignore on the ground & check if we're moving
        if ( (collision.collider.gameObject.layer == groundLayer) || (rigidbody.velocity.sqrMagnitude < minSpeedToConsiderCrashesSqr) )
            return;

        // Only a light effect started by OnCollisionEnter for this collider is updated; without
        // one, nothing happens.
        TimedEffectController effect = GetActiveEffect( collision.collider );
        Vector3 collisionPoint = GetCollisionPoint( collision );
        Vector3 velDir = rigidbody.velocity.normalized;
        if ( effect != null )
        {
            // Lengthens the effect by the frame time for as long as the contact lasts.
            effect.duration += Time.deltaTime;
            effect.transform.position = collisionPoint;
            effect.transform.LookAt( (collisionPoint - velDir) );
        }
    }

    /// <summary>
    /// Returns the first entry for the collider, or null when none is tracked.
    /// </summary>
    TimedEffectController GetActiveEffect( Collider collider )
    {
        for ( int i = 0; i < activeEffects.Count; ++i )
        {
            if ( activeEffects[i].collider == collider )
                return activeEffects[i].effectController;
        }

        return null;
    }

    /// <summary>
    /// Entries already keyed to this collider are pointed at the new effect before it is appended,
    /// so GetActiveEffect returns the new effect whichever matching entry it reaches first.
    /// </summary>
    void AddNewEffect( Collider collider, TimedEffectController effect )
    {
        // replace if there is another
        for ( int i = 0; i < activeEffects.Count; ++i )
        {
            if ( activeEffects[i].collider == collider )
                activeEffects[i] = new PairColliderEffect( collider, effect );
        }

        // and add the new pair
        activeEffects.Add( new PairColliderEffect( collider, effect ) );
    }

    Vector3 GetCollisionPoint( Collision collision )
    {
        // With no contacts, the car's own position is used.
        if ( collision.contacts.Length == 0 )
            return transform.position;

        Vector3 collisionPoint = new Vector3( 0, 0, 0 );
        collisionPoint = collision.contacts[0].point;
        for ( int i = 1; i < collision.contacts.Length; ++i )
        {
            Vector3 pnt = collision.contacts[i].point;
            // dirty crash site normal would be -up typically, just take the highest point
            if ( pnt.y > collisionPoint.y )
                collisionPoint = pnt;
        }

        return collisionPoint;
    }
}
