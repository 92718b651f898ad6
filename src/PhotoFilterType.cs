/// <summary>
/// Filters selectable for photos, with NoFilter as zero and Count last.
/// </summary>
public enum PhotoFilterType
{
	NoFilter = 0,
	NoDoF,
	Pixelize,
	BlackAndWhite,
	
	Count
}
