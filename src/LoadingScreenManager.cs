using UnityEngine;

/// <summary>
/// Controls the loading screen, sets up the following game scene with the information requested
/// from the user.
/// </summary>
public class LoadingScreenManager : MonoBehaviour
{
    // sets to 0 or 1, these are hidden children of the main loading screen
    // only one should be visible
    public GameObject gamepadUIRoot;
    public GameObject wiiUControlsTV;

    public Cubemap sceneCubemap;

    // avoid the loading screen to flicker
    public float timeToWaitToLoadScene = 1.0f;
    private float timer = 0.0f;

    private bool loadingNewLevel = false;

    void Start()
    {
        // Use this for initialization
        var setupInfo = GameSetupInfo.Instance;
        
        LoadUserCar(setupInfo);

        gamepadUIRoot.SetActive(false);
        wiiUControlsTV.SetActive(false);

        // ensure that all controllers stopped vibrating
        for (int playerIndex = 0; playerIndex < 4; ++playerIndex)
        {
            XInputDotNetPure.GamePad.SetVibration((XInputDotNetPure.PlayerIndex)playerIndex, 0.0f, 0.0f);
        }
    }

    void Update() 
    {
        timer += Time.deltaTime;
        if (!loadingNewLevel && timer >= timeToWaitToLoadScene)
        {
            // Adding the component starts its coroutine load. The flag makes sure it is added only
            // once.
            gameObject.AddComponent<LoadScreenController>();
            loadingNewLevel = true;
        }
	}

    private void LoadUserCar(GameSetupInfo setupInfo)
    {
        // Load user car
        string currCar = setupInfo.Players[0].VehicleInfo.VehicleName;
        VehiclesTable.VehicleEntry carEntry = GameDatabase.Instance.Vehicles[currCar];
        string currentCarPath = carEntry.model;

        // load the player car
        GameObject carToUse = MenusSceneController.LoadCarFromResources(currentCarPath, transform, false);
        ReflectionsUpdater.ApplyCubemap(sceneCubemap, carToUse.transform, true);

        // Add a LoadingScreenCarController and destroys the rest of the Car component stuff
        Car car = carToUse.GetComponent<Car>();
        LoadingScreenCarController carController = carToUse.AddComponent<LoadingScreenCarController>();

        // The Car reference is read before Destroy(car). Destroy only takes effect at the end of
        // the frame, so these fields are still readable here.
        carController.carBody = car.bodyMesh;
        carController.wheels[0] = car.frontWheels[0];
        carController.wheels[1] = car.frontWheels[1];
        carController.wheels[2] = car.rearWheels[0];
        carController.wheels[3] = car.rearWheels[1];

        // At once, or its LateUpdate this frame would put live reflections over the scene's cubemap.
        DestroyImmediate(carToUse.GetComponent<ReflectionsUpdater>());
        Destroy(carToUse.GetComponent<CarSoundController>());
        Destroy(carToUse.GetComponent<LogicPlayer>());
        Destroy(carToUse.GetComponent<AIPlayer>());
        if (car.boostFX != null)
        {
            // Destroy the FX separate from the car
            Destroy(car.boostFX.gameObject);
        }
        Destroy(car);
        Destroy(carToUse.rigidbody); // We don't need physics simulation
        RenderSettings.ambientLight = Color.black;
    }
}
