/// <summary>
/// Callback signature giving the OnlineManager and the OnlineState that was cancelled.
/// </summary>
public delegate void OnlineStateCancelledDelegate(OnlineManager manager, OnlineState state);
