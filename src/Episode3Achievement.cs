/*
 * When the player returns to the menu after a race, unlocks once the setup's CareerEpisode value
 * is 2 or higher, and skips the check once already unlocked.
 */
using UnityEngine;

public class Episode3Achievement : BaseAchievement
{
	public Episode3Achievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Episode3;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.CareerEpisode >= 2)
		{			
			Unlock();	
		}
	}
}
