using UnityEngine;

/// <summary>
/// Owns the track editor screens: one is active at a time, and a change waits until the active
/// screen reports itself inactive before the swap happens in Update.
/// </summary>
public class TrackEditorUIManager : MonoBehaviour {
	
    TrackEditorLogic trackEditorLogic;
	
    TrackEditorBaseScreen[] screens;
    TrackEditorBaseScreen activeScreen;
    TrackEditorBaseScreen nextScreen;
    
	TEConfirmationDialogScreen confirmationDialog;
	TEMessageDialogScreen messageDialog;
	TEWaitingDialogScreen waitingDialog;
	
	DialogDelegate okDelegate;
	DialogDelegate yesDelegate;
	DialogDelegate noDelegate;
	DialogDelegate timeOutDelegate;
	
    public TrackEditorLogic Logic { get { return trackEditorLogic; } }
    
    void Start() {
        // Inactive children are included because every screen is switched off here before the
        // first one is shown.
        screens = GetComponentsInChildren<TrackEditorBaseScreen>(true);
        trackEditorLogic = FindObjectOfType(typeof(TrackEditorLogic)) as TrackEditorLogic;
        DebugUtils.Assert(screens != null && screens.Length > 0, "The Menu Manager needs to be located in an object that's parent to all the screens!");

        // deactivate all screens
        for (int screenNum = 0; screenNum < screens.Length; ++screenNum) {
            screens[screenNum].gameObject.SetActive(false);
        }
        
        // initial screen
        ChangeScreen(TrackEditorScreenType.HUD);
		
		// populate dialogs
		confirmationDialog = GetScreen(TrackEditorScreenType.ConfirmationDialog) as TEConfirmationDialogScreen;
		messageDialog = GetScreen(TrackEditorScreenType.MessageDialog) as TEMessageDialogScreen;
		waitingDialog = GetScreen(TrackEditorScreenType.WaitingDialog) as TEWaitingDialogScreen;
    }
    
    // Update is called once per frame
    void Update () {
        // this flag can be set by a screen if it desires to automatically return to a default screen at the end of its life
        if (activeScreen != null && !activeScreen.Active) {
            // A screen that was asked to deactivate finishes its own closing and then sets Active
            // to false; only then is the pending nextScreen shown.
            SwapScreens();
        }
    }
    
    // ------------------------------------------------------------------
    // Summary:
    //  Set a new active screen for the Menu Manager
    // ------------------------------------------------------------------
    public void ChangeScreen(TrackEditorScreenType newScreen) {
        nextScreen = GetScreen(newScreen);
        // Asking for the screen that is already active does nothing, so repeated requests never
        // restart it.
        if (nextScreen == activeScreen) {
            return;
        }
        
        // deactivate the active screen to proceed with swapping (if we have pending changes)
        if (activeScreen != null) {
            // The swap is deferred: Update performs it once this screen's Active flag turns false.
            activeScreen.DeactivateScreen();
        }
        
        // if there's no active screen, swap right away
        if (activeScreen == null) {
            SwapScreens();
        }
    }
    
    // ------------------------------------------------------------------
    // Summary:
    //  Return the screen class of the screen with the specified type
    // ------------------------------------------------------------------
    public TrackEditorBaseScreen GetScreen(TrackEditorScreenType type) {
        foreach (TrackEditorBaseScreen screen in screens) {
            if (screen.ScreenType == type) {
                return screen;
            }
        }
        return null;
    }

    // ------------------------------------------------------------------
    // Summary:
    //  Actually swap screens
    // ------------------------------------------------------------------
    void SwapScreens() {
        // deactivate current screen, if we have one
        if (activeScreen != null) {
            activeScreen.gameObject.SetActive(false);
        }
        
        // swap screens
        trackEditorLogic.SetDefaultMode();
        // The waiting dialog is not counted as a dialog window here, so showing it leaves the
        // editor state as it was after SetDefaultMode.
        if (nextScreen != null && IsDialogWindow(nextScreen.ScreenType))  {
            trackEditorLogic.State = TrackEditorState.InDialogWnd;
        } else if (nextScreen != null && nextScreen.ScreenType == TrackEditorScreenType.HUD) {
            trackEditorLogic.State = TrackEditorState.EditorMode;
        }
        activeScreen = nextScreen;
        nextScreen = null;
        
        // activate the new screen, if we have one
        if (activeScreen != null) {
            // Order matters: the screen is set up before its object is enabled, and PostActivation
            // runs only once it is active.
            activeScreen.ActivateScreen();
            activeScreen.gameObject.SetActive(true);
            activeScreen.PostActivation();
        }
    }
    
    public void ExitToMenu() {
        trackEditorLogic.GoBackToMenu();
    }
	
	/// <summary>
	/// A null callback falls back to DefaultCallback, which returns to the HUD, so the dialog
	/// always has a handler to close it.
	/// </summary>
	public void ShowMessageDialog(string localizedMsg, DialogDelegate okCallback) {
		if (okCallback != null) {
			okDelegate = okCallback;
		} else {
			okDelegate = DefaultCallback;
		}
		ChangeScreen(TrackEditorScreenType.MessageDialog);
		// The message is set after ChangeScreen; when another screen is active, the dialog is not
		// shown until a later frame, but its text is already in place.
		messageDialog.SetMessage(localizedMsg);
	}
	
	public void ShowConfirmationDialog(string localizedMsg, DialogDelegate yesCallback, DialogDelegate noCallback) {
		if (yesCallback != null) {
			yesDelegate = yesCallback;
		} else {
			yesDelegate = DefaultCallback;
		}
		if (noCallback != null) {
			noDelegate = noCallback;
		} else {
			noDelegate = DefaultCallback;
		}
		
		ChangeScreen(TrackEditorScreenType.ConfirmationDialog);
		confirmationDialog.SetMessage(localizedMsg);
	}
	
	public void ShowWaitingDialog(string localizedMsg, float timeOut, DialogDelegate timeoutCallback) {
		if (timeoutCallback != null) {
			timeOutDelegate = timeoutCallback;
		} else {
			timeOutDelegate = DefaultCallback;
		}
        ChangeScreen(TrackEditorScreenType.WaitingDialog);
        waitingDialog.SetMessage(localizedMsg, timeOut);
	}
	
	/// <summary>
	/// Each callback is cleared when it runs, so a second OK without a new ShowMessageDialog only
	/// triggers the assert.
	/// </summary>
	internal void OnOK() {
		DebugUtils.Assert(okDelegate != null, "Error! Receiving the 'ok' message but we have no delegate to handle it!");
		DialogDelegate callback = okDelegate;
		okDelegate = null;
		if (callback != null) {
			callback();
		}
	}
	
	internal void OnYes() {
		DebugUtils.Assert(yesDelegate != null, "Error! Receiving the 'yes' message but we have no delegate to handle it!");
		if (yesDelegate != null) {
			yesDelegate();
		}
		yesDelegate = null;
	}
	
	internal void OnNo() {
		DebugUtils.Assert(noDelegate != null, "Error! Receiving the 'no' message but we have no delegate to handle it!");
		if (noDelegate != null) {
			noDelegate();
		}
		noDelegate = null;
	}
	
	internal void OnWaitingTimeOut() {
		DebugUtils.Assert(timeOutDelegate != null, "Error! Receiving the 'no' message but we have no delegate to handle it!");
		if (timeOutDelegate != null) {
			timeOutDelegate();
		}
		timeOutDelegate = null;
	}
	
	/// <summary>
	/// TrackInfo counts as a dialog so the editor is put in InDialogWnd while it is open.
	/// </summary>
	bool IsDialogWindow(TrackEditorScreenType screenType) {
		bool dlg = ((screenType == TrackEditorScreenType.ConfirmationDialog) || 
					(screenType == TrackEditorScreenType.MessageDialog) ||
					(screenType == TrackEditorScreenType.TrackInfo));
		return dlg;
	}
	
	public void DefaultCallback() {
		ChangeScreen(TrackEditorScreenType.HUD);
	}
	
}
