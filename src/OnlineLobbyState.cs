/// <summary>
/// Values are implicit, so inserting a state shifts every later value by one.
/// </summary>
public enum OnlineLobbyState
{
	SelectingNewTrack = 0,
	AcceptingNewPlayers,
	FinalCountdown,
	SynchingPlayers,
	LaunchingGame,
	WaitingForPlayersToFinishLoading,
	SynchingRace,
	
	Playing,
	WaitingForPlayersToFinishRace,	// One of the players has finished the race, wait for parsing of all his events (waiting for ack)
		
	Finished,
	
	PlayerNotInRace,
	
	Count
}
