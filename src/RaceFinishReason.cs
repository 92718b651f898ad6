/// <summary>
/// Why a race ended; Invalid is -1, and Count equals the three real reasons.
/// </summary>
public enum RaceFinishReason
{
	Invalid = -1,
	
	EventFinished = 0,
	QuitThroughMenu,
	BackFromEditor,

	Count
}
