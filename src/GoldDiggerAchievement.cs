/*
 * When a game finishes, unlocks if the user's coinsCollected stat is at least 100. The race result
 * itself is not checked.
 */
using UnityEngine;

public class GoldDiggerAchievement : BaseAchievement
{
	public GoldDiggerAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.GoldDigger;		
		}
	}
	
	public override void OnGameFinished (RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		UserStats stats = setupInfo.User.Stats;
		if(stats.coinsCollected >= 100)
		{			
			Unlock();	
		}
	}
}
