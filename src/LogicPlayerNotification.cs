/// <summary>
/// Callback signature that passes the LogicPlayer an event concerns.
/// </summary>
public delegate void LogicPlayerNotification(LogicPlayer player);
