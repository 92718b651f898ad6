/*
 * Keeps the player's garage: a list of owned cars, each with its chosen paintjob, colour index,
 * seven upgrade levels and owned paintjobs, plus the index of the selected car. Most Selected*
 * accessors read ownedCars[selectedCarIndex], and several combine that car with GameDatabase
 * tables to resolve its vehicle entry, paintjob entry, colours and upgraded stats. Purchases go
 * through AddVehicle and AddPaintjob, which refuse duplicates and paintjobs for cars not owned.
 * Serialize and Deserialize write the car count, each car and then the selected index, and
 * Deserialize falls back to the single-Jeep default garage when no cars are read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GarageInfo : ISerializable {
	/// <summary>
	/// Per-car save data; the constructors guarantee seven upgrade slots at level 0 and that
	/// Classic is in ownedPaintjobs.
	/// </summary>
	public class CarInfo : ISerializable
	{
		public string carName = string.Empty;
		public string paintjob = string.Empty;
		public int colorIndex;
		/// <summary>
		/// One level per upgrade slot, indexed by the integer value of UpgradeType;
		/// GetOwnedVehicleStats casts each index back to UpgradeType.
		/// </summary>
		public int[] upgradeLevels;
		public List<String> ownedPaintjobs = new List<String>();
		
		public CarInfo()
		{
			upgradeLevels = new int[7];
			for (int i = 0; i < upgradeLevels.Length; i++)
				upgradeLevels[i] = 0;
			// Every player has the Classic paintjob available to start.
			ownedPaintjobs.Add("Classic");
		}
		
		/// <summary>
		/// Chains to the default constructor first, so the named car also gets the zeroed upgrades
		/// and the Classic paintjob.
		/// </summary>
		public CarInfo(string car) : this()
		{
			carName = car;
		}
		
		// State serialization/deserialization
		public void Serialize(IBasicSerializer serializer, string attribName)
		{
			serializer.StartObject(attribName);
			serializer.Serialize("carName", carName);
			serializer.Serialize("paintjob", paintjob);
			serializer.Serialize("colorIndex", colorIndex);
			// Each slot is written under its own fixed key rather than in a loop, so the array
			// must hold at least seven entries, as the constructor's length of 7 provides.
			serializer.Serialize("upgradeLevels[0]", upgradeLevels[0]);
			serializer.Serialize("upgradeLevels[1]", upgradeLevels[1]);
			serializer.Serialize("upgradeLevels[2]", upgradeLevels[2]);
			serializer.Serialize("upgradeLevels[3]", upgradeLevels[3]);
			serializer.Serialize("upgradeLevels[4]", upgradeLevels[4]);
			serializer.Serialize("upgradeLevels[5]", upgradeLevels[5]);
			serializer.Serialize("upgradeLevels[6]", upgradeLevels[6]);
			// The count goes before the entries so Deserialize knows how many indexed keys to read
			// back; two paintjobs give ownedPaintjobs.Count = 2, then ownedPaintjobs[0] and
			// ownedPaintjobs[1].
			serializer.Serialize("ownedPaintjobs.Count", ownedPaintjobs.Count);
			for (int i = 0; i < ownedPaintjobs.Count; i++) {
				serializer.Serialize("ownedPaintjobs["+i+"]", ownedPaintjobs[i]);
			}
			serializer.EndObject(attribName);
		}
		
		/// <summary>
		/// Reads into the fields of an existing instance in place and always returns true; call it
		/// on an object from the default constructor so upgradeLevels already has seven slots.
		/// </summary>
		public bool Deserialize(IBasicDeserializer deserializer)
		{
			bool result = true;
			deserializer.Deserialize("carName", ref carName);
			deserializer.Deserialize("paintjob", ref paintjob);
			deserializer.Deserialize("colorIndex", ref colorIndex);
			deserializer.Deserialize("upgradeLevels[0]", ref upgradeLevels[0]);
			deserializer.Deserialize("upgradeLevels[1]", ref upgradeLevels[1]);
			deserializer.Deserialize("upgradeLevels[2]", ref upgradeLevels[2]);
			deserializer.Deserialize("upgradeLevels[3]", ref upgradeLevels[3]);
			deserializer.Deserialize("upgradeLevels[4]", ref upgradeLevels[4]);
			deserializer.Deserialize("upgradeLevels[5]", ref upgradeLevels[5]);
			deserializer.Deserialize("upgradeLevels[6]", ref upgradeLevels[6]);
			// ownedCount starts at 0, so if the deserializer leaves it unchanged no paintjob keys
			// are read.
			int ownedCount = 0;
			// Clearing drops the Classic entry added by the constructor, so saved lists are not
			// merged with the defaults or given a duplicate Classic.
			ownedPaintjobs.Clear();
			deserializer.Deserialize("ownedPaintjobs.Count", ref ownedCount);
			for (int i = 0; i < ownedCount; i++) {
				string skinName = string.Empty;
				deserializer.Deserialize("ownedPaintjobs["+i+"]", ref skinName);
				ownedPaintjobs.Add(skinName);
			}
			// Make sure we always have at least one skin (Classic).
			if (ownedPaintjobs.Count == 0) {
				ownedPaintjobs.Add("Classic");
			}
			
			return result;
		}// ~Deserialize()
	}// ~class CarInfo
	
	/// <summary>
	/// Cars in purchase order; AddVehicle keeps car names unique, so each name lookup finds at most
	/// one car.
	/// </summary>
	private List<CarInfo> ownedCars = new List<CarInfo>();
	/// <summary>
	/// Index into ownedCars used by every Selected* accessor and by SetPaintjob and SetColorIndex;
	/// it must stay within the list bounds.
	/// </summary>
	private int selectedCarIndex = 0;
	
	/// <summary>
	/// Starts with the default garage so a new instance has a selected car before any save is
	/// loaded.
	/// </summary>
	public GarageInfo() {
		CreateDefaultGarage();
	}
	
	/// <summary>
	/// Gets the count of all vehicles owned by the player on the account.
	/// </summary>
	public int NumVehiclesOwned {
		get {
			return ownedCars.Count;
		}
	}
	
	/// <summary>
	/// Gets the name of the currently selected cars.
	/// </summary>
	public string SelectedCarName {
		get {
			return ownedCars[selectedCarIndex].carName;
		}
	}
	
	/// <summary>
	/// Gets the name of the paintjob for the currently selected vehicle.
	/// </summary>
	public string SelectedCarPaintjobName {
		get {
			return ownedCars[selectedCarIndex].paintjob;
		}
	}
	
	public int SelectedCarColorIndex {
		get {
			return ownedCars[selectedCarIndex].colorIndex;
		}
	}
	
	public int[] SelectedCarUpgradeLevels {
		get {
			return ownedCars[selectedCarIndex].upgradeLevels;
		}
	}
	
	internal CarInfo SelectedCarInfo {
		get {
			return ownedCars[selectedCarIndex];
		}
	}
	
	/// <summary>
	/// Looks the car name up in the vehicles table on every read rather than caching it;
	/// SelectedCarPrefabName handles a null result.
	/// </summary>
	public VehiclesTable.VehicleEntry SelectedVehicleInfo {
		get {
			VehiclesTable table = GameDatabase.Instance.Vehicles;
			VehiclesTable.VehicleEntry entry = table[this.SelectedCarName];
			return entry;
		}
	}
	
	/// <summary>
	/// Gets the name of the prefab for the currently selected car (localized name may be different).
	/// </summary>
	public string SelectedCarPrefabName {
		// Falls back to the raw car name when the table has no entry for it.
		get {
			VehiclesTable.VehicleEntry entry = this.SelectedVehicleInfo;
			if (entry != null) {
				return entry.model;
			}
			return this.SelectedCarName;
		}
	}
	
	/// <summary>
	/// Gets the paintjob entry for the currently selected vehicle.
	/// </summary>
	public PaintjobsTable.PaintjobEntry SelectedCarPaintjob {
		// Reading this property can change state: when the stored paintjob name does not resolve
		// for this car, it takes the car's default paintjob and passes its name to SetPaintjob,
		// which keeps it only if that paintjob is unlocked. The default entry is returned either
		// way.
		get {
			PaintjobsTable.PaintjobEntry paintjob = null;
			PaintjobsTable paintjobs = GameDatabase.Instance.Paintjobs;
			paintjob = paintjobs.GetPaintjob(this.SelectedCarName, this.SelectedCarPaintjobName);
			
			if (paintjob == null) {
				paintjob = paintjobs.GetDefaultPaintjob(SelectedCarName);
				SetPaintjob(paintjob.name);
			}// ~if (paintjob not found)
			
			return paintjob;
		}
	}
	
	/// <summary>
	/// Gets the converted color for the currently selected car.
	/// </summary>
	public Color SelectedCarColor {
		// colorIndex is used as-is to index the paintjob's colors, so callers of SetColorIndex
		// must keep it within that array; SelectedCarSecondaryColor uses the same index into
		// secondaryColors.
		get {
			return this.SelectedCarPaintjob.colors[this.SelectedCarColorIndex];
		}
	}
	
	public Color SelectedCarSecondaryColor {
		get {
			return this.SelectedCarPaintjob.secondaryColors[this.SelectedCarColorIndex];
		}
	}
	
	/// <summary>
	/// Determines whether this instance has purchased the specified vehicle on the account.
	/// </summary>
	public bool VehicleOwned(string carName) {
		foreach (CarInfo carInfo in this.ownedCars) {
			if (carInfo.carName == carName) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Switches the active vehicle.
	/// </summary>
	/// <param name='carName'>
	/// Name of a vehicle owned by the player that they should switch to using it.
	/// </param>
	public void SelectOwnedCar(string carName) {
		// Scans the whole list without stopping early; a name not in the garage leaves the
		// selection unchanged.
		for (int i = 0; i < ownedCars.Count; i++) {
			if (ownedCars[i].carName == carName) {
				this.selectedCarIndex = i;
			}
		}
	}
	
	/// <summary>
	/// Adds the vehicle.
	/// </summary>
	/// <param name="carName">Car name.</param>
	public void AddVehicle(string carName) {
		// Besides the assert, the early return keeps ownedCars free of duplicate names.
		bool vehicleOwned = this.VehicleOwned(carName);
		DebugUtils.Assert(!vehicleOwned, "Trying to purchase a car that has already been purchased!");
		if (vehicleOwned) {
			return;
		}
		
		CarInfo newCarInfo = new CarInfo(carName);
		ownedCars.Add(newCarInfo);
	}
	
	public void AddPaintjob(string carName, string paintjobName) {
		// Three guards in order: the car must be owned, its CarInfo must be found, and the
		// paintjob must not already be in its list; any failure returns without a change.
		bool vehicleOwned = this.VehicleOwned(carName);
		DebugUtils.Assert(vehicleOwned, "Trying to purchase a paintjob for a vehicle we don't already own!");
		if (!vehicleOwned) {
			return;
		}
		
		CarInfo carInfo = GetOwnedCarInfo(carName);
		DebugUtils.Assert(carInfo != null, "The given " + carName + " is not owned by the player");
		if (carInfo == null) {
			return;
		}
		
		bool alreadyOwned = this.IsPaintjobOwned(carName, paintjobName);
		DebugUtils.Assert(!alreadyOwned, "Trying to \"re-purchase\" a vehicle's paintjob");
		if (alreadyOwned) {
			return;
		}
		
		carInfo.ownedPaintjobs.Add(paintjobName);
	}
	
	public void GetSelectedVehicleStats(out int accelStat,
	                                    out int topSpeedStat,
	                                    out int handlingStat,
	                                    out int weightStat,
	                                    out int driftStat,
	                                    out int boostStat) {
		// Same as GetOwnedVehicleStats, applied to the currently selected car.
		this.GetOwnedVehicleStats(this.SelectedCarName, out accelStat, out topSpeedStat, 
		                          out handlingStat, out weightStat, out driftStat, out boostStat);
	}
	
	public void GetOwnedVehicleStats(string carName, 
	                                 out int accelStat,
	                                 out int topSpeedStat,
	                                 out int handlingStat,
	                                 out int weightStat,
	                                 out int driftStat,
	                                 out int boostStat) {
		// Stats are the vehicle table's base values plus, for each upgrade type, the increments of
		// every level below the car's current level in that type.
		VehiclesTable.VehicleEntry vehicleEntry = GameDatabase.Instance.Vehicles[carName];
		UpgradesTable upgradesDB = GameDatabase.Instance.Upgrades;
		
		// An unknown vehicle or one not in the garage yields all six stats as 0, which also
		// assigns every out parameter before returning.
		if (vehicleEntry == null || !this.VehicleOwned(carName)) {
			accelStat = 0;
			topSpeedStat = 0;
			handlingStat = 0;
			weightStat = 0;
			driftStat = 0;
			boostStat = 0;
			return;
		}
		
		accelStat = vehicleEntry.statAcceleration;
		topSpeedStat = vehicleEntry.statTopSpeed;
		handlingStat = vehicleEntry.statHandling;
		weightStat = vehicleEntry.statWeight;
		driftStat = vehicleEntry.statDrifting;
		boostStat = vehicleEntry.statBoost;
		
		int[] upgradeLevels = this.GetOwnedCarInfo(carName).upgradeLevels;
		for (int i = 0; i < upgradeLevels.Length; i++) {
			UpgradeType type = (UpgradeType)i;
			int level = upgradeLevels[i];
			// Levels are cumulative: level 2 for type index 0 adds upgrade entries j = 0 and j =
			// 1, so a base acceleration of 5 with incAccel values 1 and 2 gives 8; level 0 adds
			// nothing.
			for (int j = 0; j < level; j++) {
				UpgradesTable.UpgradeEntry upgradeEntry = upgradesDB.Get(vehicleEntry.name, type, j);
				accelStat += upgradeEntry.incAccel;
				topSpeedStat += upgradeEntry.incTopSpeed;
				handlingStat += upgradeEntry.incHandling;
				weightStat += upgradeEntry.incWeight;
				driftStat += upgradeEntry.incDrifting;
				boostStat += upgradeEntry.incBoost;
			}// ~for (levels to accumulate)
		}// ~for (each upgrade type)
	}// ~GetOwnedVehicleStats()
	
	/// <summary>
	/// Applies only to the selected car and ignores names that don't resolve for it or whose entry
	/// is not unlocked; it does not consult ownedPaintjobs.
	/// </summary>
	public void SetPaintjob(string skinName) {
		PaintjobsTable paintjobsDB = GameDatabase.Instance.Paintjobs;
		PaintjobsTable.PaintjobEntry paintjob = paintjobsDB.GetPaintjob(SelectedCarName, skinName);
		if (paintjob != null && paintjob.unlocked) {
			ownedCars[selectedCarIndex].paintjob = skinName;
		}
	}
	
	public void SetColorIndex(int index) {
		ownedCars[selectedCarIndex].colorIndex = index;
	}
	
	/// <summary>
	/// Same check as IsPaintjobOwned but on the selected car, so no name lookup is needed.
	/// </summary>
	public bool IsPaintjobOwnedForCurrentCar(string paintjob) {
		foreach (string skin in ownedCars[selectedCarIndex].ownedPaintjobs) {
			if (skin == paintjob) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns false for cars not in the garage instead of throwing.
	/// </summary>
	public bool IsPaintjobOwned(string carName, string paintjob) {
		CarInfo carInfo = GetOwnedCarInfo(carName);
		if (carInfo == null) return false;
		return this.IsPaintjobOwned(carInfo, paintjob);
	}
	
	private bool IsPaintjobOwned(CarInfo carInfo, string paintjob) {
		foreach (string skin in carInfo.ownedPaintjobs) {
			if (skin == paintjob) {
				return true;
			}
		}
		return false;
	}
	
	// Given the name of a vehicle, tries to retrieve the information for it.
	// Returns null if the specified vehicle is not currently owned by the player.
	public CarInfo GetOwnedCarInfo(string carName) {
		foreach (CarInfo info in ownedCars) {
			if (info.carName == carName) {
				return info;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Out-of-range indices return null, matching the name-based overload's result for cars not
	/// owned.
	/// </summary>
	public CarInfo GetOwnedCarInfo(int index) {
		if (index >= 0 && index < ownedCars.Count) {
			return this.ownedCars[index];
		}
		return null;
	}
	
	// State serialization/deserialization
	public void Serialize(IBasicSerializer serializer, string attribName) {
		// Order matters: numCars must precede the cars because Deserialize reads it first to know
		// how many ownedCars[i] keys to read.
		serializer.StartObject(attribName);
		int numCars = ownedCars.Count;
		serializer.Serialize("numCars", numCars);
		for (int i = 0; i < numCars; i++) {
			serializer.Serialize("ownedCars["+i+"]", (ISerializable)ownedCars[i]);
		}
		serializer.Serialize("selectedCarIndex", selectedCarIndex);
	    serializer.EndObject(attribName);
	}// ~Serialize()
	
	public bool Deserialize(IBasicDeserializer deserializer) {
		bool result = true;
		int numCars = 0;
		deserializer.Deserialize("numCars", ref numCars);
		ownedCars.Clear();
		for (int i = 0; i < numCars; i++) {
			// Each car starts from the default constructor so it has seven upgrade slots before
			// its fields are read in.
			CarInfo carInfo = new CarInfo();
			deserializer.Deserialize("ownedCars["+i+"]", (ISerializable)carInfo);
			ownedCars.Add(carInfo);
		}
		deserializer.Deserialize("selectedCarIndex", ref selectedCarIndex);
		
		// A save with no cars is replaced by the default garage, which also resets
		// selectedCarIndex to 0 over whatever was just read.
		if (ownedCars.Count <= 0) {
			CreateDefaultGarage();
		}
		
		return result;
	}// ~Deserialize()
	
	/// <summary>
	/// Replaces any existing cars with a single Jeep at default settings and selects it; both the
	/// constructor and Deserialize use it.
	/// </summary>
	public void CreateDefaultGarage() {
		ownedCars.Clear();
		CarInfo jeepInfo = new CarInfo("Jeep");
		ownedCars.Add(jeepInfo);
		selectedCarIndex = 0;
	}
}// ~GarageInfo
