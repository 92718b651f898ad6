/*
 * Unlocks when any one owned car has every upgrade level above zero. The same check runs after an
 * upgrade purchase and on return to the menu after a race, and both handlers skip it once
 * unlocked.
 */
using UnityEngine;

public class FullyUpgradedAchievement : BaseAchievement
{
	public FullyUpgradedAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.FullyUpgraded;		
		}
	}
	
	private void CheckIfUnlocked(GameSetupInfo setupInfo)
	{
		GarageInfo garage = setupInfo.User.Garage;
		
		VehiclesTable vehicles = GameDatabase.Instance.Vehicles;
		
		int numOwnedVehicles = garage.NumVehiclesOwned;
		for(int i = 0; i < numOwnedVehicles; ++i)
		{
			bool unlocked = true;
			GarageInfo.CarInfo ownedCarInfo = garage.GetOwnedCarInfo(i);
			// The loop has an empty body and stops at the first level of 0. For levels {1, 0, 2}
			// it reads index 0, then index 1, and ends with unlocked false. A car with no upgrade
			// slots counts as fully upgraded.
			for(int u = 0; unlocked && u < ownedCarInfo.upgradeLevels.Length; unlocked = (ownedCarInfo.upgradeLevels[u] > 0), ++u);
			
			if(unlocked)
			{
				Unlock();
				break;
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
