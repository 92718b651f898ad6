/*
 * Drives the 3D scene behind the menus: it spawns a display-only copy of the player's car at one
 * of several stand positions, paints it, lets the player spin it, and moves the camera and its
 * depth of field between framing points. Start loads the user's car at stand 0. Each frame, Update
 * first advances any camera transition and then applies rotation input and damping. SetSceneIndex
 * moves the car to another stand and leaves a clone at the old one, which FinishTransition removes
 * when the camera arrives. The car's current look is cached in carInfo, so later loads and color
 * or paintjob changes can reuse the existing instance.
 */
using UnityEngine;

public class MenusSceneController : MonoBehaviour
{
    /// <summary>
    /// Everything needed to dress a car for display; LoadCar compares prefabName with the cached
    /// copy to decide whether it needs a new instance or only a repaint.
    /// </summary>
    public struct CarVisualInfo
    {
        public string prefabName;
        public PaintjobsTable.PaintjobEntry paintjob;
        public Color color;
        public Color secondaryColor;

        public CarVisualInfo(string prefabName, PaintjobsTable.PaintjobEntry paintjob, Color col, Color secondaryCol)
        {
            this.prefabName = prefabName;
            this.paintjob = paintjob;
            this.color = col;
            this.secondaryColor = secondaryCol;
        }
    }

	public Vector3 defaultTargetOffset = new Vector3(0.0f, 0.0f, 0.0f);
	public float sceneTransitionTime = 1.5f;
	public float transitionHeight = 25.0f;
	public float transitionExtraDistance = 20.0f;
    /// <summary>
    /// Degrees per second added to the car's angular velocity for each pixel of horizontal mouse
    /// drag in one frame; carRotationDamp is the per-second decay rate used in UpdateCarRotation.
    /// </summary>
    public float carAngularVelPerPixelDegs = 5.0f;
    public float carRotationDamp = 10.0f;

    public Transform initialCameraPosition;
    public Transform[] carPositions;
    /// <summary>
    /// Optional static reflection cubemaps, indexed like carPositions; the array may be shorter
    /// than carPositions or hold null entries.
    /// </summary>
    public Cubemap[] carPositionCubemaps = null;

    public Transform menusCamera = null;

    private const float initialDoFFocalSize = 10.0f;
    private const float initialDoFFocalDist = 28.0f;

    private Vector3 cameraInitialPos = new Vector3(0.0f, 0.0f, 0.0f);
	private Vector3 cameraInitialTarget = new Vector3(0.0f, 0.0f, 0.0f);
	private Vector3 cameraFinalPos = new Vector3(0.0f, 0.0f, 0.0f);
	private Vector3 cameraFinalTarget = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 lastMousePos = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Starts as the default struct with a null prefabName, so the first LoadCar call with a named
    /// prefab always instantiates a car.
    /// </summary>
    private CarVisualInfo carInfo;

    private GameObject car = null;
    /// <summary>
    /// Copy left at the previous stand while the camera moves; SetSceneIndex keeps at most one at a
    /// time.
    /// </summary>
    private GameObject clonedCar = null;

    private int sceneIndex = 0;
    private float transitionTimer = 0;
    private bool dragging = false;
    /// <summary>
    /// Car yaw in degrees, advanced by UpdateCarRotation and reset to a stand's yaw whenever the
    /// car is placed there.
    /// </summary>
    private float carOrientation = 0.0f;
    private float carAngularVel = 0.0f;
    private float targetDoFFocalSize = 4f;

    /// <summary>
    /// Non-null exactly while a camera transition runs; UpdateTransition does nothing otherwise.
    /// </summary>
    private Transform targetCameraTransition = null;
    private bool interpolatingDoF = false;
    /// <summary>
    /// Depth-of-field component on this object; the DoF overload of StartCameraTransition reads it,
    /// so that overload needs this GameObject to have one.
    /// </summary>
    private DepthOfField34 dofComp;

    /// <summary>
    /// All four interpolators use sceneTransitionTime as their duration; camera motion eases with a
    /// sine curve while DoF values change linearly.
    /// </summary>
    private TimedVector3Interpolator camPosInterpolator = new TimedVector3Interpolator(InterpolationType.Sine);
    private TimedEulerAnglesInterpolator camEulerAnglesInterpolator = new TimedEulerAnglesInterpolator(InterpolationType.Sine);
    private TimedFloatInterpolator dofSizeInterpolator = new TimedFloatInterpolator(InterpolationType.Linear);
    private TimedFloatInterpolator dofDistInterpolator = new TimedFloatInterpolator(InterpolationType.Linear);

    /// <summary>
    /// sceneIndex starts at 0, so both the initial yaw and the first LoadCar use carPositions[0],
    /// and that array needs at least one entry.
    /// </summary>
    private void Start()
    {
        Application.targetFrameRate = 60;

        if (menusCamera == null)
        {
            menusCamera = transform;
        }
        dofComp = GetComponent<DepthOfField34>();     
	
		carOrientation = carPositions[0].eulerAngles.y;

        // Create the car
		LoadCar(GetUserCar());
        CustomQualitySettings.SetCameraRenderingPath(menusCamera.camera);
	}

    private void Update()
    {
		UpdateTransition();
        UpdateCarRotation();
    }

    public void LoadUserCar()
    {
        LoadCar(GetUserCar());
    }

    private void SetCameraPosition(Vector3 carPos, Quaternion orientation)
    {
        menusCamera.position = carPos;
        menusCamera.rotation = orientation;
    }

    /// <summary>
    /// Requests for the current index or for an index outside carPositions are ignored. Otherwise a
    /// clone stays at the old stand so it remains visible while the camera travels, and the real
    /// car jumps to the new stand with its yaw reset to that stand's; the camera is not moved here.
    /// </summary>
    public void SetSceneIndex(int sceneIndex)
    {
        if (this.sceneIndex != sceneIndex && sceneIndex >= 0 && sceneIndex < carPositions.Length)
        {
            transitionTimer = 0.0f;

            // A clone from an earlier move can still exist if that transition has not finished, so
            // it is destroyed first to keep only one.
            if (clonedCar != null)
            {
                Destroy(clonedCar);
            }
            clonedCar = Instantiate(car, car.transform.position, car.transform.rotation) as GameObject;
            
            car.transform.position = carPositions[sceneIndex].position;
            car.transform.rotation = carPositions[sceneIndex].rotation;
            this.carOrientation = carPositions[sceneIndex].eulerAngles.y;

            this.sceneIndex = sceneIndex;
        }
    }

    /// <summary>
    /// Reads the selected car from the user's garage; with no user or no garage it falls back to
    /// the Beetle prefab with its default paintjob, a grey primary color and a black secondary
    /// color.
    /// </summary>
    internal CarVisualInfo GetUserCar()
    {
        if (GameSetupInfo.Instance.User != null && GameSetupInfo.Instance.User.Garage != null)
        {
            GarageInfo garageInfo         = GameSetupInfo.Instance.User.Garage;
            PaintjobsTable.PaintjobEntry paintjob = garageInfo.SelectedCarPaintjob;
            return new CarVisualInfo(garageInfo.SelectedCarPrefabName, paintjob, garageInfo.SelectedCarColor, garageInfo.SelectedCarSecondaryColor);
        }
        else
        {
            PaintjobsTable.PaintjobEntry defaultPaintjob = GameDatabase.Instance.Paintjobs.GetDefaultPaintjob("Beetle");
            return new CarVisualInfo("Beetle", defaultPaintjob, Color.grey, Color.black);
        }
    }

    public void LoadCar()
    {
        LoadCar(GetUserCar());
    }

	/// <summary>
	/// Replaces the instance only when the prefab differs from the cached one; otherwise the
	/// existing car is repainted in place. The paintjob is applied only when present, but both
	/// colors are always applied. carInfo is updated after painting, so ChangeCarColor and
	/// ChangeCarPaintjob work on the current prefab.
	/// </summary>
	public void LoadCar(CarVisualInfo info)
    {
        // Make current car disappear
        if (info.prefabName != carInfo.prefabName)
        {
            if (car != null)
            {
                // DestroyImmediate removes the old car at once rather than at the end of the
                // frame, so only the new instance exists afterwards.
                DestroyImmediate(car);
                car = null;
            }

            // And put a new one
            car = LoadCarFromResources(info.prefabName, carPositions[sceneIndex]);
            car.name = "Car";
        }

        if (info.paintjob != null)
        {
            Paintjob.SwapPaintjobTextureToCar(car, info.paintjob);
        }
        Paintjob.SetColorToCar(car, info.color, info.secondaryColor);
        
        carInfo = info;

        // If the car has reflection updater script and there is a texture for this car position, use that instead
        ReflectionsUpdater refUpdater = car.GetComponent<ReflectionsUpdater>();
        // The length check allows a cubemap array shorter than carPositions; when a fixed cubemap
        // exists for this stand, the car's own updater is disabled and that cubemap is applied
        // instead.
        if (refUpdater != null && carPositionCubemaps.Length > sceneIndex && carPositionCubemaps[sceneIndex] != null)
        {
            refUpdater.enabled = false;
            ReflectionsUpdater.ApplyCubemap(carPositionCubemaps[sceneIndex], car.transform);
        }
    }

    /// <summary>
    /// Updates the cached carInfo as well as the live car, so the cache matches what is displayed.
    /// </summary>
    public void ChangeCarColor(Color col, Color secondaryCol)
    {
        carInfo.color = col;
        carInfo.secondaryColor = secondaryCol;
        Paintjob.SetColorToCar(car, col, secondaryCol);
    }

    /// <summary>
    /// Paintjobs are looked up by vehicle name rather than prefab name, so the prefab is first
    /// mapped to an index in the vehicles table; an index outside VehicleNames leaves the current
    /// paintjob untouched.
    /// </summary>
    public void ChangeCarPaintjob(string skinName)
    {
        VehiclesTable vehicles = GameDatabase.Instance.Vehicles;
        int vehicleIndex = vehicles.GetVehicleIndexFromPrefab(carInfo.prefabName);
        if (vehicleIndex < 0 || vehicleIndex >= vehicles.VehicleNames.Count)
        {
            return;
        }

        PaintjobsTable.PaintjobEntry newSkin = GameDatabase.Instance.Paintjobs.GetPaintjob(vehicles.VehicleNames[vehicleIndex], skinName);
        carInfo.paintjob = newSkin;
        Paintjob.SwapPaintjobTextureToCar(car, newSkin);
    }

    // Transition Section
    public void MoveCameraToInitialPosition()
    {
        // Uses the fixed initial DoF values, focal size 10 and focal distance 28.
        DebugUtils.Assert(initialCameraPosition != null, "You need to set the initial camera position value");
        if (initialCameraPosition != null)
        {
            StartCameraTransition(initialCameraPosition, initialDoFFocalSize, initialDoFFocalDist);
        }
    }

    /// <summary>
    /// Restarts both transform interpolators from the camera's current pose, so calling this during
    /// a transition retargets it from wherever the camera is; depth of field is left as it is.
    /// </summary>
    public void StartCameraTransition(Transform target)
    {
        targetCameraTransition = target;

        camPosInterpolator.Init(transform.position, target.position, sceneTransitionTime);
        camEulerAnglesInterpolator.Init(transform.eulerAngles, target.eulerAngles, sceneTransitionTime);
        interpolatingDoF = false;
    }

    /// <summary>
    /// Same as the overload above, but it also blends focal size and focal point from the
    /// component's current values; the size target is kept so FinishTransition can set it exactly.
    /// </summary>
    public void StartCameraTransition(Transform target, float targetDoFSize, float targetDoFDist)
    {
        targetCameraTransition = target;
        targetDoFFocalSize = targetDoFSize;

        camPosInterpolator.Init(transform.position, target.position, sceneTransitionTime);
        camEulerAnglesInterpolator.Init(transform.eulerAngles, target.eulerAngles, sceneTransitionTime);
        dofSizeInterpolator.Init(dofComp.focalSize, targetDoFSize, sceneTransitionTime);
        dofDistInterpolator.Init(dofComp.focalPoint, targetDoFDist, sceneTransitionTime);
        interpolatingDoF = true;
    }

	private Vector3 CalculateCameraTargetPos(Vector3 carPos)
	{
		Vector3 targetPos = carPos;

		// Left/Right percentage.
		Vector3 Up = new Vector3(0.0f, 1.0f, 0.0f);
		Vector3 Left = Vector3.Cross(targetPos, Up).normalized;

		// Forward percentage.
		Vector3 Forward = targetPos.normalized;

		// Then calculate the percentage of offset
		targetPos += (defaultTargetOffset.x * Left) + (defaultTargetOffset.y * Up) + (defaultTargetOffset.z * Forward);

		return targetPos;
	}

    /// <summary>
    /// Only the position interpolator decides when a transition ends; rotation and DoF share its
    /// duration. Finished is tested before Update, so on the frame after the interpolator
    /// completes, FinishTransition snaps the camera to the exact target pose.
    /// </summary>
    private void UpdateTransition()
    {
        if (targetCameraTransition != null)
        {
            float dt = Time.deltaTime;
            transitionTimer += dt;

            if (camPosInterpolator.Finished)
            {
                FinishTransition();
            }
            else
            {
                // Update transform
                Vector3 newPos = camPosInterpolator.Update(dt);
                Vector3 newEulerAngles = camEulerAnglesInterpolator.Update(dt);
                transform.position = newPos;
                transform.eulerAngles = newEulerAngles;

                // update DoF parameters only if interpolated
                if (interpolatingDoF)
                {
                    float newDoFSize = dofSizeInterpolator.Update(dt);
                    dofComp.focalSize = newDoFSize;

                    float newDoFDist = dofDistInterpolator.Update(dt);
                    dofComp.focalPoint = newDoFDist;
                }
            }
        }
    }

	/// <summary>
	/// Clearing targetCameraTransition stops UpdateTransition; the clone left by SetSceneIndex is
	/// removed here.
	/// </summary>
	private void FinishTransition() 
	{
        SetCameraPosition(targetCameraTransition.position, targetCameraTransition.rotation);
        
        if (clonedCar != null)
        {
            Destroy(clonedCar);
            clonedCar = null;
        }
        targetCameraTransition = null;
        if (interpolatingDoF)
        {
            dofComp.focalSize = targetDoFFocalSize;
            interpolatingDoF = false;
        }
	}

    /// <summary>
    /// Without a user, neither input nor damping runs and the yaw stays unchanged. Input handlers
    /// only add to carAngularVel; the damping step below then shrinks it in proportion to
    /// carRotationDamp and dt.
    /// </summary>
    private void UpdateCarRotation()
    {
        UserInfo user = GameSetupInfo.Instance.User;
        if (user == null)
        {
            return;
        }

        float dt = Time.deltaTime;
        switch (user.InputType)
        {
            case InputType.Keyboard:
                UpdateKeyboardInput(dt);
                break;
            case InputType.TouchScreen:
                UpdateKeyboardInput(dt); // in touchscreen, it's in a GUI texture, but functionality is the same
                break;
            case InputType.Controller1:
                UpdateController(dt, 0);
                break;
            case InputType.Controller2:
                UpdateController(dt, 1);
                break;
            case InputType.Controller3:
                UpdateController(dt, 2);
                break;
            case InputType.Controller4:
                UpdateController(dt, 3);
                break;
            case InputType.WiiUDRC:
                UpdateWiiUDRC(dt);
                break;
        }

        // Calculate how much the angular velocity would change if we removed this angular vel
        float dampenMag = carAngularVel * carRotationDamp * dt;

        // Clamp that so that it doesn't change the sign of the angular vel
        dampenMag = Mathf.Sign(dampenMag) * Mathf.Min(Mathf.Abs(carAngularVel), Mathf.Abs(dampenMag));

        // Dampen the angular vel and update the rotation
        carAngularVel -= dampenMag;
        // Example: a velocity of 100 deg/s with damp 10 and dt 1/60 gives a dampenMag of 16.7,
        // which leaves 83.3 deg/s and turns the car about 1.39 degrees this frame. With dt 0.2 the
        // raw 200 is clamped to 100, so the velocity stops at 0 instead of reversing.
        carOrientation += carAngularVel * dt;
        if (car != null)
        {
            Vector3 eulerAngles = car.transform.eulerAngles;
            // Only the yaw is replaced; the car keeps the other angles it got from its stand.
            eulerAngles.y = carOrientation;
            car.transform.eulerAngles = eulerAngles;
        }
    }

    /// <summary>
    /// Velocity is added only when the button is held this frame and was already held last frame,
    /// so the first frame of a press never uses a stale lastMousePos; the position is recorded
    /// every frame either way.
    /// </summary>
    private void UpdateKeyboardInput(float dt)
    {
        Vector3 mousePos = Input.mousePosition;
        if (Input.GetMouseButton(0) && dragging)
        {
            // Dragging. Calculate speed.
            float angularSpeed = CalculateAngularSpeed(lastMousePos, mousePos);
            carAngularVel += angularSpeed;
        }

        dragging = Input.GetMouseButton(0);
        lastMousePos = mousePos;
    }

    /// <summary>
    /// Only horizontal movement counts, with its sign flipped: a 10-pixel drag to the right at 5
    /// degrees per pixel adds -50 deg/s.
    /// </summary>
    private float CalculateAngularSpeed(Vector3 lastPos, Vector3 newPos)
    {
        float diff = newPos.x - lastPos.x;
        float result = -diff * carAngularVelPerPixelDegs;
        return result;
    }

    /// <summary>
    /// Reads the right stick's X axis of gamepad 0 to 3, negated so that pushing right turns the
    /// car the same way as a rightward mouse drag.
    /// </summary>
    private void UpdateController(float dt, int index)
    {
        float horizAxis = 0.0f;
        XInputDotNetPure.PlayerIndex playerIndex = (XInputDotNetPure.PlayerIndex)index;
        horizAxis = -XInputDotNetPure.GamePad.GetState(playerIndex).ThumbSticks.Right.X;
        float angularSpeed = horizAxis * carAngularVelPerPixelDegs * initialDoFFocalSize;
        carAngularVel += angularSpeed;
    }

    private void UpdateWiiUDRC(float dt)
    {
    }

    /// <summary>
    /// Loads the car specified from the Resources folder.
    /// </summary>
    /// <param name="carPrefabName">The name of the car prefab.</param>
    /// <param name="trans">The transform where the car will be located.</param>
    public static GameObject LoadCarFromResources(string carPrefabName, Transform trans)
    {
        // Removes the gameplay components by default.
        return LoadCarFromResources(carPrefabName, trans, true);
    }

    /// <summary>
    /// The prefab comes from CarPreloader and needs Car and CarSoundController components and at
    /// least two front wheels, because these are used unconditionally. Sounds are always silenced
    /// and LOD 0 is forced; destroyComponents only decides whether the gameplay components, the
    /// boost effect and the rigidbody are removed afterwards.
    /// </summary>
    public static GameObject LoadCarFromResources(string carPrefabName, Transform trans, bool destroyComponents)
    {
        // Load car prefab and instantiate
        GameObject carPrefab   = CarPreloader.LoadCar(carPrefabName);
        GameObject carInstance = Instantiate(carPrefab, trans.position, trans.rotation) as GameObject;
        carInstance.name = "Car";

        // Destroy components that we don't need for the menus
        Car carComp = carInstance.GetComponent<Car>();
        CarSoundController carSoundController = carInstance.GetComponent<CarSoundController>();
        carSoundController.KillSounds();
        carSoundController.DestroyAudioSources();
        carComp.SetLOD(0, true);
        // turn wheels
        Vector3 ea0 = carComp.frontWheels[0].eulerAngles;
        Vector3 ea1 = carComp.frontWheels[1].eulerAngles;
        // Both front wheels are turned by lowering their yaw 18 degrees, giving a fixed steered
        // pose.
        ea0.y += -18f;
        ea1.y += -18f;
        carComp.frontWheels[0].eulerAngles = ea0;
        carComp.frontWheels[1].eulerAngles = ea1;

        if (destroyComponents)
        {
            DestroyImmediate(carSoundController);
            DestroyImmediate(carInstance.GetComponent<LogicPlayer>());
            DestroyImmediate(carInstance.GetComponent<AIPlayer>());
            if (carComp.boostFX != null)
            {
                DestroyImmediate(carComp.boostFX.gameObject);
            }
            // Car is destroyed after frontWheels and boostFX have been read from it above.
            DestroyImmediate(carComp);
            DestroyImmediate(carInstance.rigidbody);
        }

        return carInstance;
    }
}
