/*
 * When the player returns to the menu after a race, unlocks once the user's distanceDrifted stat
 * reaches 42195, a marathon's length in metres.
 */
using UnityEngine;

public class MarathonDrifterAchievement : BaseAchievement
{
	public MarathonDrifterAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.MarathonDrifter;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		UserStats stats = setupInfo.User.Stats;
		if(stats.distanceDrifted >= 42195f)
		{			
			Unlock();	
		}
	}	
}
