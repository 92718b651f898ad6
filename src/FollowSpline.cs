using UnityEngine;

/// <summary>
/// Moves the object along a spline by parameter u from 0 to 1.
/// </summary>
public class FollowSpline : MonoBehaviour {

    // Spline
    public Spline spline;

    // Actual u
    private float u;

    // How fast the object moves through the spline
    public float speed = 1f;

    // Loop
    public bool loop = true;

	// Use this for initialization
	void Start () {
        // Initial position on the spline
        u = spline.GetClosestPoint(transform.position, 10);
        // Snaps the object onto the spline at the closest point found with 10 as the search
        // argument.
        transform.position = spline.GetPositionOnSpline(u);
        transform.rotation = spline.GetOrientationOnSpline(u);
	}
	
	// Update is called once per frame
	void Update () {
        // Move through the spline
        u += Time.deltaTime * speed;
        // Subtracting keeps the overshoot: u=1.02 becomes 0.02. Without loop, u keeps growing past
        // 1.
        if (loop && u >= 1.0f) u -= 1.0f;

        // Get position and orientation on the spline
        transform.position = spline.GetPositionOnSpline(u);
        transform.rotation = spline.GetOrientationOnSpline(u);
	}
}
