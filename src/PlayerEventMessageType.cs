/*
 * Kinds of per-player network event, from regular updates to the finish acknowledgement.
 */
using UnityEngine;

public enum PlayerEventMessageType
{
	PlayerUpdate = 0,
	
	PlayerAcquiresPowerUp,
	PlayerRespawned,
	PlayerUsedBoost,
	PlayerUsedPowerUp,
	PlayerFinishedRace,
	
	PlayerFinishedAck,
	
	Count
}
