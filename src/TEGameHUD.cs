/*
 * Game HUD screen that only runs the base initialization.
 */
using UnityEngine;

public class TEGameHUD : TrackEditorBaseScreen
{
    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.GameHUD; } }
    
    void Start()
    {
        Init();
    }
	
}
