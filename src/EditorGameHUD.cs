/*
 * Runs the race HUD in a reduced form for the track editor. Each time it is enabled it resets a
 * timer and hides the message, position, lap and power-up camera widgets from HUD; each frame it
 * refreshes the boost bar, power-up icon and elapsed time.
 */
using UnityEngine;

public class EditorGameHUD : HUD {
    #region public members
    public UISprite posBgSprite;
    public UISprite lapBgSprite;
    public UISprite powerUpCamSprite;
    public UILabel exitMessageLabel;
    #endregion
    
    #region unity methods
    void Update() {
        UpdateBoostBar();
        UpdatePowerUpIcon();
        UpdateEditorTime();
    }
    #endregion
    
    #region private members
    private float time;
    #endregion
    
    #region private methods

    private void OnEnable() {
        time = 0f;
        messageLabel.gameObject.SetActive(false);
        posWidget.gameObject.SetActive(false);
        posBgSprite.gameObject.SetActive(false);
        lapWidget.gameObject.SetActive(false);
        lapBgSprite.gameObject.SetActive(false);
        powerUpCamSprite.gameObject.SetActive(false);
        
    }
    
    private void UpdateEditorTime() {
        // Time builds up only while this component updates, so it restarts from zero on each
        // enable.
        time += Time.deltaTime;
        timeLabel.text = Utils.TimeToString(time);
    }
    #endregion
}
