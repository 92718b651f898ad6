/// <summary>
/// Two callback signatures for acquiring a power-up, one passing its type and one passing the
/// pickup item.
/// </summary>
public delegate void PowerUpAcquiredDelegate(LogicPlayer player, PowerUpType powerUpType);
public delegate void PowerUpAcquiredNotification(LogicPlayer player, PickUpItem pickUp);
