/// <summary>
/// Four track editor states, from 0 to 3; Count equals 4.
/// </summary>
public enum TrackEditorState
{
	EditorMode,
	InDialogWnd,
	TestDriveMode,
	FreecamMode,
	Count
}
