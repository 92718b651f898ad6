/// <summary>
/// Vehicle classes C, B, A and S map to 0 to 3; Count equals 4.
/// </summary>
public enum VehicleClass
{
	C,
	B,
	A,
	S,
	Count
}
