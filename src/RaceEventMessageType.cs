using UnityEngine;

public enum RaceEventMessageType
{
	/// <summary>
	/// Values are implicit from 0, so inserting a type renumbers every later one.
	/// </summary>
	PickUpSpawned = 0,
	
	// When the current race traverses an update interval it will send an update with all available relevant gameplay data to everyone else
	RaceUpdate,
	
	RaceFinished,
	
	Count
}
