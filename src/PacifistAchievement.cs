/*
 * When a game finishes, unlocks if the race manager's own RaceType is Race, the local player is
 * first in PlayersSortedByPos, and that player's stats exist and show zero power-ups used.
 */
using UnityEngine;

public class PacifistAchievement : BaseAchievement
{
	public PacifistAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Pacifist;		
		}
	}
	
	public override void OnGameFinished(RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		LogicPlayer localPlayer = raceManager.GetLocalPlayer();
		if(raceManager.RaceType == RaceType.Race && raceManager.PlayersSortedByPos[0] == localPlayer && localPlayer.Stats != null &&localPlayer.Stats.powerUpsUsed == 0)
		{			
			Unlock();	
		}
	}	
}
