using UnityEngine;

/// <summary>
/// Values are explicit, so reordering keeps the numbers. A new type needs the next free number, 11.
/// </summary>
public enum MetricsEventTypes
{
	Invalid = -1,
	
	GameStart = 0,			// Started a game (QuickRace, Career)
	LapFinished = 1,		// Completed a lap
	GameFinished = 2,		// Event finished
	PlayerRespawned = 3,	// Player respawned in game
	
	PowerUpUsed	= 4,		// Use
	PowerUpEffect = 5,		// Events related to the powerup's effect (e.g. boost fill, player hit)
	BoostUsed = 6,			// Boost used

	PowerUpAcquired = 7,	// Acquired a powerup on race
	
	CoinAcquired = 8,		// Acquired a coin on race
	
	CarPurchased = 9,		// Purchased in stores
	UpgradePurchased = 10
}
