/*
 * Single-button message dialog that shows a localized message and reports the OK click to the UI
 * manager's OnOK.
 */
using UnityEngine;

public class TEMessageDialogScreen : TrackEditorBaseScreen
{
    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.MessageDialog; } }
    
    public UIButton         okButton;
    public UILabel          msgLabel;

    void Start()
    {
        Init();

        UIEventListener.Get(okButton.gameObject).onClick += OnOk;
    }
    
    public void SetMessage(string localizedMsg)
    {
        msgLabel.text = localizedMsg;
    }

    public void OnOk(GameObject go)
    {
        uiManager.OnOK();
    }

}
