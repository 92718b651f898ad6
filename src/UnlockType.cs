/// <summary>
/// Three unlockable categories, from 0 to 2; Count equals 3.
/// </summary>
public enum UnlockType
{
	Track,
	Skin,
	VehicleClass,
	Count
}
