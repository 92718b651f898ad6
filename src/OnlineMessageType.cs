/// <summary>
/// Kinds of network message, from game setup through loading and race events to the finish.
/// </summary>
public enum OnlineMessageType
{
	InitialGameSetupInfo = 0,
	ClientCarConfig,
	ClientCarConfigReceived,
	FinalGameSetupInfo,
	FinishedLoading,
	PreRaceSynching,
	RaceStart,
	RaceEvent,
	PlayerEvent,
	RaceFinished,
	
	Count
}
