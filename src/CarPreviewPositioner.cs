/*
 * Shows a single preview car under this object, reusing the model when the requested car name is
 * unchanged. PositionCar records the request and removes a stale model. The next Update builds the
 * car and applies the requested paintjob, color and reflection cubemap.
 */
using UnityEngine;

public class CarPreviewPositioner : MonoBehaviour {

	public Cubemap reflectionCubemap;

	GameObject car;

	bool updateCarNextTick = false;
	string carName;
	string paintjob;
	int colorIndex;

	void Start() {

	}

	void Update() {
		if(updateCarNextTick) {
			UpdateCar();
			updateCarNextTick = false;
		}
	}


	/// <summary>
	/// Loading is deferred to the next Update. Several calls in one frame therefore cause a single
	/// rebuild using the last values.
	/// </summary>
	public void PositionCar(string carName, string paintjob, int colorIndex) {
		this.carName = carName;
		this.paintjob = paintjob;
		this.colorIndex = colorIndex;
		gameObject.SetActive(true);

		// Only create a new car then when it's necessary
		if(car == null || car.name != carName) {
			if(car != null) {
				DestroyImmediate(car);
			}
		}
		updateCarNextTick = true;
	}

	public void HideCar() {
		gameObject.SetActive(false);
	}

	private void UpdateCar() {
		VehiclesTable.VehicleEntry vehicle = GameDatabase.Instance.Vehicles[carName];
		if(vehicle == null) {
			Debug.LogWarning("Couldn't find car " + carName + " in the database!!!");
			return;
		}

		PaintjobsTable paintjobs = GameDatabase.Instance.Paintjobs;
		// An unknown paintjob falls back to the vehicle's first listed paintjob.
		PaintjobsTable.PaintjobEntry paintjobEntry = paintjobs.GetPaintjob(carName, paintjob);
		if(paintjobEntry == null) {
			Debug.LogWarning("Unable to find paintjob " + paintjob + " for vehicle " + carName);
			System.Collections.Generic.List<string> carPaintjobs = paintjobs.GetVehiclePaintjobs(carName);
			paintjobEntry = paintjobs.GetPaintjob(carName, carPaintjobs[0]);
		}

		// Only create a new car then when it's necessary
		if(car == null || car.name != carName) {
			// The loaded object is renamed to carName, so the name check can tell on the next
			// request whether the model can be reused.
			car = MenusSceneController.LoadCarFromResources(vehicle.model, transform);

			if(car != null) {
				car.transform.parent = transform;
				car.transform.localPosition = new Vector3(0, 0, 0);
				car.transform.localRotation = Quaternion.identity;
				car.name = carName;
				// The car's own reflection updater is removed, and the fixed cubemap below is
				// applied instead.
				ReflectionsUpdater reflectionsObj = car.GetComponent<ReflectionsUpdater>();
				if(reflectionsObj != null) {
					Destroy(reflectionsObj);
				}
			}
		}

		Paintjob.SwapPaintjobTextureToCar(car, paintjobEntry);
		// An out-of-range color index becomes 0. The field keeps that value for later updates.
		if(colorIndex < 0 || colorIndex >= paintjobEntry.colors.Length) {
			colorIndex = 0;
		}
		Paintjob.SetColorToCar(car, paintjobEntry.colors[colorIndex], paintjobEntry.secondaryColors[colorIndex]);

		if(reflectionCubemap != null) {
			ReflectionsUpdater.ApplyCubemap(reflectionCubemap, car.transform);
		}
	}
}
