/*
 * When a game finishes, unlocks if the event ended with EventFinished and FinishingPositions[0] is
 * 0 in a QuickRace or Career game. Other game types, including Online and Tutorial, never count.
 */
using UnityEngine;

public class WinnerAchievement : BaseAchievement
{
	public WinnerAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Winner;		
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
		   && (setupInfo.GameType == GameType.QuickRace || setupInfo.GameType == GameType.Career))
		{			
			Unlock();	
		}
	}
}
