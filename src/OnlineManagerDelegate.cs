/// <summary>
/// Callback signature that passes the OnlineManager raising the notification.
/// </summary>
public delegate void OnlineManagerDelegate(OnlineManager manager);
