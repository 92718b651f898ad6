/*
 * As a race starts, unlocks if the setup's track is marked as downloaded, and skips the check once
 * already unlocked.
 */
using UnityEngine;

public class NewHorizonsAchievement : BaseAchievement
{
	public NewHorizonsAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.NewHorizons;		
		}
	}
	
	public override void OnGameStart(RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.TrackInfo.isDownloaded)
		{
			Unlock();
		}
	}
	
}
