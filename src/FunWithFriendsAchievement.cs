/*
 * When a game finishes, unlocks if more than one local human player took part or the game was
 * online, whatever the result.
 */
using UnityEngine;

public class FunWithFriendsAchievement : BaseAchievement
{
	public FunWithFriendsAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.FunWithFriends;		
		}
	}
	
	public override void OnGameFinished (RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		if(setupInfo.NumLocalHumanPlayers > 1 || setupInfo.GameType == GameType.Online)
		{			
			Unlock();	
		}
	}
}
