/*
 * When a game finishes, unlocks only if the event ended with EventFinished, FinishingPositions[0]
 * is 0, the race type is Race, the game is not the tutorial, and the results record exactly zero
 * distance drifted.
 */
using UnityEngine;

public class SteadyDriverAchievement : BaseAchievement
{
	public SteadyDriverAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.SteadyDriver;		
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
		   && setupInfo.GameType != GameType.Tutorial
		   && setupInfo.Results.RaceStats.distanceDrifted == 0.0f)
		{			
			Unlock();	
		}
	}
}
