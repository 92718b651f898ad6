/*
 * Unlocks on the first screenshot taken. Later screenshots change nothing because the achievement
 * is already unlocked.
 */
using UnityEngine;

public class PhotographerAchievement : BaseAchievement
{
	public PhotographerAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Photographer;		
		}
	}
	
	public override void OnScreenshotTaken ()
	{
		if(!Unlocked)
		{
			Unlock();
		}
	}
}
