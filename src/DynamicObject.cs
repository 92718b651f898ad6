/*
 * Records a rigidbody object's world position and rotation at Start, or whenever SetStartTransform
 * is called, and puts it back there on Reset. EnableDynamicObject switches it between kinematic
 * without gravity and simulated with gravity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DynamicObject : MonoBehaviour {

    Vector3 initialPosition;
    Quaternion initialRotation;

    void Start()
    {
        SetStartTransform();
    }

    public void SetStartTransform ()
    {
        initialPosition = transform.position;
        initialRotation = transform.rotation;
    }

    public void Reset()
    {
        transform.position = initialPosition;
        transform.rotation = initialRotation;

        // Velocities are only cleared when physics drives the body.
        if (!rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }
    }

    public void EnableDynamicObject(bool enable)
    {
        rigidbody.isKinematic = !enable;
        rigidbody.useGravity = enable;
    }
}
