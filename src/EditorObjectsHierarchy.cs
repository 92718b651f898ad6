/*
 * Builds and runs the track editor's object picker. At start it creates one icon button for each
 * object in the editor objects database, then shows only the selected ambient and object type's
 * buttons in one vertical column. Pressing a button finds the object by name in that list, stores
 * its index, and hands it to the editor logic as the model to create. It then redraws the column
 * with that caption highlighted. A toggle animates the panel's height to roll it up or down, and
 * another button shows or hides the options panel.
 */
using UnityEngine;

public class EditorObjectsHierarchy : MonoBehaviour {
    public UIAtlas atlas;
    public UIFont font;

    public UIGrid buttonsGrid;
    public UIButton showOptionsButton;
    public EditorObjectsOptions optionsPanel;
    public UIButton rollUpButton;

    private EditorObjectsDataBase objectsDB;
    private TrackEditorLogic trackEditorLogic;
    internal int ambientSelected = 0;
    internal int objectTypeSelected = 0;
    /// <summary>
    /// Index into the shown list of the highlighted object; -1 matches no index, so nothing starts
    /// highlighted.
    /// </summary>
    internal int objectSelected = -1;
    private int uiLayer;
    
    /// <summary>
    /// The first shown button sits at topLeft, and each further shown button sits lineHeight lower.
    /// </summary>
    public Vector2 topLeft = new Vector2( 255f, 300f );
    public float tabDist = 25f;
    public float lineHeight = 25f;
    public Color selectedAmbientColor = new Color( 0f, 0.35f, 0f );
    public Color selectedObjectTypeColor = new Color( 0f, 0.35f, 0.15f );
    public Color selectedObjectColor = new Color( 0.25f, 0.2f, 0.2f );
    
    public float rollUpDistance = 150f;
    public float rollUpTime = 0.25f;
    public enum RollUpState { Down, RollingUp, Up, RollingDown };
    private RollUpState rollUpState = RollUpState.Down;
    private TimedFloatInterpolator rollUpInterpolator = new TimedFloatInterpolator(InterpolationType.Linear);

    /// <summary>
    /// Uses activeInHierarchy, so this is also false while a parent of the panel is inactive, even
    /// if the panel itself is on.
    /// </summary>
    public bool OptionsPanelEnabled {
        get { return optionsPanel.gameObject.activeInHierarchy; }
    }
    
	// Use this for initialization
	void Start () {
        objectsDB = FindObjectOfType( typeof( EditorObjectsDataBase ) ) as EditorObjectsDataBase;
        trackEditorLogic = FindObjectOfType( typeof( TrackEditorLogic ) ) as TrackEditorLogic;
		DebugUtils.Assert(objectsDB != null, "Unable to find the editor objects database! We need this component to run the editor");
		
		// Read before GenerateButtons, because CreateButton puts every new button object on this
		// layer.
		uiLayer = LayerMask.NameToLayer("UI");
		
        UIEventListener.Get( showOptionsButton.gameObject ).onClick += OnShowOptions;
        UIEventListener.Get( rollUpButton.gameObject ).onClick += OnRollUp;
		
		GenerateButtons();
        
        rollUpButton.defaultColor = new Color(1f, 1f, 1f, 0.5f);
		// Runs after the buttons exist, so it hides all but the selected list and stacks that
		// list.
		SortAndShowButtons();
	}
	
    void Update() {
        float dt = Time.deltaTime;
        UpdateRollUpState(dt);
    }

    private void GenerateButtons() {
		int numAmbients = objectsDB.GetNumAmbients();
        for( int i = 0; i < numAmbients; i++ ) {
            EditorObjectsDataBase.AmbientObjects ambient = objectsDB.GetAmbient( i );
            for( int k = 0; k < (int)EditorObjectsDataBase.ObjectType.Count; k++ ) {
                EditorObjectsDataBase.ListObjectsPerType perTypeObjs = ambient.objectsPerType[k];
                if (perTypeObjs == null || perTypeObjs.objects.Count == 0) continue;
                string typeName = EditorObjectsDataBase.ObjectTypeToString( (EditorObjectsDataBase.ObjectType)k );
                AddObjectsButtons( perTypeObjs, buttonsGrid.transform );
            }
        }
		buttonsGrid.repositionNow = true;
	}
    
    private void AddObjectsButtons( EditorObjectsDataBase.ListObjectsPerType perTypeObjs, Transform parent ) {
        for( int i = 0; i < perTypeObjs.objects.Count; i++ ) {
            // The button is kept on the object info so later layout passes can move and hide it;
            // onPress fires on press and release.
            perTypeObjs.objects[i].buttonObj = CreateButton( perTypeObjs.objects[i].name, parent );
			UIEventListener.Get( perTypeObjs.objects[i].buttonObj ).onPress += OnObjectSelected;
        }
    }
	
	/// <summary>
	/// The root object carries the collider, button and scale behaviours, with an icon child and a
	/// caption child. Its name is "Button_" plus the object name, which OnObjectSelected strips to
	/// find the object again.
	/// </summary>
	private GameObject CreateButton(string name, Transform parent) {
        GameObject buttonObj = new GameObject("Button_" + name);
        GameObject buttonBg = new GameObject("Button_" + name + "_bg");
        GameObject buttonLabel = new GameObject("Button_" + name + "_label");
        
        buttonObj.transform.parent = parent;
        buttonObj.transform.localPosition = new Vector3(0f, 0f, 0f);
        buttonObj.transform.localRotation = Quaternion.identity;
        buttonObj.transform.localScale = new Vector3(1f, 1f, 1f);
        
        buttonBg.transform.parent = buttonObj.transform;
        buttonBg.transform.localPosition = new Vector3(0f, 0f, 0f);
        buttonBg.transform.localRotation = Quaternion.identity;
        buttonBg.transform.localScale = new Vector3(70f, 70f, 1f);
        
        buttonLabel.transform.parent = buttonObj.transform;
        buttonLabel.transform.localPosition = new Vector3(0f, -55f, 0f);
        buttonLabel.transform.localRotation = Quaternion.identity;
        buttonLabel.transform.localScale = new Vector3(14f, 14f, 1f);
        
        UILabel buttonLabelScript = buttonLabel.AddComponent<UILabel>();
        buttonLabelScript.font = font;
        buttonLabelScript.pivot = UIWidget.Pivot.Center;
        buttonLabelScript.color = Color.white;
		
        buttonLabelScript.lineWidth = 75;
        buttonLabelScript.maxLineCount = 2;
		
		buttonLabelScript.text = Localization.instance.Get(name);

        UISprite bgSprite = buttonBg.AddComponent<UISprite>();
        bgSprite.atlas = atlas;
        string prefix = "icon_";
        // For an object named Ramp this asks the atlas for icon_ramp in any letter case. A hit
        // uses the atlas's own spelling, and a miss falls back to base_item_icon.
        string iconName = prefix + name.ToLower();
        UIAtlas.Sprite iconsprite = atlas.GetSpriteCaseInsensitive(iconName);
        if (iconsprite == null) {
            iconName = "base_item_icon";   //this shouldn't happen
        } else {
            iconName = iconsprite.name;
        }
        bgSprite.spriteName = iconName;
        bgSprite.color = Color.white;
        
        BoxCollider collider = buttonObj.AddComponent<BoxCollider>();
        collider.size = new Vector3(70f, 70f, 0f);
        collider.center = new Vector3(0f, 0f, 0.5f);
        collider.isTrigger = true;
        UIButton button = buttonObj.AddComponent<UIButton>();
        button.hover = Color.white;
        // Hover colour and press scaling act on the icon child, so the caption keeps its colour
        // and size.
        button.tweenTarget = buttonBg;
        UIButtonScale scale = buttonObj.AddComponent<UIButtonScale>();
        scale.tweenTarget = buttonBg.transform;

        buttonObj.layer = uiLayer;
        buttonBg.layer = uiLayer;
        buttonLabel.layer = uiLayer;
        
		return buttonObj;
	}
    
    /// <summary>
    /// Walks every ambient and type in order and passes one running y through all lists, so only
    /// the shown list moves it down. With y 300 and lineHeight 25, three shown buttons land at 300,
    /// 275 and 250.
    /// </summary>
    public void SortAndShowButtons() {
        float x = topLeft.x;
        float y = topLeft.y;
        int numAmbients = objectsDB.GetNumAmbients();
        for( int i = 0; i < numAmbients; i++ ) {
            EditorObjectsDataBase.AmbientObjects ambient = objectsDB.GetAmbient( i );
            bool showAmbientObjects = (i == ambientSelected );
            for( int k = 0; k < (int)EditorObjectsDataBase.ObjectType.Count; k++ ) {
                EditorObjectsDataBase.ListObjectsPerType perTypeObjs = ambient.objectsPerType[k];
                if( perTypeObjs == null )
                    continue;
                bool showPerType = ( k == objectTypeSelected && showAmbientObjects );
                SortAndShowObjectButtons( perTypeObjs, showPerType, x, ref y );
            }
        }
        buttonsGrid.repositionNow = true;
    }
    
    private void SortAndShowObjectButtons( EditorObjectsDataBase.ListObjectsPerType perTypeObjs, bool show, float x, ref float y ) {
        for( int i = 0; i < perTypeObjs.objects.Count; i++ ) {
            EditorObjectsDataBase.EditorGameObjectInfo editorObjInfo = perTypeObjs.objects[i];
            if( editorObjInfo.buttonObj == null )
                continue;
            
            // objectSelected is a plain index, so it highlights only inside the shown list, where
            // show is true.
            bool showObject = show && i == objectSelected;
            // Hidden buttons are also placed at the current y, but they are switched off and do
            // not move y.
            editorObjInfo.buttonObj.transform.localPosition = new Vector3( x, y, 0f );
            UILabel l = editorObjInfo.buttonObj.GetComponentInChildren<UILabel>();
            if( l != null ) {
                l.color = showObject ? selectedObjectColor : Color.white;
            }
            editorObjInfo.buttonObj.SetActive( show );
            if( show )
                y -= lineHeight;
        }
    }
    
    /// <summary>
    /// Sets the panel's local y each frame: 0 or rollUpDistance when settled, otherwise the
    /// interpolator's value for this frame's dt.
    /// </summary>
    private void UpdateRollUpState( float dt ) {
        float yPos = 0.0f;
        
        switch( rollUpState ) {
            case RollUpState.Up:
                yPos = rollUpDistance;
            break;
            case RollUpState.Down:
                yPos = 0.0f;
            break;
            case RollUpState.RollingDown:
                yPos = rollUpInterpolator.Update( dt );
                // When the roll-down ends, the editor's mouse input bounds are recomputed for the
                // new panel position. The toggle's z rotation goes back to 0 and it becomes opaque
                // white, replacing the half-alpha set in Start.
                if( rollUpInterpolator.Finished ) {
                    rollUpState = RollUpState.Down;
                    trackEditorLogic.UpdateMouseInputBounds();
                    Vector3 shownbuttonRot = rollUpButton.transform.eulerAngles;
                    shownbuttonRot.z = 0.0f;
                    rollUpButton.transform.eulerAngles = shownbuttonRot;
                    rollUpButton.defaultColor = Color.white;
                }
            break;
            case RollUpState.RollingUp:
                yPos = rollUpInterpolator.Update( dt );
                // At the end of a roll-up the input bounds are refreshed as well, and the toggle
                // is turned 180 degrees around z.
                if( rollUpInterpolator.Finished ) {
                    rollUpState = RollUpState.Up;
                    trackEditorLogic.UpdateMouseInputBounds();
                    Vector3 hiddenButtonRot = rollUpButton.transform.eulerAngles;
                    hiddenButtonRot.z = 180;
                    rollUpButton.transform.eulerAngles = hiddenButtonRot;
                }
            break;
        }
        Vector3 pos = transform.localPosition;
        pos.y = yPos;
        transform.localPosition = pos;
    }
    
    public void HideOptions() {
        if( OptionsPanelEnabled )
            optionsPanel.gameObject.SetActive( false );
    }
	
	/// <summary>
	/// A false state is the release, which is ignored, so each click selects once.
	/// </summary>
	public void OnObjectSelected( GameObject buttonObj, bool state ) {
		if( !state )
			return;
        if( ambientSelected >= 0 && objectTypeSelected >= 0 ) {
            // Seven is the length of the Button_ prefix that CreateButton adds before the object
            // name.
            string name = buttonObj.name.Substring( 7 );        //remove the "Button_" initial to extract the object name
            EditorObjectsDataBase.AmbientObjects ambient = objectsDB.GetAmbient( ambientSelected );
            EditorObjectsDataBase.ListObjectsPerType perTypeObjs = ambient.objectsPerType[ objectTypeSelected ];
            EditorObjectsDataBase.EditorGameObjectInfo editorObjectInfo = null;
            // Only the selected ambient and type list is searched, and it is the only list with
            // visible buttons. The first name match wins. With no match, null is passed on and
            // objectSelected keeps its old value.
            for( int i = 0; i < perTypeObjs.objects.Count; i++ ) {
                if( perTypeObjs.objects[i].name == name ) {
                    editorObjectInfo = perTypeObjs.objects[i];
                    objectSelected = i;
                    break;
                }
            }
            trackEditorLogic.SetCreationModel(editorObjectInfo);
        }
        SortAndShowButtons();
	}
    
    public void OnShowOptions( GameObject obj ) {
        optionsPanel.gameObject.SetActive( !optionsPanel.gameObject.activeSelf);
    }
    
    public void OnRollUp( GameObject obj ) {
        // A press during a roll reverses it from the current height rather than jumping to an end.
        // For example, at y 75 of 150 during a roll-up, a press starts a roll-down from 75 to 0,
        // timed by rollUpTime.
        if( rollUpState == RollUpState.Down || rollUpState == RollUpState.RollingDown ) {
            rollUpState = RollUpState.RollingUp;
            rollUpInterpolator.Init( this.transform.localPosition.y, rollUpDistance, rollUpTime );
        } else {
            rollUpState = RollUpState.RollingDown;
            rollUpInterpolator.Init( this.transform.localPosition.y, 0.0f, rollUpTime );
        }
    }
}
