/// <summary>
/// Callback signature handing over the UICarConfigControl that raised the notification.
/// </summary>
public delegate void CarConfigControlDelegate(UICarConfigControl control);
