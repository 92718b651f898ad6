/*
 * Waiting dialog whose Update fades, reads inputs while not fading out, and counts down a timeout
 * set by SetMessage.
 */
using UnityEngine;

public class TEWaitingDialogScreen : TrackEditorBaseScreen
{
    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.WaitingDialog; } }
    
    public UILabel          msgLabel;

    private float           timer = 0;
    
    void Start()
    {
        Init();
    }

    void Update()
    {
        UpdateFading();
        if (!fadingOut)
        {
            UpdateInputs();
        }

        // Check for timeouts
        timer -= Time.deltaTime;
        // The timer starts at 0, so if the screen updates before SetMessage is called, it times
        // out on its first frame.
        if (timer <= 0)
        {
            uiManager.OnWaitingTimeOut();
        }
    }

    public void SetMessage(string localizedMsg, float timeOut)
    {
        msgLabel.text = localizedMsg;
        timer = timeOut;
    }
}
