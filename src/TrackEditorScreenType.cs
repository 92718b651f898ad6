/// <summary>
/// Editor screen kinds; Invalid is -1, and Count equals 7, the number of real kinds.
/// </summary>
public enum TrackEditorScreenType
{
	Invalid = -1,
	HUD,
	ConfirmationDialog,
	MessageDialog,
	WaitingDialog,
	TrackInfo,
	FreecamHUD,
	GameHUD,
	Count
}
