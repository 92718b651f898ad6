/*
 * When the player returns to the menu after a race, unlocks once the user's powerUpsUsed stat
 * reaches NumPowerUpsToGrantAchievement, a public constant set to 100.
 */
using UnityEngine;

public class ThisIsWarAchievement : BaseAchievement
{
	public const int NumPowerUpsToGrantAchievement = 100;
	
	public ThisIsWarAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.ThisIsWar;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.User.Stats.powerUpsUsed >= NumPowerUpsToGrantAchievement)
		{
			Unlock();
		}
	}
}
