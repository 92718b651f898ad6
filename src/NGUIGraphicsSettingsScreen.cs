/*
 * Lets the user step through resolution, quality preset, reflection, shadow and anti-alias levels,
 * and toggle fullscreen, outlines and depth of field. PostActivation reads the current engine and
 * user settings into index fields and button labels. Arrow input and clicks cycle those indices
 * through NextOption and PrevOption, which change only the fields and labels. DeactivateScreen
 * calls ApplyChanges, which sets resolution and quality level, writes the custom levels to the
 * user's options, and refreshes LOD objects and the menu camera. ScreenUpdate also copies the two
 * checkboxes into the options every frame.
 */
using UnityEngine;

public class NGUIGraphicsSettingsScreen : NGUIBaseScreen
{
    public UICheckbox fullscreenCheckbox;
    public UIButton resolutionButton;
    public UIButton qualityButton;
    public UIButton reflectionsQualityButton;
    public UIButton shadowsQualityButton;
    public UIButton antiAliasButton;
    public UICheckbox outlinesCheckbox;
    public UICheckbox depthOfFieldCheckbox;


    /// <summary>
    /// These name and resolution tables are filled in InitCurrentGraphicsSettings. The current*
    /// indices below point into them or into the CustomQualitySettings name arrays.
    /// </summary>
    private string[] qualityLevels;
    private string[] reflectionQualityLevels;
    private Resolution[] availableResolutions;

    private int currentQualityLevel;
    private int currentReflectionQualityLevel;
    private int currentResolution;
    private int currentShadowsQualityLevel;
    private int currentAntiAliasLevel;
    bool fullscreen;

    /// <summary>
    /// The first UILabel under each button is cached so that cycling only needs to rewrite its
    /// text.
    /// </summary>
    private UILabel resolutionButtonLabel;
    private UILabel qualityButtonLabel;
    private UILabel reflectionsQualityButtonLabel;
    private UILabel shadowsQualityButtonLabel;
    private UILabel antiAliasButtonLabel;


    public override ScreenType Type
    {
        get { return ScreenType.GraphicsSettings; }
    }

    private void Start()
    {
        Init();
        UIEventListener.Get(resolutionButton.gameObject).onClick += OnChangeResolution;
        UIEventListener.Get(qualityButton.gameObject).onClick += OnChangeQuality;
        UIEventListener.Get(reflectionsQualityButton.gameObject).onClick += OnChangeReflectionQuality;
        UIEventListener.Get(shadowsQualityButton.gameObject).onClick += OnChangeShadowsQuality;
        UIEventListener.Get(antiAliasButton.gameObject).onClick += OnChangeAntiAliasing;
    }

    public override void DeactivateScreen()
    {
        // Leaving the screen is what commits the choices; base deactivation runs first.
        base.DeactivateScreen();
        ApplyChanges();
    }

    private void InitCurrentGraphicsSettings()
    {
        qualityLevels = QualitySettings.names;
        availableResolutions = Screen.resolutions;
        reflectionQualityLevels = CustomQualitySettings.ReflectionsLevelNames;
        
        fullscreen = Screen.fullScreen;
        fullscreenCheckbox.isChecked = fullscreen;

        int screenWidth = Screen.width;
        int screenHeight = Screen.height;

        // Index [0] requires each button to have at least one UILabel below it. Passing true also
        // searches inactive children.
        resolutionButtonLabel = resolutionButton.GetComponentsInChildren<UILabel>(true)[0];
        qualityButtonLabel = qualityButton.GetComponentsInChildren<UILabel>(true)[0];
        reflectionsQualityButtonLabel = reflectionsQualityButton.GetComponentsInChildren<UILabel>(true)[0];
        shadowsQualityButtonLabel = shadowsQualityButton.GetComponentsInChildren<UILabel>(true)[0];
        antiAliasButtonLabel = antiAliasButton.GetComponentsInChildren<UILabel>(true)[0];

        var options = GameSetupInfo.Instance.User.Options;
        // The quality preset comes from the engine. The reflection, shadow and anti-alias levels
        // come from the saved user options and are used directly as indices into the name arrays.
        currentQualityLevel = QualitySettings.GetQualityLevel();
        currentReflectionQualityLevel = options.CustomQualitySettings.ReflectionsQualityLevel;
        currentShadowsQualityLevel = options.CustomQualitySettings.ShadowsQualityLevel;
        currentAntiAliasLevel = options.CustomQualitySettings.AntiAliasLevel;

        qualityButtonLabel.text = qualityLevels[currentQualityLevel];
        reflectionsQualityButtonLabel.text = reflectionQualityLevels[currentReflectionQualityLevel];
        shadowsQualityButtonLabel.text = CustomQualitySettings.ShadowsLevelNames[currentShadowsQualityLevel];
        antiAliasButtonLabel.text = CustomQualitySettings.AntiAliasLevelNames[currentAntiAliasLevel];

        outlinesCheckbox.isChecked = options.CustomQualitySettings.OutlinesEnabled;
        depthOfFieldCheckbox.isChecked = options.CustomQualitySettings.DepthOfFieldEnabled;

        // The resolution index defaults to 0, and the label is left unchanged unless an entry
        // matches the current screen width and height exactly. The first match wins, so a
        // 1920x1080 screen picks the earliest 1920x1080 entry in the list.
        currentResolution = 0;
        for (int i = 0; i<availableResolutions.Length; ++i)
        {
            if (screenWidth == availableResolutions[i].width &&
                screenHeight == availableResolutions[i].height)
            {
                currentResolution = i;
                string label = availableResolutions[i].width.ToString()+" x "+availableResolutions[i].height.ToString();
                resolutionButtonLabel.text = label;
                break;
            }
        }
    }

    public override void PostActivation()
    {
        base.PostActivation();
        // Settings are read again on every activation, so the labels show whatever is current at
        // that moment.
        InitCurrentGraphicsSettings();
    }

    protected override void UpdateScreenInputs()
    {
        // Horizontal input only steps an option once timeToChangeControl has passed since the last
        // step.
        if (timeSinceLastPress < timeToChangeControl)
        {
            return;
        }

        // Focused widgets that have no UIButton ignore horizontal input.
        var currentButton = iterativeWidgets[focusedWidget].GetComponent<UIButton>();
        if (currentButton != null)
        {
            // Right past 0.5 steps forward and left past -0.5 steps back. The dead zone between
            // them keeps a resting stick from changing anything.
            if (horizontalAxis > 0.5f)
            {
                NextOption(currentButton);
                timeSinceLastPress = 0f;

            }
            else if (horizontalAxis < -0.5f)
            {
                PrevOption(currentButton);
                timeSinceLastPress = 0f;
            }
        }
    }

    protected override void ScreenUpdate()
    {
        var options = GameSetupInfo.Instance.User.Options;

        // Runs each frame. Checkbox states are mirrored into the user options at once, and the
        // depth-of-field checkbox is clickable only while outlines are checked.
        options.CustomQualitySettings.DepthOfFieldEnabled = depthOfFieldCheckbox.isChecked;
        options.CustomQualitySettings.OutlinesEnabled = outlinesCheckbox.isChecked;

        var doCheckboxButton = depthOfFieldCheckbox.GetComponent<UIButton>();
        doCheckboxButton.isEnabled = outlinesCheckbox.isChecked;
    }

    private void NextOption(UIButton button)
    {
        // Steps the index for the given button forward with wrap-around and rewrites that button's
        // label. With 3 quality levels at index 2, (2+1)%3 gives 0. Buttons not listed here do
        // nothing.
        if (button == resolutionButton)
        {
            currentResolution = (currentResolution + 1) % availableResolutions.Length;
            resolutionButtonLabel.text = availableResolutions[currentResolution].width+" x "+availableResolutions[currentResolution].height;
        }
        else if (button == qualityButton)
        {
            currentQualityLevel = (currentQualityLevel + 1) % qualityLevels.Length;
            qualityButtonLabel.text = qualityLevels[currentQualityLevel];
        }
        else if (button == reflectionsQualityButton)
        {
            currentReflectionQualityLevel = (currentReflectionQualityLevel + 1) % reflectionQualityLevels.Length;
            reflectionsQualityButtonLabel.text = reflectionQualityLevels[currentReflectionQualityLevel];
        }
        else if (button == shadowsQualityButton)
        {
            currentShadowsQualityLevel = (currentShadowsQualityLevel + 1) % CustomQualitySettings.ShadowsLevelNames.Length;
            shadowsQualityButtonLabel.text = CustomQualitySettings.ShadowsLevelNames[currentShadowsQualityLevel];
        }
        else if (button == antiAliasButton)
        {
            currentAntiAliasLevel = (currentAntiAliasLevel + 1) % CustomQualitySettings.AntiAliasLevelNames.Length;
            antiAliasButtonLabel.text = CustomQualitySettings.AntiAliasLevelNames[currentAntiAliasLevel];
        }
    }

    private void PrevOption(UIButton button)
    {
        // Mirrors NextOption in the other direction: index 0 wraps to the last entry, so 0 with 3
        // levels becomes 2.
        if (button == resolutionButton)
        {
            currentResolution = currentResolution > 0 ? currentResolution-1 : availableResolutions.Length - 1;
            resolutionButtonLabel.text = availableResolutions[currentResolution].width+" x "+availableResolutions[currentResolution].height;
        }
        else if (button == qualityButton)
        {
            currentQualityLevel = currentQualityLevel > 0 ? currentQualityLevel - 1 : qualityLevels.Length - 1;
            qualityButtonLabel.text = qualityLevels[currentQualityLevel];
        }
        else if (button == reflectionsQualityButton)
        {
            currentReflectionQualityLevel = currentReflectionQualityLevel > 0 ? currentReflectionQualityLevel - 1 : reflectionQualityLevels.Length - 1;
            reflectionsQualityButtonLabel.text = reflectionQualityLevels[currentReflectionQualityLevel];
        }
        else if (button == shadowsQualityButton)
        {
            currentShadowsQualityLevel = currentShadowsQualityLevel > 0 ? currentShadowsQualityLevel - 1 : CustomQualitySettings.ShadowsLevelNames.Length - 1;
            shadowsQualityButtonLabel.text = CustomQualitySettings.ShadowsLevelNames[currentShadowsQualityLevel];
        }
        else if (button == antiAliasButton)
        {
            currentAntiAliasLevel = currentAntiAliasLevel > 0 ? currentAntiAliasLevel - 1 : CustomQualitySettings.AntiAliasLevelNames.Length - 1;
            antiAliasButtonLabel.text = CustomQualitySettings.AntiAliasLevelNames[currentAntiAliasLevel];
        }
    }

    public void ApplyChanges()
    {
        fullscreen = fullscreenCheckbox.isChecked;
        // availableResolutions is filled only by InitCurrentGraphicsSettings. A deactivation
        // before the first activation therefore applies nothing, not even the quality or custom
        // levels below.
        if (availableResolutions == null)
        {
            return;
        }
        int width = availableResolutions[currentResolution].width;
        int height = availableResolutions[currentResolution].height;
        Screen.SetResolution(width, height, fullscreen);

        // The quality level is passed to QualitySettings only when it is not negative.
        if (currentQualityLevel >= 0)
        {
            QualitySettings.SetQualityLevel(currentQualityLevel);
        }

        var user = GameSetupInfo.Instance.User;
        var options = user.Options;
        var customSettings = options.CustomQualitySettings;
        // Custom levels and both checkbox states are written back to the user options, and then
        // applied through ApplySettings.
        customSettings.ReflectionsQualityLevel = currentReflectionQualityLevel;
        customSettings.ShadowsQualityLevel = currentShadowsQualityLevel;
        customSettings.AntiAliasLevel = currentAntiAliasLevel;
        customSettings.DepthOfFieldEnabled = depthOfFieldCheckbox.isChecked;
        customSettings.OutlinesEnabled = outlinesCheckbox.isChecked;
        customSettings.ApplySettings();

        // Every LODObject in the scene recomputes its LOD after ApplySettings, so it works from
        // the new values.
        LODObject[] lodObjects = FindObjectsOfType(typeof(LODObject)) as LODObject[];
        foreach (var obj in lodObjects)
        {
            obj.UpdateLODWithQualitySettings();
        }

        // The menu camera's rendering path is set again to match the applied settings.
        var cam = menuManager.SceneController.menusCamera.camera;
        CustomQualitySettings.SetCameraRenderingPath(cam.camera);
    }

    public void OnChangeResolution(GameObject obj)
    {
        // Mouse clicks on any of these buttons always step forward; stepping back is only possible
        // with horizontal input.
        NextOption(resolutionButton);
    }

    public void OnChangeQuality(GameObject obj)
    {
        NextOption(qualityButton);
    }

    public void OnChangeReflectionQuality(GameObject obj)
    {
        NextOption(reflectionsQualityButton);
    }

    public void OnChangeShadowsQuality(GameObject obj)
    {
        NextOption(shadowsQualityButton);
    }

    public void OnChangeAntiAliasing(GameObject obj)
    {
        NextOption(antiAliasButton);
    }
}
