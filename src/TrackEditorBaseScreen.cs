/*
 * Base for track editor screens: each reports its ScreenType, and Init also finds the scene's
 * TrackEditorUIManager for subclasses to use.
 */
using UnityEngine;

public abstract class TrackEditorBaseScreen : BaseScreen
{
    public abstract TrackEditorScreenType ScreenType { get; }
    
    protected TrackEditorUIManager      uiManager;
    
    protected override void Init()
    {
        base.Init();
        
        uiManager = FindObjectOfType(typeof(TrackEditorUIManager)) as TrackEditorUIManager;
        DebugUtils.Assert(uiManager != null, "The UI Manager couldn't be found in the scene!");
    }
}
