/*
 * Contract for every power-up: its type, a used flag, reset, normal or forced triggering, and a
 * per-frame update.
 */
using UnityEngine;

public interface IPowerUp
{
	PowerUpType Type { get; }
	bool Used { get; }
	
	void Reset();
	bool TriggerPowerUp(LogicPlayer player);
	bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target);
	void Update();
}
