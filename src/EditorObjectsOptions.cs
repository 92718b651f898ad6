/*
 * Builds and runs the editor's object options panel. Start clones a sample button once per ambient
 * and once per object type, stacking the clones vertically, with localized labels. Clicking a
 * button writes the new index into the shared EditorObjectsHierarchy, clears its selected object,
 * resets the creation model in TrackEditorLogic and asks the hierarchy to re-sort its buttons. The
 * background button swaps in the background prefab found for the current ambient. The click
 * handlers index arrays that Start creates, so Start must run before any click.
 */
using UnityEngine;

public class EditorObjectsOptions : MonoBehaviour
{
    public EditorObjectsHierarchy	objsHierarchy;
	public UIButton					ambientSampleButton;
	public UIButton					objTypeSampleButton;
    public UIButton                 changeBackgroundButton;
    public UIButton                 closeButton;

	/// <summary>
	/// Clone i is placed i times this distance below the sample in local units; with the default
	/// 25, the fourth button (i = 3) sits 75 units lower.
	/// </summary>
	public float		yDistBetweenButtons = 25;
	public Color 		selectedColor = Color.black;
	public Color		deselectedColor = Color.gray;
    
	/// <summary>
	/// Background sprite names swapped onto the old and new button when the selection moves; each
	/// group uses its own active sprite.
	/// </summary>
	public string		notSelectedButtonBgSpriteName = "transparentButton_bg";
	public string		selectedAmbientButtonBgSpriteName = "ambient_active";
	public string		selectedObjTypeButtonBgSpriteName = "obType_active";
    
    private EditorObjectsDataBase   objectsDB;
    private TrackEditorLogic        trackEditorLogic;

	private int			uiLayer;

    private UIButton[]  ambientButtons;
    private UIButton[]  objTypeButtons;
    
    void Start()
    {
        // Both components are located by type in the scene, but only the database is asserted.
        objectsDB = FindObjectOfType(typeof(EditorObjectsDataBase)) as EditorObjectsDataBase;
        trackEditorLogic = FindObjectOfType(typeof(TrackEditorLogic)) as TrackEditorLogic;
        DebugUtils.Assert(objectsDB != null, "Unable to find the editor objects database! We " +
            "need this component to run the editor");

        uiLayer = LayerMask.NameToLayer("UI");
        
        // These must come first: the sprite calls and listener loops below index arrays that only
        // these methods create.
        PopulateAmbiencesButtons();
        PopulateObjTypeButtons();
        
        // Index 0 of each group gets the active background sprite, whatever index the hierarchy
        // holds.
        SetButtonBackgroundSprite(ambientButtons[0], selectedAmbientButtonBgSpriteName);
        SetButtonBackgroundSprite(objTypeButtons[0], selectedObjTypeButtonBgSpriteName);

        for (int i = 0; i < ambientButtons.Length; ++i)
        {
            UIEventListener.Get(ambientButtons[i].gameObject).onClick += OnAmbientSelected;
        }
        
        for (int i = 0; i < objTypeButtons.Length; ++i)
        {
            UIEventListener.Get(objTypeButtons[i].gameObject).onClick += OnObjectTypeSelected;
        }
        
        UIEventListener.Get(changeBackgroundButton.gameObject).onClick += OnChangeBackground;
        UIEventListener.Get(closeButton.gameObject).onClick += OnCloseDialog;
    }

    /// <summary>
    /// The sample button becomes slot 0, so N ambients yield N-1 clones; with zero ambients the
    /// write to slot 0 throws. The null check means a later call skips creation and only re-applies
    /// the selected colour.
    /// </summary>
    private void PopulateAmbiencesButtons()
	{
		int numAmbients = objectsDB.GetNumAmbients();
        if (ambientButtons == null)
        {
            ambientButtons = new UIButton[numAmbients];
            ambientButtons[0] = ambientSampleButton;
            for (int i = 1; i < numAmbients; ++i)
            {
                GameObject ambientButtonObj = Instantiate(ambientSampleButton.gameObject) as GameObject;
                // Parenting first makes the local position and scale below relative to the same
                // parent as the sample.
                ambientButtonObj.transform.parent = ambientSampleButton.transform.parent;
                ambientButtonObj.transform.localPosition = ambientSampleButton.transform.localPosition +
                    new Vector3(0, -(i*yDistBetweenButtons), 0);
                ambientButtonObj.transform.localScale = ambientSampleButton.transform.localScale;
                // Clones are named AmbientButton1, AmbientButton2 and so on, while the sample
                // keeps its own name.
                ambientButtonObj.name = "AmbientButton"+i;
                ambientButtons[i] = ambientButtonObj.GetComponent<UIButton>();
            }

            for (int i = 0; i < numAmbients; ++i)
            {
                // The ambient's name serves as the localization key for its label.
                string ambientName = objectsDB.GetAmbient(i).name;
                string locName = Localization.instance.Get(ambientName);
                UILabel label = ambientButtons[i].GetComponentInChildren<UILabel>();
                // Buttons without a label keep their text; the rest start in the deselected
                // colour.
                if (label != null)
                {
                    label.text = locName;
                    label.color = deselectedColor;
                }
            }
        }

        // Runs on every call and colours the button at the hierarchy's current ambient index.
        UILabel selLabel = ambientButtons[objsHierarchy.ambientSelected].GetComponentInChildren<UILabel>();
        selLabel.color = selectedColor;

	}

	private void PopulateObjTypeButtons()
	{
        // Fixed at four: index i is cast to ObjectType, so the buttons cover enum values 0 to 3.
        int numTypes = 4;
        if (objTypeButtons == null)
        {
            objTypeButtons = new UIButton[numTypes];
            objTypeButtons[0] = objTypeSampleButton;
            for (int i = 1; i < numTypes; ++i)
            {
                GameObject objTypeButtonObj = Instantiate(objTypeSampleButton.gameObject) as GameObject;
                objTypeButtonObj.transform.parent = objTypeSampleButton.transform.parent;
                objTypeButtonObj.transform.localPosition = objTypeSampleButton.transform.localPosition +
                    new Vector3(0, -(i*yDistBetweenButtons), 0);
                objTypeButtonObj.transform.localScale = objTypeSampleButton.transform.localScale;
                objTypeButtonObj.name = "ObjTypeButton"+i;
                objTypeButtons[i] = objTypeButtonObj.GetComponent<UIButton>();
            }

            for (int i = 0; i < numTypes; ++i)
            {
                string objTypeName = EditorObjectsDataBase.ObjectTypeToString((EditorObjectsDataBase.ObjectType)i);
                string locName = Localization.instance.Get(objTypeName);
                UILabel label = objTypeButtons[i].GetComponentInChildren<UILabel>();
                if (label != null)
                {
                    label.text = locName;
                    label.color = deselectedColor;
                }
            }
        }

        UILabel selLabel = objTypeButtons[objsHierarchy.objectTypeSelected].GetComponentInChildren<UILabel>();
        selLabel.color = selectedColor;

	}

    /// <summary>
    /// Looks up a background for the current ambient's name, ignoring case, and enables the button
    /// only if one exists.
    /// </summary>
    public void EnableChangeBackgroundButton()
    {
        // Get the current ambient
        string curAmbientName = objectsDB.GetAmbient(objsHierarchy.ambientSelected).name;
        EditorObjectsDataBase.BackgroundInfo backgroundInfo = objectsDB.FindAmbientBackgroundCaseInsensitive(curAmbientName);

        // Enable the button only when there is a background for this ambient
        changeBackgroundButton.isEnabled = (backgroundInfo != null);
    }

    /// <summary>
    /// GetComponentInChildren also checks the button's own object, so the first UISprite found is
    /// the one changed.
    /// </summary>
    private void SetButtonBackgroundSprite(UIButton button, string newBg)
	{// Set the background
        UISprite bgSprite = button.gameObject.GetComponentInChildren<UISprite>();
        bgSprite.spriteName = newBg;
    }
    
    /// <summary>
    /// Maps the clicked object to its button index. An unmatched object leaves the index unchanged,
    /// and so does a click on the selected button, so both do nothing.
    /// </summary>
    public void OnAmbientSelected(GameObject obj)
	{
		// Find out which button is selected
		int lastAmbient = objsHierarchy.ambientSelected;
		int curAmbient = lastAmbient;
		for (int i = 0; i < ambientButtons.Length; ++i)
		{
			if (ambientButtons[i].gameObject == obj)
			{
				curAmbient = i;
				break;
			}
		}

		// If it's different from the currently selected one, change the selection colors
		if (lastAmbient != curAmbient)
		{
			// Labels and background sprites of the old and new buttons are swapped together, so
			// exactly one button looks active.
			UILabel lastLabel = ambientButtons[lastAmbient].GetComponentInChildren<UILabel>();
			UILabel curLabel = ambientButtons[curAmbient].GetComponentInChildren<UILabel>();
			
			lastLabel.color = deselectedColor;
			curLabel.color = selectedColor;

            // Change the sprites for the background
            SetButtonBackgroundSprite(ambientButtons[lastAmbient], notSelectedButtonBgSpriteName);
            SetButtonBackgroundSprite(ambientButtons[curAmbient], selectedAmbientButtonBgSpriteName);

			// Update the hierarchy with the new selection
			objsHierarchy.ambientSelected = curAmbient;
			// Clears the selected object to -1 whenever the ambient changes.
			objsHierarchy.objectSelected = -1;

            // Start with the default creation model
            trackEditorLogic.SetCreationModel(null);

            // Update the sorting and the buttons                
            objsHierarchy.SortAndShowButtons();
		}
	
	}
	
	/// <summary>
	/// Same flow as OnAmbientSelected, applied to the object type buttons and the hierarchy's
	/// objectTypeSelected.
	/// </summary>
	public void OnObjectTypeSelected(GameObject obj)
	{
		// Find out which button is selected
		int lastObjectType = objsHierarchy.objectTypeSelected;
		int curObjectType = lastObjectType;
		for (int i = 0; i < objTypeButtons.Length; ++i)
		{
			if (objTypeButtons[i].gameObject == obj)
			{
				curObjectType = i;
				break;
			}
		}
		
		// If it's different from the currently selected one, change the selection colors
		if (lastObjectType != curObjectType)
		{
			UILabel lastLabel = objTypeButtons[lastObjectType].GetComponentInChildren<UILabel>();
			UILabel curLabel = objTypeButtons[curObjectType].GetComponentInChildren<UILabel>();
			
			lastLabel.color = deselectedColor;
			curLabel.color = selectedColor;

            // Change the sprites for the background
            SetButtonBackgroundSprite(objTypeButtons[lastObjectType], notSelectedButtonBgSpriteName);
            SetButtonBackgroundSprite(objTypeButtons[curObjectType], selectedObjTypeButtonBgSpriteName);

			// Update the hierarchy with the new selection
			objsHierarchy.objectTypeSelected = curObjectType;
			objsHierarchy.objectSelected = -1;

            // Start with the default creation model
            trackEditorLogic.SetCreationModel(null);

			// Update the sorting and the buttons                
            objsHierarchy.SortAndShowButtons();

		}
		
	}
    
    public void OnChangeBackground(GameObject obj)
    {
        // Get the current ambient
        string curAmbientName = objectsDB.GetAmbient(objsHierarchy.ambientSelected).name;
        EditorObjectsDataBase.BackgroundInfo backgroundInfo = objectsDB.FindAmbientBackgroundCaseInsensitive(curAmbientName);
        // Does nothing when the current ambient has no background.
        if (backgroundInfo != null)
        {
            trackEditorLogic.SwapBackgrounds(backgroundInfo.prefab);
        }
    }

    public void OnCloseDialog(GameObject obj)
    {
        // Only hides the panel; the buttons and listeners stay in place for when it is shown
        // again.
        gameObject.SetActive(false);
    }
}
