/*
 * Yes/no dialog screen that shows a localized message and passes each button click to the UI
 * manager's OnYes or OnNo.
 */
using UnityEngine;

public class TEConfirmationDialogScreen : TrackEditorBaseScreen
{
    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.ConfirmationDialog; } }

    public UIButton         yesButton;
    public UIButton         noButton;
    public UILabel          msgLabel;

    
    void Start()
    {
        Init();

        UIEventListener.Get(yesButton.gameObject).onClick += YesButtonClick;
        UIEventListener.Get(noButton.gameObject).onClick += NoButtonClick;
    }

    public void SetMessage(string localizedMsg)
    {
        msgLabel.text = localizedMsg;
        // Asks NGUI to refresh the label after its text is replaced.
        msgLabel.MarkAsChanged();
    }

    public void YesButtonClick(GameObject go)
    {
        uiManager.OnYes();
    }
    
    public void NoButtonClick(GameObject go)
    {
        uiManager.OnNo();
    }

}
