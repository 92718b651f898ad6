/// <summary>
/// Who controls a player: a human, the AI or the network; Count comes last.
/// </summary>
public enum PlayerType
{
	Human = 0,
	AI,
	Online,
	
	Count
}
