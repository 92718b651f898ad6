/*
 * When the player returns to the menu after a race, unlocks once the setup's CareerEpisode value
 * is 6 or higher, and skips the check once already unlocked.
 */
using UnityEngine;

public class Episode7Achievement : BaseAchievement
{
	public Episode7Achievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Episode7;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.CareerEpisode >= 6)
		{			
			Unlock();	
		}
	}
}
