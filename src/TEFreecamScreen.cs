/*
 * Free-camera HUD. Its screenshot button, or releasing the Y input, asks the editor logic for a
 * thumbnail screenshot.
 */
using UnityEngine;

public class TEFreecamScreen : TrackEditorBaseScreen
{
    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.FreecamHUD; } }
    
    public UIKeyButton takeScreenshotButton;
    public UILabel messageLabel;
    
    void Start()
    {
        Init();
        UIEventListener.Get(takeScreenshotButton.gameObject).onClick += OnTakeScreenshot;
    }

    /// <summary>
    /// Last frame's Y state: a screenshot fires on the frame Y goes from pressed to released, once
    /// per press.
    /// </summary>
    private bool isYPressed = false;
    
    protected override void UpdateScreenInputs()
    {
        if (isYPressed && !inputs.yPressed)
        {
            OnTakeScreenshot(null);
        }

        isYPressed = inputs.yPressed;
    }
    
    public void OnExitFreecamMode(GameObject obj)
    {
        uiManager.Logic.SetEditorMode();
    }
    
    public void OnTakeScreenshot(GameObject obj)
    {
        uiManager.Logic.TakeThumbnailScreenshot();
    }
    
}
