/// <summary>
/// Wheel indices 0 to 3, front pair first, left before right.
/// </summary>
public enum WheelIndex
{
	FrontLeft,
	FrontRight,
	RearLeft,
	RearRight
}
