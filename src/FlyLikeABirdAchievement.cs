/*
 * When the player returns to the menu after a race, reads the user's totalTimeInAir stat and
 * unlocks once it reaches 10 × 60 = 600.
 */
using UnityEngine;

public class FlyLikeABirdAchievement : BaseAchievement
{
	public FlyLikeABirdAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.FlyLikeABird;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		UserStats stats = setupInfo.User.Stats;
		if(stats.totalTimeInAir >= 10f*60f)
		{			
			Unlock();	
		}
	}
}
