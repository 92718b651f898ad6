/// <summary>
/// Identifies each unlockable achievement by index from zero; Count comes last, so its value equals
/// the number of achievements.
/// </summary>
public enum AchievementType
{
	Tutorial = 0,
	Winner,
	Episode3,
	Episode5,
	Episode7,
	Champion,
	Completist,
	Collector,
	FunWithFriends,
	HundredMiles,
	LongDrift,
	MarathonDrifter,
	WinLikeABoss,
	SteadyDriver,
	Millionaire,
	ObsessiveCollector,
	Pacifist,
	ThisIsWar,
	Booster,
	FlyLikeABird,
	Minesweeper,
	Dodger,
	GoldDigger,
	Photographer,
	FullyUpgraded,
	Architect,
	NewHorizons,
	
    Count
}
