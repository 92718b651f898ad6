/// <summary>
/// Callback signature telling whether saving a track file succeeded.
/// </summary>
public delegate void SaveTrackFileDelegate(bool success);
