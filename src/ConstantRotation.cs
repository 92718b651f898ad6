using UnityEngine;

/// <summary>
/// Spins the object by a fixed rate in local Euler angles.
/// </summary>
public class ConstantRotation : MonoBehaviour
{
    // Rotation speed around each local axis, in degrees per second
    public Vector3 angularSpeedDegs = new Vector3(0, 0, 0);

    void Update()
    {
        Vector3 angles = transform.localEulerAngles;
        // Scaled by frame time: 90 deg/s at 0.5 s adds 45 degrees.
        angles += Time.deltaTime * angularSpeedDegs;
        transform.localEulerAngles = angles;
    }
}
