/*
 * When a game finishes, unlocks only if the setup's race type is Evade, the local player is first
 * in PlayersSortedByPos, and that player's stats exist and show at least 10 power-ups received.
 */
using UnityEngine;

public class MinesweeperAchievement : BaseAchievement
{
	public MinesweeperAchievement(AchievementsManager manager) : base(manager)
	{
	}
	
	public override AchievementType Type
	{
		get
		{
			return AchievementType.Minesweeper;		
		}
	}
	
	public override void OnGameFinished (RaceManager raceManager, GameSetupInfo setupInfo)
	{
		if(Unlocked)
		{
			return;
		}
		
		LogicPlayer localPlayer = raceManager.GetLocalPlayer();
		RaceStats stats = localPlayer.Stats;
		if(setupInfo.RaceType == RaceType.Evade && raceManager.PlayersSortedByPos[0] == localPlayer && stats != null && stats.powerUpsReceived >= 10)
		{			
			Unlock();	
		}
	}
}
