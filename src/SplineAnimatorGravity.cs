/*
 * Each physics step, pushes its rigidbody along the shortest connection to a Spline, with a
 * magnitude of gravityConstant times mass divided by the distance squared.
 */
using UnityEngine;

public class SplineAnimatorGravity : MonoBehaviour {

    public Spline spline;
    public float gravityConstant = 9.81f;
    public int iterations = 5;

    void FixedUpdate()
    {
        if (rigidbody == null || spline == null) return;

        Vector3 t = spline.GetShortestConnection(rigidbody.position,iterations);
        rigidbody.AddForce(t*(Mathf.Pow(t.magnitude, -3f)*gravityConstant*rigidbody.mass));

    }


}
