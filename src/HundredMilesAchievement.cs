/*
 * When the player returns to the menu after a race, unlocks once the user's distanceRaced stat
 * reaches one hundred miles. The product is computed in double and then cast to float.
 */
using UnityEngine;

public class HundredMilesAchievement : BaseAchievement
{
	public HundredMilesAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.HundredMiles;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		UserStats stats = setupInfo.User.Stats;
		// Compares metres against 100 × 1609.34, about 160,934 m of lifetime distance.
		if(stats.distanceRaced >= (float)(100.0 * 1609.34))
		{			
			Unlock();	
		}
	}	
}
