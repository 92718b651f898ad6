/*
 * Static math helpers: a small epsilon, a degree-to-radian factor, the 2D cross product and angle
 * wrapping in radians and degrees. The wrappers add or subtract whole turns in loops, so their
 * cost grows with how many turns the input lies outside the range. An infinite input never leaves
 * these loops.
 */
using UnityEngine;

public static class MathUtils {

    public const float Epsilon = 1e-05f;
    public const float DegToRad = Mathf.PI / 180.0f;

    // 2D cross product, returns a scalar
    public static float Cross(Vector2 a, Vector2 b) {
        // The z component of the 3D cross product. It is positive when b turns counterclockwise
        // from a: (1,0) and (0,1) give 1, and swapping them gives -1.
        return a.x*b.y - b.x*a.y;
    }

    /// <summary>
    /// Wraps into [-π, π] with both ends left as given, so π stays π and -π stays -π.
    /// </summary>
    public static float NormalizeAngle(float angle) {
        while (angle < -Mathf.PI) {
            angle += 2*Mathf.PI;
        }
        while (angle > Mathf.PI) {
            angle -= 2*Mathf.PI;
        }
        return angle;
    }

    /// <summary>
    /// Wraps into [0, 2π]; 2π itself is kept, not mapped to 0.
    /// </summary>
    public static float NormalizeAnglePositive(float angle) {
        while (angle < 0.0f) {
            angle += 2*Mathf.PI;
        }
        while (angle > 2*Mathf.PI) {
            angle -= 2*Mathf.PI;
        }
        return angle;
    }

    /// <summary>
    /// Degree form of NormalizeAngle: 190 becomes -170, and 180 and -180 are both kept.
    /// </summary>
    public static float NormalizeAngleDegs(float angle) {
        while (angle < -180.0f) {
            angle += 360.0f;
        }
        while (angle > 180.0f) {
            angle -= 360.0f;
        }
        return angle;
    }

    public static float NormalizeAnglePositiveDegs(float angle) {
        while (angle < 0.0f) {
            angle += 360.0f;
        }
        while (angle > 360.0f) {
            angle -= 360.0f;
        }
        return angle;
    }

    /// <summary>
    /// Wraps each component separately, so (350, 10, 190) becomes (-10, 10, -170).
    /// </summary>
    public static Vector3 NormalizeAnglesDegs(Vector3 eulerAngles) {
        Vector3 result;
        result.x = NormalizeAngleDegs(eulerAngles.x);
        result.y = NormalizeAngleDegs(eulerAngles.y);
        result.z = NormalizeAngleDegs(eulerAngles.z);

        return result;
    }

    public static Vector3 NormalizeAnglesPositiveDegs(Vector3 eulerAngles) {
        Vector3 result;
        result.x = NormalizeAnglePositiveDegs(eulerAngles.x);
        result.y = NormalizeAnglePositiveDegs(eulerAngles.y);
        result.z = NormalizeAnglePositiveDegs(eulerAngles.z);

        return result;
    }
}
