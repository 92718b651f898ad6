using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
///	Holds all the car upgrades available for each vehicle.
///	Data comes from the upgrades database file.
///	To index the upgrades (and their relations with their vehicle) you should first index by vehicle name (using the 'this' operator)
///	and then index by upgrade type and level (using the 'Get' method)
/// </summary>
public class UpgradesTable {
	/// <summary>
	///	Class that defines a car upgrade and its relation with its vehicle (i.e. which vehicle it belongs to)
	/// </summary>
	public class UpgradeEntry {
		public string car;
		public UpgradeType type;
		//  Although I used .csv files to handle stuff like this, these files don't count as DB' tables.
		//  It's just that this class is used as a DTO to get data from the DB
		public int level;
		public int price = -1;

		//	Defines how this upgrades impacts on each of the opponent's stats (well, stats don't have a cap right now =/)
		public int incAccel;
		public int incTopSpeed;
		public int incHandling;
		public int incBoost;
		public int incWeight;
		public int incDrifting;
	
		//	These are some very basic upgrades, they don't need specialization
		public float extraTorque;
		public float gearRatioMultiplier = 1.0f;
		public float dragMultiplier = 1.0f;

		public float extraTyreForwardFriction;
		public float extraTyreSidewaysFriction;

		public float extraBrakeTorque;

		public float extraWeight;

		//  Extra time in seconds the boost is active
		public float extraBoostDuration;
		public float boostForceMultiplier = 1.0f;
		public float changeGearTimeMultiplier = 1.0f;

		public UpgradeEntry() { }

		/// <summary>
		/// Will fill the current entry of the class with the values present in the row.
		/// </summary>
		/// <param name="loader"></param>
		public bool FillFromCurrLine(CSVLoader loader) {
			// Eleven columns are required for the stat increments; token 1 (the type name) is
			// skipped because the type is read from its index in token 2.
			if (loader.NumNextLineTokens < 11) { return false; }

			car = loader.GetToken(0);
			type = (UpgradeType)loader.GetTokenAsInt(2);
			level = loader.GetTokenAsInt(3);
			price = loader.GetTokenAsInt(4);
			incAccel = loader.GetTokenAsInt(5);
			incTopSpeed = loader.GetTokenAsInt(6);
			incHandling = loader.GetTokenAsInt(7);
			incBoost = loader.GetTokenAsInt(8);
			incWeight = loader.GetTokenAsInt(9);
			incDrifting = loader.GetTokenAsInt(10);

			// The physics tuning values need all 21 columns; a shorter row keeps the defaults,
			// where multipliers are 1.0 and extras 0.
			if (loader.NumNextLineTokens >= 21) {
				extraTorque = loader.GetTokenAsFloat(11);
				gearRatioMultiplier = loader.GetTokenAsFloat(12);
				dragMultiplier = loader.GetTokenAsFloat(13);
				extraTyreForwardFriction = loader.GetTokenAsFloat(14);
				extraTyreSidewaysFriction = loader.GetTokenAsFloat(15);
				extraBrakeTorque = loader.GetTokenAsFloat(16);
				extraWeight = loader.GetTokenAsFloat(17);
				extraBoostDuration = loader.GetTokenAsFloat(18);
				boostForceMultiplier = loader.GetTokenAsFloat(19);
				changeGearTimeMultiplier = loader.GetTokenAsFloat(20);
			} else {
				Debug.LogWarning("Unable to load all the elements for this upgrade: " + this.ToString());
			}

			return true;
		}

		public void CopyTo(UpgradeEntry entry) {
			entry.car = car;
			entry.type = type;
			entry.level = level;
			entry.price = price;
			entry.incAccel = incAccel;
			entry.incTopSpeed = incTopSpeed;
			entry.incHandling = incHandling;
			entry.incBoost = incBoost;
			entry.incWeight = incWeight;
			entry.incDrifting = incDrifting;
			entry.extraTorque = extraTorque;
			entry.gearRatioMultiplier = gearRatioMultiplier;
			entry.dragMultiplier = dragMultiplier;
			entry.extraTyreForwardFriction = extraTyreForwardFriction;
			entry.extraTyreSidewaysFriction = extraTyreSidewaysFriction;
			entry.extraBrakeTorque = extraBrakeTorque;
			entry.extraWeight = extraWeight;
			entry.extraBoostDuration = extraBoostDuration;
			entry.boostForceMultiplier = boostForceMultiplier;
			entry.changeGearTimeMultiplier = changeGearTimeMultiplier;
		}

		public string ToCSVLine() {
			int typeAsInt = (int)type;
			return string.Format(CultureInfo.InvariantCulture, "\"{0}\",{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20}", car, type.ToString(), typeAsInt, level, price, incAccel, incTopSpeed, incHandling, incBoost, incWeight, incDrifting, extraTorque, gearRatioMultiplier, dragMultiplier, extraTyreForwardFriction, extraTyreSidewaysFriction, extraBrakeTorque, extraWeight, extraBoostDuration, boostForceMultiplier, changeGearTimeMultiplier);
		}

		public override string ToString() {
			return string.Format("[UpgradeEntry={0}]", ToCSVLine());
		}
	}

	/// <summary>
	///	Represents a collection of upgrades for a single vehicle (one collection for each vehicle).
	/// </summary>
	public class CarUpgradesCollection {
		public string car;
		//  We should have as many upgrades as the total amount of 'UpgradeType's available, times the levels.
		//  "level 0" is the one where the vehicle is stock (i.e. the pack that it comes with)
		public UpgradeEntry[,] upgrades;

		public CarUpgradesCollection(string carName) {
			car = carName;

			// Seven upgrade types by one level gives 7 slots per car, each starting with price -1
			// so a slot not filled from the file can be told apart.
			int upgradeTypesLength = 7;
			upgrades = new UpgradeEntry[upgradeTypesLength, 1];
			for (int i = 0; i < upgradeTypesLength; i++) {
				for (int j = 0; j < 1; j++) {
					UpgradeEntry entry = new UpgradeEntry();
					entry.car = carName;
					entry.type = (UpgradeType)i;
					entry.level = j;
					entry.price = -1;


					upgrades[i, j] = entry;
				}
			}
		}

		/// <summary>
		///	Will return the correct upgrade.
		/// </summary>
		public UpgradeEntry Get(UpgradeType type, int level) {
			// Only level 0 exists, since the second array dimension is 1.
			DebugUtils.Assert(level >= 0 && level < 1, "The level must be >= 0 and < " + 1 + " it's: " + level);

			return upgrades[(int)type, level];
		}
	}

	public const string DefaultFilename = "Database/upgrades";

	private VehiclesTable vehicles;

	/// <summary>
	///	Keys by the car name, will hold a collection of all the car upgrades available for the given car.
	/// </summary>
	private Dictionary<string, CarUpgradesCollection> table;

	/// <summary>
	///	Constructor
	/// </summary>
	/// <param name="vehicles">Vehicles' table</param>
	public UpgradesTable(VehiclesTable vehicles) {
		this.vehicles = vehicles;

		CreateUpgradesTable();
		Load();
	}

	public CarUpgradesCollection this[string name] {
		get {
			// Unlike the tracks table, this lookup is case sensitive.
			if (table.ContainsKey(name)) {
				return table[name];
			} else { 
				return null; 
			}
		}
	}

	/// <summary>
	///	Will return the upgrade for the given vehicle.
	///	Returns null if the given car isn't valid.
	/// </summary>
	public UpgradeEntry Get(string car, UpgradeType type, int level) {
		if (table.ContainsKey(car)) {
			return table[car].Get(type, level);
		}
		return null;
	}

	/// <summary>
	///	Just creates the structure for the table. Upgrades still have to be defined in the dB.
	/// </summary>
	private void CreateUpgradesTable() {
		table = new Dictionary<string, CarUpgradesCollection>();

		// Collections exist only for cars in the vehicles table, so that table must be loaded
		// before this one.
		List<string> vehicleNames = vehicles.VehicleNames;
		IEnumerator<string> vehicleEnumerator = vehicleNames.GetEnumerator();
		while (vehicleEnumerator.MoveNext()) {
			string currName = vehicleEnumerator.Current;
			table.Add(currName, new CarUpgradesCollection(currName));
		}
	}

	private void Load() {
		CSVLoader loader = new CSVLoader();
		bool opened = loader.Open(DefaultFilename);

		if (opened) {
			//  Skip the header row
			loader.AnalyzeNextLine();

			// A single scratch entry is reused to read each row's car, type and level; the
			// matching slot then parses the same line again into its own entry.
			UpgradeEntry upgradeEntry = new UpgradeEntry();

			while (!loader.EndOfFile()) {
				loader.AnalyzeNextLine();

				bool success = upgradeEntry.FillFromCurrLine(loader);

				if (success) {
					string currVehicle = upgradeEntry.car;
					DebugUtils.Assert(table.ContainsKey(currVehicle), "Error! Upgrade for an invalid car!: " + currVehicle);

					// Rows with level 1 or above are ignored because each car holds only level 0.
					// A type index outside 0..6 or a car missing from the table throws here.
					if (upgradeEntry.level < 1) {
						table[currVehicle].upgrades[(int)upgradeEntry.type, upgradeEntry.level].FillFromCurrLine(loader);
					}
				}
			}

			loader.Close();
				
			Debug.Log("Finished loading paintjobs table from file.");
		}
	}

	/// <summary>
	///	Saves this table into a CSV file.
	/// </summary>
	private void Save() {
		FileStream csvFile = null;

		try {
			// The path sits under the project's Resources folder, so this only writes where that
			// folder exists on disk.
			string finalName = Path.Combine("Assets/Resources/", DefaultFilename) + ".txt";
			csvFile = new FileStream(finalName, FileMode.Create, FileAccess.Write);
			StreamWriter writer = new StreamWriter(csvFile);

			//  Write header
			writer.WriteLine(GetCSVHeader());

			//  Write each 'line'
			foreach (KeyValuePair<string, CarUpgradesCollection> pair in table) {
				UpgradeEntry[,] carUpgrades = pair.Value.upgrades;

				for (int i = 0; i < carUpgrades.GetLength(0); i++) {
					for (int j = 0; j < carUpgrades.GetLength(1); j++) {
						UpgradeEntry upgrade = carUpgrades[i,j];
						writer.WriteLine(upgrade.ToCSVLine());
					}
				}
			}

			writer.Close();
			// Set to null because closing the writer already closed the stream, so the finally
			// block does nothing after a successful save.
			csvFile = null;
		
		} catch(System.Exception e) {
			Debug.LogWarning("Error saving upgrades table to file: " + e.ToString());
		} finally {
			//  This should never happen if I'm closing the stream at the appropriate time
			if (csvFile != null) { csvFile.Close(); }
		}
	}

	private string GetCSVHeader() {
		// The header has twenty columns while ToCSVLine writes twenty-one; the last column, the
		// gear change time multiplier, has no header.
		const string header = "Car,TypeName,TypeIndex,Level,Price,Inc Accel,Inc Max Speed,Inc Handling,Inc Boost,Inc Weight,Inc Drifting,Extra Torque,Gear Ratio Multiplier,Drag Multiplier,Extra Tyre Forward Friction,Extra Tyre Sideways Friction,Extra Brake Torque,Extra Weight,Extra Boost Duration,Boost Force Multiplier";
		return header;
	}
}
