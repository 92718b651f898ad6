/*
 * Ordered steps of the in-race tutorial, from Welcome to GoodBye, then Count.
 */
using UnityEngine;

public enum InGameTutorialState
{
	Welcome,
	ThrottleBrake,
	Steer,
	Drift,
	Drift2,
	DriftTypeSelection,
	BoostBar,
	Boost,
	PowerUpsAcquire,
	PowerUpsInfo,
	PowerUpsUse,
	GoodBye,
	
	Count
}
