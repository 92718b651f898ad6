/*
 * Makes a static car model look like it is driving on the loading screen. Start records the body's
 * rest pose and each wheel mesh's starting angles, and attaches a dust effect under every assigned
 * wheel. Update then shakes the body at a fixed period and spins each wheel mesh about its local X
 * axis. Both methods skip an unassigned body or wheel.
 */
using System;
using UnityEngine;

public class LoadingScreenCarController : MonoBehaviour 
{
    public Transform        carBody;            // will shake

    public Transform[]      wheels = new Transform[4];
    /// <summary>
    /// Indexed in step with wheels; an entry stays zero for a wheel that has no renderer.
    /// </summary>
    private Vector3[]       wheelsInitialAngles = 
    {
        new Vector3(0.0f,0.0f,0.0f),
        new Vector3(0.0f,0.0f,0.0f),
        new Vector3(0.0f,0.0f,0.0f),
        new Vector3(0.0f,0.0f,0.0f)
    };

    /// <summary>
    /// Seconds between shakes; 0.05 gives the 20 Hz noted in Update.
    /// </summary>
    public float            rumblePeriod = 0.05f;
    // in Unity units for the position, and degrees for the angles
    public Vector3          maxRumbleDist  = new Vector3(0.01f, 0.01f, 0.01f);
    public Vector3          maxRumbleAngle = new Vector3(0.5f, 0.0f, 1.0f);
    private float           rumbleTimer;
    private Vector3         origBodyPos;
    private Vector3         origBodyAngles;
    
    private float           wheelsCurrRotation;


	// Use this for initialization
	void Start () 
    {
        // Adding the dust FX to all the wheels, missing wheels are skipped.
        if (carBody != null)
        {
            // Every shake is offset from this stored rest pose, so the random offsets never build
            // up over time.
            origBodyPos = carBody.localPosition;
            origBodyAngles = carBody.localEulerAngles;
        }

        GameObject dustPrefab = Resources.Load("FX/NewFX/WheelDustLoadingScreen") as GameObject;

        for (int i = 0; i < wheels.Length; ++i)
        {
            Transform wheelT = wheels[i];
            if (wheelT == null)
            {
                continue;
            }

            float offset = 0.4f;
            if (wheelT != null)
            {
                Renderer wheelRenderer = wheelT.GetComponentInChildren<Renderer>();
                if (wheelRenderer != null)
                {
                    // The spin is applied to the renderer's own transform, so its starting Y and Z
                    // angles are kept here for Update.
                    wheelsInitialAngles[i] = wheelRenderer.transform.localEulerAngles;
                    // Half the renderer's bounds height in world units. For example, 0.4 becomes a
                    // dust offset of 0.3 below the wheel pivot after the 0.75 scale. Without a
                    // renderer, the default of 0.4 is used the same way.
                    offset = wheelRenderer.bounds.extents.y;
                }
            }
            offset *= 0.75f;

            GameObject dustObj = Instantiate(dustPrefab) as GameObject;
            // The dust is parented to the wheel so it follows it, with identity local rotation and
            // unit scale.
            dustObj.transform.parent = wheelT;
            dustObj.transform.localPosition = new Vector3(0.0f, -offset, 0.0f);
            dustObj.transform.localRotation = Quaternion.identity;
            dustObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }

	// Update is called once per frame
	void Update () 
    {
        float dt = Time.deltaTime;

        // rumble at 20Hz
        if (carBody != null)
        {
            rumbleTimer += dt;
            if (rumbleTimer >= rumblePeriod)
            {
                Vector3 deltaPos;
                deltaPos.x = UnityEngine.Random.Range(-maxRumbleDist.x, maxRumbleDist.x);
                deltaPos.y = UnityEngine.Random.Range(-maxRumbleDist.y, maxRumbleDist.y);
                deltaPos.z = UnityEngine.Random.Range(-maxRumbleDist.z, maxRumbleDist.z);

                Vector3 deltaAngle;
                deltaAngle.x = UnityEngine.Random.Range(-maxRumbleAngle.x, maxRumbleAngle.x);
                deltaAngle.y = UnityEngine.Random.Range(-maxRumbleAngle.y, maxRumbleAngle.y);
                deltaAngle.z = UnityEngine.Random.Range(-maxRumbleAngle.z, maxRumbleAngle.z);

                // Each shake picks a fresh offset within plus or minus the max values around the
                // rest pose. With the defaults, X position falls in [-0.01, 0.01] and Z angle in
                // [-1, 1] degrees.
                carBody.localPosition = origBodyPos + deltaPos;
                carBody.localEulerAngles = origBodyAngles + deltaAngle;

                rumbleTimer = 0.0f;
            }
        }

        // rotate wheels around the X axis
        wheelsCurrRotation += 360.0f * dt; // 1 revolution per sec
        // All wheels share one accumulated angle, so they turn in sync; only X is replaced, and
        // the Y and Z captured in Start are kept.
        for (int i = 0; i < wheels.Length; ++i)
        {
            Transform wheelT = wheels[i];

            Renderer wheelRenderer = null;
            if (wheelT != null)
            {
                wheelRenderer = wheelT.GetComponentInChildren<Renderer>();
            }
            if (wheelRenderer != null)
            {
                // rotate only around the X axis of the wheel
                wheelRenderer.transform.localEulerAngles = new Vector3(wheelsCurrRotation, wheelsInitialAngles[i].y, wheelsInitialAngles[i].z);
            }
        }
	}
}
