/*
 * When a game finishes, unlocks if its game type is Tutorial, however the game ended or wherever
 * the player placed.
 */
using UnityEngine;

public class TutorialAchievement : BaseAchievement
{
	public TutorialAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Tutorial;		
		}
	}
	
	public override void OnGameFinished (RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.GameType == GameType.Tutorial)
		{			
			Unlock();	
		}
	}	
}
