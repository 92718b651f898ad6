/// <summary>
/// Why a car respawns; every value is given explicitly, from None (0) to Replay (7).
/// </summary>
public enum RespawnReason
{
    // DON'T CHANGE THE ORDER !!

    None = 0,
    UpsideDown = 1,
    OutsideTrack = 2,
    LookingBackwards = 3,
    CarStuck = 4,
    CarCrashedAndStuck = 5,
    Online = 6,
	Replay = 7,
	
	Count
}
