/*
 * Unlocks when the number of owned vehicles is at least the number of names in the vehicle table
 * and every one of the first that many owned cars has all upgrade levels above zero. The check
 * runs after upgrade purchases and on return to the menu.
 */
using UnityEngine;

public class ObsesiveCollectorAchievement : BaseAchievement
{
	public ObsesiveCollectorAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.ObsessiveCollector;		
		}
	}
	
	private void CheckIfUnlocked(GameSetupInfo setupInfo)
	{
		GarageInfo garage = setupInfo.User.Garage;
		
		VehiclesTable vehicles = GameDatabase.Instance.Vehicles;
		
		int numCars = vehicles.VehicleNames.Count;
		
		int numOwnedVehicles = garage.NumVehiclesOwned;
		if(numOwnedVehicles >= numCars)
		{
			bool unlocked = true;
			// Reads owned cars at positions 0 to numCars - 1. The shared unlocked flag ends both
			// loops at the first level of 0 in any of those cars, and a car with no upgrade slots
			// passes.
			for(int i = 0; unlocked && i < numCars; ++i)
			{
				GarageInfo.CarInfo ownedCarInfo = garage.GetOwnedCarInfo(i);
				for(int u = 0; unlocked && u < ownedCarInfo.upgradeLevels.Length; unlocked = (ownedCarInfo.upgradeLevels[u] > 0), ++u);
			}
			
			if(unlocked)
			{
				Unlock();
			}
		}
	}
	
	public override void OnUpgradePurchased(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		CheckIfUnlocked(setupInfo);
	}
		
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		CheckIfUnlocked(setupInfo);
	}
}
