/*
 * When the player returns to the menu after a race, unlocks once the setup's CareerEpisode value
 * is 4 or higher, and skips the check once already unlocked.
 */
using UnityEngine;

public class Episode5Achievement : BaseAchievement
{
	public Episode5Achievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Episode5;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.CareerEpisode >= 4)
		{			
			Unlock();	
		}
	}
}
