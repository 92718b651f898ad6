/*
 * Defines a race's lifecycle states and the race formats, each enum closed by a Count entry.
 */
using UnityEngine;

public enum RaceState
{
    Playing = 0,
    WaitingToStart,
    CountDown,
    Finished,
    WaitingOnlinePlayersToFinish,
	InTutorialScreen,

    Count
}
public enum RaceType
{
    Race = 0,
    Elimination,
    TimeTrial,
	Evade,
	TimeAttack,
    StatsGathering,

    Count
}
