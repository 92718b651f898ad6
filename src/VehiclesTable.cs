using System.Collections.Generic;
using UnityEngine;

///	Class that holds info about each vehicle.
/// Data comes from the vehicles database file.
public class VehiclesTable {
    public class VehicleEntry {
        //  Although I used .csv files to handle stuff like this, these files don't count as DB' tables.
        //  It's just that this class is used as a DTO to get data from the DB
        public string name = string.Empty;
        /// <summary>
        /// Maps an entry with the name of the car's prefab (i.e. the 3D model)
        /// </summary>
        public string model = string.Empty;
        public int price;
        public int alternativePrice = -1;
        /// <summary>
        /// Class of the car
        /// </summary>
        public VehicleClass carClass;

        //  Stats have to be filled by the 'balance' process, so don't rely on this values being initialized
        public int statAcceleration;
        public int statTopSpeed;
        public int statHandling;
        public int statWeight;
        public int statDrifting;
        public int statBoost;

        public VehicleEntry() { }

        /// <summary>
        /// Will fill the current entry of the class with the values present in the row.
        /// </summary>
        /// <param name="loader"></param>
        public bool FillFromCurrLine(CSVLoader loader) {
            // Five columns are required; the six stats are read only when all eleven are present
            // and otherwise stay at zero.
            if (loader.NumNextLineTokens < 5) { return false; }

            name = loader.GetToken(0);
            model = loader.GetToken(1);
            price = loader.GetTokenAsInt(2);
            alternativePrice = loader.GetTokenAsInt(3);
            // An empty class column throws here, unlike in the unlocks table which guards against
            // it.
            carClass = ToVehicleClass(loader.GetToken(4)[0]);

            if (loader.NumNextLineTokens >= 11) {
                statAcceleration = loader.GetTokenAsInt(5);
                statTopSpeed = loader.GetTokenAsInt(6);
                statHandling = loader.GetTokenAsInt(7);
                statWeight = loader.GetTokenAsInt(8);
                statDrifting = loader.GetTokenAsInt(9);
                statBoost = loader.GetTokenAsInt(10);
            }

            return true;
        }

        public override string ToString() {
            return string.Format("[VehicleEntry={0},{1},{2},{3},{4}]", name, model, price, alternativePrice, carClass);
        }
    }

    public const string DefaultFilename = "Database/vehicles";

    /// <summary>
    /// Keys by the car's name (the key of this table), and holds all the info about it (from the database)
    /// </summary>
    private Dictionary<string, VehicleEntry> table;

    /// <summary>
    ///	Internal list of all the vehicles' names.
    /// </summary>
    private List<string> vehicleNames;

    public VehiclesTable() {
        table = new Dictionary<string, VehicleEntry>();
        vehicleNames = new List<string>();

        Load();
    }

    public VehicleEntry this[string name] {
        get {
            if (table.ContainsKey(name)) {
                return table[name];
            }
            return null;
        }
    }

    /// <summary>
    /// Returns a (readonly) list with all the car names defined in the database.
    /// </summary>
    public List<string> VehicleNames {
        get {
            return vehicleNames;
        }
    }

    private void Load() {
        CSVLoader loader = new CSVLoader();

        bool opened = loader.Open(DefaultFilename);

        DebugUtils.Assert(vehicleNames.Count == 0 && table.Count == 0, "Do we want to 'reload' the database at any point?!");

        if (opened) {
            //  Skip the header row
            loader.AnalyzeNextLine();

            while (!loader.EndOfFile()) {
                loader.AnalyzeNextLine();

                VehicleEntry entry = new VehicleEntry();

                bool success = entry.FillFromCurrLine(loader);
                if (success) {
                    // Names are case sensitive keys, and a duplicate name makes Add throw.
                    table.Add(entry.name, entry);
                    vehicleNames.Add(entry.name);
                }
            }

            loader.Close();

            Debug.Log("Finished loading vehicles' table from file. " + table.Count + " vehicles in database");
        }
    }

    /// <summary>
    /// Returns all the vehicles of the given class
    /// </summary>
    public List<VehicleEntry> GetCarsOfClass(char carClass) {
        return GetCarsOfClass(ToVehicleClass(carClass));
    }

    /// <summary>
    /// Returns all the vehicles of the given class
    /// </summary>
    public List<VehicleEntry> GetCarsOfClass(VehicleClass carClass) {
        List<VehicleEntry> result = new List<VehicleEntry>();

        foreach (KeyValuePair<string, VehicleEntry> pair in table) {
            if (pair.Value.carClass == carClass) {
                result.Add(pair.Value);
            }
        }

        return result;
    }

    /// <summary>
    /// Will return all the entries in the same class as the given vehicle name's one
    /// </summary>
    public List<VehiclesTable.VehicleEntry> GetCarsInSameClass(string vehicleName) {
        VehicleEntry entry;
        if (!table.TryGetValue(vehicleName, out entry)) {
            return new List<VehicleEntry>();
        }
        return GetCarsOfClass(entry.carClass);
    }

    /// <summary>
    /// Returns the Class of the vehicle with the given name
    /// </summary>
    public VehicleClass GetVehicleClass(string vehicleName) {
        VehicleEntry entry;
        if (!table.TryGetValue(vehicleName, out entry)) {
            // An unknown name returns C, the same class as a real C vehicle, so callers cannot
            // tell the two apart.
            return VehicleClass.C;
        }
        return entry.carClass;
    }

    /// <summary>
    /// Returns the next entry to the one given (if it's the last entry, it'll go back to the first one)
    /// </summary>
    public VehicleEntry GetNextVehicle(string vehicleName) {
        int index = vehicleNames.IndexOf(vehicleName);
        // An unknown name (index -1) and the last entry both wrap to index 0, e.g. with three
        // cars, index 2 goes to 0.
        if (index >= 0 && index < (vehicleNames.Count - 1)) { index++; }
        else { index = 0; }
        string nextName = vehicleNames[index];

        return table[nextName];
    }

    /// <summary>
    /// Returns the next entry to the one given (if it's the last entry, it'll go back to the first one)
    /// </summary>
    public VehicleEntry GetNextVehicle(VehicleEntry vehicle) {
        return GetNextVehicle(vehicle.name);
    }

    /// <summary>
    /// Returns the previous entry to the one given (if it's the first entry, it'll go to the last one)
    /// </summary>
    public VehicleEntry GetPrevVehicle(string vehicleName) {
        int index = vehicleNames.IndexOf(vehicleName);
        // An unknown name or the first entry both wrap to the last index. An empty list throws on
        // the lookup below.
        if (index > 0 && index < (vehicleNames.Count)) { index--; }
        else { index = (vehicleNames.Count - 1); }
        string nextName = vehicleNames[index];

        return table[nextName];
    }

    /// <summary>
    /// Returns the previous entry to the one given (if it's the first entry, it'll go to the last one)
    /// </summary>
    public VehicleEntry GetPrevVehicle(VehicleEntry vehicle) {
        return GetPrevVehicle(vehicle.name);
    }

    /// <summary>
    ///	Returns the index in which the given vehicle is in this class
    /// </summary>
    public int GetVehicleIndex(string vehicleName) {
        return vehicleNames.IndexOf(vehicleName);
    }

    /// <summary>
    ///	Returns the index in which the given vehicle is in this class
    /// </summary>
    public int GetVehicleIndex(VehicleEntry vehicle) {
        return vehicleNames.IndexOf(vehicle.name);
    }

    /// <summary>
    ///	Returns the index in which the vehicle corresponding to the given prefab's name is in this class
    /// </summary>
    public int GetVehicleIndexFromPrefab(string prefabName) {
        // When no model matches, the empty name gives -1; the first match wins if several vehicles
        // share a prefab.
        string vehicleName = string.Empty;
        foreach (KeyValuePair<string, VehicleEntry> pair in table) {
            if (pair.Value.model == prefabName) {
                vehicleName = pair.Value.name;
                break;
            }
        }

        return GetVehicleIndex(vehicleName);
    }

    //=====================================================
    // CLASS METHODS
    //=====================================================

    /// <summary>
    ///	Converts a vehicle class into the corresponding single character ('S','A', etc).
    ///	If the class isn't valid, an error is logged and 'C' will be returned.
    /// </summary>
    public static char ToChar(VehicleClass vehClass) {
        char result;

        switch (vehClass) {
            case VehicleClass.C: result = 'C'; break;
            case VehicleClass.B: result = 'B'; break;
            case VehicleClass.A: result = 'A'; break;
            case VehicleClass.S: result = 'S'; break;
            default:
                Debug.LogError("The given vehicle class doesn't exist: " + vehClass);
                result = 'C';
                break;
        }

        return result;
    }

    /// <summary>
    ///	Converts a single character ('S','A', etc) into the corresponding vehicle class.
    ///	If the character isn't valid, VehicleClass.C will be returned.
    /// </summary>
    public static VehicleClass ToVehicleClass(char c) {
        VehicleClass result;

        switch (c) {
            case 'C': result = VehicleClass.C; break;
            case 'B': result = VehicleClass.B; break;
            case 'A': result = VehicleClass.A; break;
            case 'S': result = VehicleClass.S; break;
            // Lowercase or unknown characters, including '\0', all map to C.
            default: result = VehicleClass.C; break;
        }

        return result;
    }
}
