/// <summary>
/// Callback signature that passes the Gearbox raising the notification.
/// </summary>
public delegate void GearboxDelegate(Gearbox gearbox);
