/// <summary>
/// Game actions a key or button can be bound to; Count gives their number.
/// </summary>
public enum KeyButtonActions
{
	Accel = 0,
	Brake,	
	Left,
	Right,
	HandBrake,
	Boost,
	TriggerPowerUp,
	Respawn,
    LookBehind,

    Count
}
