/*
 * When a game finishes, unlocks only if the event ended with EventFinished, FinishingPositions[0]
 * is 0, the race type is Race, and the local player's FinishedRaceBoostingAndDrifting flag is set.
 */
using UnityEngine;

public class WinLikeABossAchievement : BaseAchievement
{
	public WinLikeABossAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.WinLikeABoss;		
		}
	}
	
	public override void OnGameFinished (RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.Results.FinishReason == RaceFinishReason.EventFinished
		   && setupInfo.Results.FinishingPositions[0] == 0
		   && setupInfo.RaceType == RaceType.Race
		   && raceManager.GetLocalPlayer().FinishedRaceBoostingAndDrifting)
		{			
			Unlock();	
		}
	}
}
