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
		
		// The comparison is strict, so 101 power-ups used is the first total that unlocks.
		if(setupInfo.User.Stats.powerUpsUsed > NumPowerUpsToGrantAchievement)
		{
			Unlock();
		}
	}
}
