/// <summary>
/// Seven upgrade kinds, from 0 to 6; Count equals 7.
/// </summary>
public enum UpgradeType
{
	Engine,
	Turbo,
	Tyres,
	Gearbox,
	WeightReduction,
	Brakes,
	Boost,
	Count
}
