/*
 * Quick race difficulty levels from Easy (0) to Hard (2), then Count.
 */
using UnityEngine;

public enum QuickRaceDifficulty
{
	Easy = 0,
	Medium,
	Hard,
	
	Count
}
