using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Defaults describe a blue and black Mustang with the Classic paintjob and all seven upgrade slots
/// at level 0.
/// </summary>
public class VehicleSetupInfo
{
	public VehicleSetupInfo()
	{
		VehicleName = "Mustang";
		VehiclePrefab = "Mustang";
		VehicleColor = Color.blue;
		SecondaryColor = Color.black;
		Paintjob = "Classic";
		UpgradeLevels = new int[7];
		for (int i = 0; i < 7; ++i) {
			UpgradeLevels[i] = 0;
		}
	}
	
	public string VehicleName { get; set; }
	public string VehiclePrefab { get; set; }
	public Color VehicleColor { get; set; }
	public Color SecondaryColor { get; set; }
	public int[] UpgradeLevels { get; private set; }
	public string Paintjob { get; set; }

	public void ResetUpgrades()
	{
		for (int i = 0; i < 7; ++i) {
			UpgradeLevels[i] = 0;
		}
	}

	public void AssignUpgrades(GarageInfo.CarInfo carInfo)
	{
		for (int i = 0; i < 7; ++i) {
			// Expects carInfo to hold at least seven upgrade levels.
			UpgradeLevels[i] = carInfo.upgradeLevels[i];
		}
	}
	
	/// <summary>
	/// Picks a paintjob colour pair not already used as a main colour by any player in the setup.
	/// </summary>
	public static void PickRandomColor(GameSetupInfo setupInfo, VehicleSetupInfo vehicleInfo, out
											Color col, out Color secondaryCol)
	{
		// try to get the paintjob
		PaintjobsTable.PaintjobEntry paintjobEntry = GameDatabase.Instance.Paintjobs.GetPaintjob(vehicleInfo.VehicleName, vehicleInfo.Paintjob);
		if (paintjobEntry == null) {
			// fall back to the default one
			paintjobEntry = GameDatabase.Instance.Paintjobs.GetDefaultPaintjob(vehicleInfo.VehicleName);
		}
		
		// get the info
		Color[] paintjobColors = paintjobEntry.colors;
		Color[] paintjobSecondaryColors = paintjobEntry.secondaryColors;

		List<Color> paintjobColorsList = new List<Color>(paintjobColors.Length);
		// Secondary colours are indexed alongside the main ones, so the paintjob needs at least as
		// many secondary colours as main colours.
		List<Color> paintjobSecondaryColorsList = new List<Color>(paintjobColors.Length);
		for (int i = 0; i < paintjobColors.Length; ++i) {
			paintjobColorsList.Add(paintjobColors[i]);
			paintjobSecondaryColorsList.Add(paintjobSecondaryColors[i]);
		}
		
		for (int player = 0; player < setupInfo.Players.Count; ++player) {
			Color parColor = setupInfo.Players[player].VehicleInfo.VehicleColor;

			// Check that we don't have the same as that one
			for (int i = 0; i < paintjobColorsList.Count; ++i) {
				// Exact colour equality; only the first matching entry is removed for each player.
				if (parColor == paintjobColorsList[i]) {
					// Remove the color that is already taken
					paintjobColorsList.RemoveAt(i);
					paintjobSecondaryColorsList.RemoveAt(i);
					break;
				}
			}
		}
		
		// See that we didn't delete all the remaining colors (for example, in time trial)
		DebugUtils.Assert((paintjobColorsList.Count > 0), "All colors already picked up?!");
		
		// Get a random color
		System.Random rand = GameSetupInfo.rand;
		// If every colour was taken, Next(0) returns 0 and the indexing below throws once the
		// assertion is passed.
		int randomColorIndex = rand.Next(paintjobColorsList.Count);
		col = paintjobColorsList[randomColorIndex];
		secondaryCol = paintjobSecondaryColorsList[randomColorIndex];
	}

}
