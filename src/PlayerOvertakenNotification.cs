/// <summary>
/// Callback signature naming the player who overtook and the player overtaken.
/// </summary>
public delegate void PlayerOvertakenNotification(LogicPlayer player, LogicPlayer overtakenPlayer);
