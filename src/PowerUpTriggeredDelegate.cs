/// <summary>
/// Callback signature giving the player and the IPowerUp they triggered.
/// </summary>
public delegate void PowerUpTriggeredDelegate(LogicPlayer player, IPowerUp powerUp);
