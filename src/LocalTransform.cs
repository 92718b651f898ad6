using UnityEngine;

// Might be useful to have a class to store the local transforms of an object (position, rotation and scale) with little memory
// We could use it to compute interpolation between two objects, that's the main reason to have a class like this
public struct LocalTransform {
    /// <summary>
    /// This is a value type. Init changes only this copy, so calling it on a copy held in a
    /// property is lost.
    /// </summary>
    public Vector3 position;
    public Vector3 eulerAngles;
    public Vector3 scale;

    /// <summary>
    /// Zero position and rotation with unit scale.
    /// </summary>
    public static LocalTransform Identity {
        get {
            LocalTransform result;
            result.position    = Vector3.zero;
            result.eulerAngles = Vector3.zero;
            result.scale       = new Vector3(1, 1, 1);

            return result;
        }
    }

    // Applies this local transform to the given game object transform
    public void Apply(Transform transform) {
        transform.localPosition    = position;
        transform.localEulerAngles = eulerAngles;
        transform.localScale       = scale;
    }

    // Initializes this local transform with the given game object data
    public void Init(Transform transform) {
        position     = transform.localPosition;
        // localEulerAngles comes back in 0..360, which is why the angle blending in Lerp wraps
        // each component.
        eulerAngles  = transform.localEulerAngles; 
        scale        = transform.localScale;
    }

    // Calculates the lerp between two local transforms and stores it in a new local transform structure
    public static LocalTransform Lerp(LocalTransform from, LocalTransform to, float t) {
        LocalTransform result;
        result.position    = Vector3.Lerp(from.position, to.position, t);
        // Angles blend per component along the shortest arc. From 350 to 10 degrees, t = 0.5
        // gives 360, the same angle as 0.
        result.eulerAngles = new Vector3(Mathf.LerpAngle(from.eulerAngles.x, to.eulerAngles.x, t),
                                         Mathf.LerpAngle(from.eulerAngles.y, to.eulerAngles.y, t),
                                         Mathf.LerpAngle(from.eulerAngles.z, to.eulerAngles.z, t));
        result.scale       = Vector3.Lerp(from.scale, to.scale, t);

        return result;
    }
}
