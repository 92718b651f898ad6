/// <summary>
/// Lists the AI driver personalities, with Count giving their number.
/// </summary>
public enum AICharacterType
{
    Aggressive = 0,
    Passive,

    Count
}
