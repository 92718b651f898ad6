/*
 * Maps each vehicle name to the list of its paintjobs, kept in the order the paintjob CSV lists
 * them. The constructor first creates an empty list for every name the vehicles table reports,
 * then loads the rows, so the vehicles table must be filled before this one is built. Lookups by
 * vehicle and skin name search a list linearly, and positions in a vehicle's list serve as
 * paintjob indexes. Resetting unlocks leaves only each vehicle's default paintjob available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PaintjobsTable 
{
	public class PaintjobEntry
	{
		public string name;
		public string car;
		
		public string textureDiffuse;
		public string textureReflection;
		
		public float reflection = 0.5f;
		/// <summary>
		/// Every entry gets its own arrays from these initializers, and columns missing from a row
		/// leave these defaults in place.
		/// </summary>
		public Color[] colors = new Color[NumColorsPerPaintjob] { new Color(1.0f, 0.0f, 0.0f), 
			new Color(0.0f, 1.0f, 0.0f),
			new Color(0.0f, 0.0f, 1.0f),
			new Color(1.0f, 1.0f, 0.0f),
			new Color(1.0f, 0.0f, 1.0f),
			new Color(0.0f, 1.0f, 1.0f),
			new Color(1.0f, 1.0f, 1.0f),
			new Color(0.0f, 0.0f, 0.0f) };
		
		public Color[] secondaryColors = new Color[NumColorsPerPaintjob] { new Color(0.0f, 0.0f, 0.0f), 
			new Color(0.0f, 0.0f, 0.0f),
			new Color(0.0f, 0.0f, 0.0f),
			new Color(0.0f, 0.0f, 0.0f),
			new Color(0.0f, 0.0f, 0.0f),
			new Color(0.0f, 0.0f, 0.0f),
			new Color(0.0f, 0.0f, 0.0f),
			new Color(0.0f, 0.0f, 0.0f) };

		public PaintjobEntry()
		{
		}

		/// <summary>
		/// Tokens 0 to 3 are required; token 4 is reflection, tokens 5 to 12 are the primary colors
		/// and 13 to 20 the secondary colors, each read only if the row is long enough. A row of 7
		/// tokens sets reflection and the first two primary colors, keeping the other six defaults
		/// and all secondary colors.
		/// </summary>
		public bool FillFromCurrLine(CSVLoader loader)
		{
			if (loader.NumNextLineTokens < 4)
				return false;
			name = loader.GetToken(0);
			car = loader.GetToken(1);

			textureDiffuse = loader.GetToken(2);
			textureReflection = loader.GetToken(3);

			if (loader.NumNextLineTokens >= 5)
				reflection = loader.GetTokenAsFloat(4);
			
			// color fields
			for (int i = 0; i < NumColorsPerPaintjob; ++i)
			{
				if (loader.NumNextLineTokens >= 5 + i + 1)
				{
					string hexCol = loader.GetToken(5+i);
					colors[i] = Utils.ParseHexCol(hexCol);
				}
			}

			for (int i = 0; i < NumColorsPerPaintjob; ++i)
			{
				if (loader.NumNextLineTokens >= 13 + i + 1)
				{
					string hexCol = loader.GetToken(13+i);
					secondaryColors[i] = Utils.ParseHexCol(hexCol);
				}
			}

			unlocked = false;

			return true;
		}

		public bool unlocked;

		public override string ToString()
		{
			return string.Format("[PaintjobEntry]: {0}, {1}, {2}, {3}, {4}, {5}", name, car, textureDiffuse, textureReflection, reflection, unlocked);
		}
	}

	public const string DefaultFilename = "Database/paintjobs";
	public const int NumColorsPerPaintjob = 8;

	Dictionary<string, List<PaintjobEntry>> table;
	VehiclesTable vehicles;
	
	public PaintjobsTable(VehiclesTable vehicles)
	{
		this.vehicles = vehicles;
		table = new Dictionary<string, List<PaintjobEntry>>();
		
		CreateAllCarEntries();
		
		Load();
	}
	
	void CreateAllCarEntries()
	{
		foreach (string carName in vehicles.VehicleNames)
		{
			DebugUtils.Assert(!table.ContainsKey(carName), "Error! Duplicated car name!");
			
			table.Add(carName, new List<PaintjobEntry>());
		}
	}
	
	void Load()
	{
		CSVLoader loader = new CSVLoader();
		
		bool success = loader.Open(DefaultFilename);
		
		if (success)
		{
			// read the headers
			loader.AnalyzeNextLine();
			
			while (!loader.EndOfFile())
			{
				loader.AnalyzeNextLine();
				
				PaintjobEntry entry = new PaintjobEntry();

				if (entry.FillFromCurrLine(loader))
				{
					// A row naming a car that the vehicles table did not list trips this assert.
					DebugUtils.Assert(table.ContainsKey(entry.car), "Error! Paintjob for an invalid car!: " + entry.car);
		
					table[entry.car].Add(entry);
				}
			}
			
			loader.Close();
			
			Debug.Log("Finished loading paintjobs table from file.");
		}
	}
	public void ResetUnlocks()
	{
		foreach (KeyValuePair<string, List<PaintjobEntry>> pair in table)
		{
			foreach (PaintjobEntry entry in pair.Value)
			{
				entry.unlocked = false;
			}
			
			// Clearing every flag first and then setting only the default one leaves one unlocked
			// paintjob per vehicle.
			PaintjobEntry defaultPaintjob = GetDefaultPaintjob(pair.Key);
			defaultPaintjob.unlocked = true;
		}
	}
	
	public PaintjobEntry GetPaintjob(string vehicleName, string skinName)
	{
		if (table.ContainsKey(vehicleName))
		{
			foreach (PaintjobEntry paintjob in table[vehicleName])
			{
				// Names match exactly, case included, and among duplicate names the first in file
				// order wins. An unknown vehicle or skin gives null.
				if (paintjob.name == skinName)
				{
					return paintjob; 
				}
			}
		}
		return null;
	}
	public string GetPaintjobTexture(string vehicleName, string skinName)
	{
		if (table.ContainsKey(vehicleName))
		{
			foreach (PaintjobEntry paintjob in table[vehicleName])
			{
				if (paintjob.name == skinName)
				{
					return paintjob.textureDiffuse; 
				}
			}
		}
		return null;
	}
	
	public string GetPaintjobReflectionTexture(string vehicleName, string skinName)
	{
		if (table.ContainsKey(vehicleName))
		{
			foreach (PaintjobEntry paintjob in table[vehicleName])
			{
				if (paintjob.name == skinName)
				{
					return paintjob.textureReflection; 
				}
			}
		}
		return null;
	}
	
	public PaintjobEntry GetDefaultPaintjob(string vehicleName)
	{
		if (!table.ContainsKey(vehicleName))
			return null;
		
		List<PaintjobEntry> paintjobsForVehicle = table[vehicleName];
		DebugUtils.Assert(paintjobsForVehicle.Count > 0, "Error! No paintjobs available for the given car!");
		// A vehicle with a single paintjob uses it whatever its name. Otherwise the first one
		// named Classic in any letter case is chosen, falling back to the first entry with a
		// warning.
		if (paintjobsForVehicle.Count == 1)
		{
			return paintjobsForVehicle[0];
		}
	
		// Look for the default paintjob
		foreach (PaintjobEntry paintjob in paintjobsForVehicle)
		{
			if (paintjob.name.ToLower() == "classic")
				return paintjob;
		}
		Debug.LogWarning("Couldn't find a paintjob named Classic for " + vehicleName);
		return paintjobsForVehicle[0];
	}
	
	/// <summary>
	/// Names come back in list order, so position i here matches index i in the unlocked-index
	/// lists. An unknown vehicle gives an empty list.
	/// </summary>
	public List<string> GetVehiclePaintjobs(string vehicleName)
	{
		List<string> paintjobsList = new List<string>();
		if (table.ContainsKey(vehicleName))
		{
			foreach (PaintjobEntry paintjob in table[vehicleName])
			{
				paintjobsList.Add(paintjob.name);
			}
		}
		return paintjobsList;
	}

	public List<int> GetListOfUnlockedPaintjobIndexessForVehicle(string vehicleName)
	{
		List<int> unlockedIndexes = new List<int>();
		if (table.ContainsKey(vehicleName))
		{
			List<PaintjobEntry> paintjobsList = table[vehicleName];
			for (int i = 0, n = paintjobsList.Count; i < n; ++i)
			{
				if (paintjobsList[i].unlocked)
				{
					unlockedIndexes.Add(i);
				}
			}
		}
		return unlockedIndexes;
	}
	/// <summary>
	/// Clears and fills the caller's list and returns that same list, so repeated calls reuse one
	/// list rather than allocating a new one each time.
	/// </summary>
	public List<int> GetListOfUnlockedPaintjobIndexessForVehicle(string vehicleName, ref List<int> availablePaintjobs)
	{
		availablePaintjobs.Clear ();
		if (table.ContainsKey(vehicleName))
		{
			List<PaintjobEntry> paintjobsList = table[vehicleName];
			for (int i = 0, n = paintjobsList.Count; i < n; ++i)
			{
				if (paintjobsList[i].unlocked)
				{
					availablePaintjobs.Add(i);
				}
			}
		}
		return availablePaintjobs;
	}
}
