/*
 * When the player returns to the menu after a race, unlocks once the user's longestDrift stat is
 * 500 or more.
 */
using UnityEngine;

public class LongDriftAchievement : BaseAchievement
{
	public LongDriftAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.LongDrift;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		UserStats stats = setupInfo.User.Stats;
		if(stats.longestDrift >= (float)(500.0))
		{			
			Unlock();	
		}
	}	
}
