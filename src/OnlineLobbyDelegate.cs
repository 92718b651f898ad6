/// <summary>
/// Callback signature that passes the OnlineLobby raising the notification.
/// </summary>
public delegate void OnlineLobbyDelegate(OnlineLobby lobby);
