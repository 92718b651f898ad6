/*
 * Keeps one persistent object that reads the vehicle names from the game database on Start. A
 * coroutine then loads each car's model from Resources/Cars, one every quarter second.
 * GetCarByName and GetCarByPrefab look cars up in the loaded array. The static LoadCar creates the
 * preloader if needed and falls back to a direct Resources load when a car is not cached yet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class preloads the car models to avoid lenghty loadings
/// </summary>
public class CarPreloader : MonoBehaviour
{
    private static CarPreloader instance = null;
    public static CarPreloader Instance { get { return instance; } }

    public static void Create()
    {
        // Create only builds the object. Start, which fills the lists, runs on a later frame, so
        // right after Create the lists are still null.
        if (instance == null)
        {
            GameObject preloader = new GameObject("Car Preloader");
            instance = preloader.AddComponent<CarPreloader>();
        }

    }

    public bool FinishedPreloadingCars
    {
        // Reports true once the coroutine has gone through every model.
        get { return finishedPreloading; }
    }

    private GameObject[] cars;
    private bool finishedPreloading = false;

    private List<string> vehiclePrefabs;
    private List<string> vehicleNames;

    void Start()
    {
        // A second preloader destroys itself, so only the first one survives scene loads.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
            vehicleNames = vehiclesTable.VehicleNames;
            // cars is sized from vehicleNames, but vehiclePrefabs only gets an entry for each name
            // found in the table. Models are stored at the prefab index, so GetCarByName's
            // position match holds while every name has an entry.
            cars = new GameObject[vehicleNames.Count];
            vehiclePrefabs = new List<string>(vehicleNames.Count);

            for (int i=0; i < vehicleNames.Count; i++)
            {
                VehiclesTable.VehicleEntry car = vehiclesTable[vehicleNames[i]];

                if (car != null)
                {
                    vehiclePrefabs.Add(car.model);
                }
            }

            StartCoroutine("PreLoadingModels");
        }

    }

    IEnumerator PreLoadingModels()
    {
        for (int i = 0; i < vehiclePrefabs.Count; i++)
        {
            // A slot stays null until its turn, so lookups return null for cars that have not been
            // reached yet.
            cars[i] = Resources.Load("Cars/" + vehiclePrefabs[i]) as GameObject;
            // The 0.25 s wait between models spreads the loading over frames. For example, 8 cars
            // take about 2 seconds.
            yield return new WaitForSeconds(0.25f);
            Logger.LogVerbose("PreLoaded car model " + vehiclePrefabs[i]);
        }
        finishedPreloading = true;
        
    }

    public GameObject GetCarByName(string carName)
    {
        if (cars == null)
            return null;

        for (int i = 0; i < vehicleNames.Count; i++)
        {
            if (carName == vehicleNames[i])
            {
                // The result can still be null if this model has not been loaded yet.
                return cars[i];
            }
        }

        Logger.LogWarning("Trying to load a car [" + carName + "] that couldn't be found!");
        return null;
    }

    public GameObject GetCarByPrefab(string prefabName)
    {
        if (cars == null)
            return null;

        for (int i = 0; i < vehiclePrefabs.Count; i++)
        {
            if (prefabName == vehiclePrefabs[i])
            {
                return cars[i];
            }
        }

        Logger.LogWarning("Trying to load a car using the prefab [" + prefabName + "] that couldn't be found!");
        return null;
    }

    public static GameObject LoadCar(string prefabName)
    {
        if (instance == null)
            CarPreloader.Create();


        GameObject result = null;
        // Right after Create, cars is still null because Start has not run, so only the fallback
        // below is used.
        if (instance.cars != null)
        {
            for (int i = 0; i < instance.vehiclePrefabs.Count; i++)
            {
                if (prefabName == instance.vehiclePrefabs[i])
                {
                    result = instance.cars[i];
                    break;
                }
            }
        }

        // Also covers a slot that is not loaded yet and a prefab name that is not in the list.
        if(result == null)
        {
            result = Resources.Load("Cars/" + prefabName) as GameObject;
        }

        return result;
    }
}
