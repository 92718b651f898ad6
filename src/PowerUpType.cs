/// <summary>
/// Power-up kinds; Invalid is -1, so the seven real ones run from 0 to 6 and Count is 7.
/// </summary>
public enum PowerUpType
{
    Invalid = -1,

    BoostFill = 0,
    OilSpill,
    GlueSpill,
    Mine,
    Trap,
    Missile,
    Ball8,

    Count
}
