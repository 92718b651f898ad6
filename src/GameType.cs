/// <summary>
/// Lists the game modes; Count follows the five modes, so it equals five.
/// </summary>
public enum GameType
{
	QuickRace = 0,
	Career,
	TrackEditor,
	Tutorial,
	Online,
	
	Count
}
