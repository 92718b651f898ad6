/*
 * Game camera base that checks the local player count before multiplayer setup.
 */
using UnityEngine;

public abstract class BaseGameCamera : BaseCamera
{	
	protected DrawHelper drawHelper;

	public virtual void ConfigureForMultiplePlayers(int numHumanPlayers, int index) {
		if(numHumanPlayers <= 1) {
			return;
		}
		DebugUtils.Assert(numHumanPlayers <= 4, "Can we have more than 4 players!?");
	}
}
