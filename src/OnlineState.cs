/// <summary>
/// Matchmaking states, from not online through searching, entering or creating, to being inside a
/// lobby.
/// </summary>
public enum OnlineState
{
	NotOnline = 0,

	SearchingLobbies,
	EnteringLobby,
	CreatingLobby,
	InsideLobby,
	
	Count
}
