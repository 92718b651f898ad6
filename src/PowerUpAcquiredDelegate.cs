/// <summary>
/// Handler given the player and the pick-up item it acquired.
/// </summary>
public delegate void PowerUpAcquiredNotification(LogicPlayer player, PickUpItem pickUp);
