/*
 * Track editor HUD. Each toolbar button either calls an action on TrackEditorLogic or asks the UI
 * manager to change screens or show a dialog. It subscribes to the logic's SelectionChangedEvent
 * and enables the start-line button only when the selected object has a TrackNode. Activating the
 * screen shows the objects hierarchy. Deactivating hides the hierarchy and its options panel.
 */
using UnityEngine;

public class EditorUIMainScreen : TrackEditorBaseScreen
{
    public UIButton         saveButton;
    public UIButton         exitButton;
    public UIButton         testDriveButton;
    public UIButton         freecamButton;
    public UIButton         deselectButton;
    public UIButton         duplicateButton;
    public UIButton         deleteButton;
    public UIButton         setStartLineButton;
    public UIButton         swapDirectionsButton;
    public UIButton         infoButton;
    
    public UIButton         zoomPlusButton;
    public UIButton         zoomMinusButton;
    /// <summary>
    /// Passed as is to UpdateCameraDistance by the plus button and negated by the minus button.
    /// </summary>
    public float            zoomStep = 0.2f;

    public EditorObjectsHierarchy   objectsHierarchy;

    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.HUD; } }
    
    private TrackEditorLogic                    trackEditorLogic;
    private float                               inputTimer;
    public float                                minTimeToAcceptButtonInputs = 1;
    
    void Start()
    {
        // Init finds the UI manager, which the screen-changing handlers rely on.
        Init();

        trackEditorLogic = FindObjectOfType(typeof(TrackEditorLogic)) as TrackEditorLogic;
        DebugUtils.Assert(trackEditorLogic != null, "We need the track editor logic object in the editor scenes!");
        trackEditorLogic.SelectionChangedEvent += OnSelectionChanged;

        UIEventListener.Get(saveButton.gameObject).onClick += OnSave;
		UIEventListener.Get(exitButton.gameObject).onClick += OnExit;
		UIEventListener.Get(testDriveButton.gameObject).onClick += OnTestDrive;
		UIEventListener.Get(freecamButton.gameObject).onClick += OnFreecam;
		UIEventListener.Get(deselectButton.gameObject).onClick += OnDeselect;
		UIEventListener.Get(duplicateButton.gameObject).onClick += OnDuplicate;
		UIEventListener.Get(deleteButton.gameObject).onClick += OnDelete;
        UIEventListener.Get(setStartLineButton.gameObject).onClick += OnSetStartLine;
		UIEventListener.Get(swapDirectionsButton.gameObject).onClick += OnSwapDirections;
		UIEventListener.Get(infoButton.gameObject).onClick += OnTrackInfo;

        UIEventListener.Get(zoomPlusButton.gameObject).onClick += OnZoomPlus;
        UIEventListener.Get(zoomMinusButton.gameObject).onClick += OnZoomMinus;

        fadeInTime = 0;
        fadeOutTime = 0;
    }

    public override void ActivateScreen()
    {
        base.ActivateScreen();

        objectsHierarchy.gameObject.SetActive(true);
        // Disabled on each activation until a selection event reports a selected node.
        setStartLineButton.isEnabled = false;
        
        // Reset to 0 each time the screen is activated.
        inputTimer = 0;
    }

    public override void DeactivateScreen()
    {
        base.DeactivateScreen();

        objectsHierarchy.gameObject.SetActive(false);
        // The options panel is closed too, and ActivateScreen does not reopen it, so it is hidden
        // the next time the HUD appears.
        objectsHierarchy.optionsPanel.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Left empty: this screen reacts only to button clicks.
    /// </summary>
    protected override void UpdateInputs()
    {
    }
    

	public void OnTrackInfo(GameObject obj)
	{
		uiManager.ChangeScreen(TrackEditorScreenType.TrackInfo);
	}

	public void OnSave(GameObject obj)
	{
        TrackEditorInfo info = GameSetupInfo.Instance.TrackInfo;
        // A non-empty stored filename saves at once with no completion callback; a null or empty
        // one sends the user to the TrackInfo screen to name the track first.
        if (info.filename != null && info.filename.Length > 0)
        {// Save directly
            trackEditorLogic.SaveToFile(info.filename, null);
        } else {
			uiManager.ChangeScreen(TrackEditorScreenType.TrackInfo);
        }
	}

	public void OnExit(GameObject obj)
	{
		string msg = Localization.instance.Get("Confirm_Exit_TrackEditor_Msg");
		// OnExitConfirmed runs only on confirmation; the decline callback is null.
		uiManager.ShowConfirmationDialog(msg, OnExitConfirmed, null);
	}

	public void OnTestDrive(GameObject obj)
	{
        trackEditorLogic.SetTestDriveMode();
	}

	public void OnFreecam(GameObject obj)
	{
		trackEditorLogic.SetFreecamMode();
	}

	public void OnDeselect(GameObject obj)
	{
        trackEditorLogic.SetDefaultMode();
	}

	public void OnDuplicate(GameObject obj)
	{
        trackEditorLogic.DuplicateSelectedObject();
	}

	public void OnDelete(GameObject obj)
	{
        trackEditorLogic.DeleteSelectedObject();
    }

    public void OnSetStartLine(GameObject obj)
    {
        trackEditorLogic.SetStartLine();
    }

    public void OnSwapDirections(GameObject obj)
    {
        trackEditorLogic.SwapDirections();
    }

    public void OnExitConfirmed()
    {
        uiManager.ExitToMenu();
    }

    #region TrackEditorLogic callbacks

    public void OnSelectionChanged(TrackEditorLogic logic)
    {
        // True only when something is selected and it carries a TrackNode component.
        bool nodeSelected = logic.SelectedObj != null && logic.SelectedObj.GetComponent<TrackNode>() != null;
        setStartLineButton.isEnabled = nodeSelected;
    }

    #endregion

    public void OnZoomPlus(GameObject obj)
    {
        trackEditorLogic.UpdateCameraDistance(zoomStep);
    }

    public void OnZoomMinus(GameObject obj)
    {
        trackEditorLogic.UpdateCameraDistance(-zoomStep);
    }
}
