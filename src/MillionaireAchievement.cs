/*
 * Adds the money held to totalMoneySpent, so spending does not set progress back. It unlocks on
 * return to the menu once the sum reaches 500000, for example 300000 held plus 200000 spent.
 */
using UnityEngine;

public class MillionaireAchievement : BaseAchievement
{
	public MillionaireAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Millionaire;		
		}
	}
	
	public override void OnBackToMenuAfterRace(GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		UserInfo userInfo = setupInfo.User;
		UserStats stats = userInfo.Stats;
		if(userInfo.CareerProgress.MainCurrency + stats.totalMoneySpent >= 500000)
		{			
			Unlock();	
		}
	}	
}
