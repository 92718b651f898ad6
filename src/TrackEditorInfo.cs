/// <summary>
/// Holds a track's file name, display name and whether it was downloaded.
/// </summary>
public class TrackEditorInfo
{
	public bool isDownloaded = false;
	public string filename = string.Empty;
	public string name = string.Empty;
}
