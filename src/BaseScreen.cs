/*
 * Base behaviour for menu screens. ActivateScreen and DeactivateScreen start a timed fade, and
 * UpdateFading applies it each frame to every UIBaseFading child, raising FinishedFadingIn or
 * FinishedFadingOut when the fade completes. While the screen is not fading out, Update gathers
 * gamepad input for the user's input type and lets subclasses react in UpdateScreenInputs. It then
 * moves focus up and down iterativeWidgets and uses the focused widget when A is pressed. Mouse
 * control is switched off on activation and deactivation, and it is switched back on only when a
 * fade-in finishes.
 */
using UnityEngine;

/// <summary>
/// Base screen.
/// </summary>
public class BaseScreen : MonoBehaviour
{
    #region Inputs

    /// <summary>
    /// Holds the latest gamepad state. The protected properties below only read it, so they reflect
    /// whatever GatherInputs last stored.
    /// </summary>
    protected GamepadInputs inputs = new GamepadInputs();

    protected bool aPressed { get { return inputs.aPressed; } }
    protected bool xPressed { get { return inputs.xPressed; } }
    protected bool bPressed { get { return inputs.bPressed; } }
    protected bool yPressed { get { return inputs.yPressed; } }

    protected bool startPressed { get { return inputs.startPressed; } }
    protected bool backPressed { get { return inputs.backPressed; } }

    protected float horizontalAxis { get { return inputs.horizontal; } }
    protected float verticalAxis { get { return inputs.vertical; } }

    protected void GatherInputs()
    {
        // The input type is read from the shared setup on every call, so a change of the user's
        // input type takes effect on the next frame.
        InputType inputType = GameSetupInfo.Instance.User.InputType;
        inputs.Update(inputType);
    }

    #endregion //Inputs

    public UnityEngine.GameObject[] iterativeWidgets;
    /// <summary>
    /// Stays null until Init runs. UpdateFading iterates it, so it must be filled before any fade
    /// is updated; OnEnable takes care of that.
    /// </summary>
    protected UIBaseFading[] fadingWidgets = null;

    private bool initialized = false;
    public bool Initialized
    {
        get { return initialized; }
    }

    protected bool activeScreen = false;
    public bool Active
    {
        get { return activeScreen; }
    }

    /// <summary>
    /// True only when the screen is active and neither fade is in progress, that is, after
    /// FinishedFadingIn and before DeactivateScreen.
    /// </summary>
    public bool ActiveAndNotFading
    {
        get { return activeScreen && !fadingIn && !fadingOut; }
    }

    protected bool fadingIn = false;
    public bool FadingIn
    {
        get { return fadingIn; }
    }

    protected bool fadingOut = false;
    public bool FadingOut
    {
        get { return fadingOut; }
    }

    public float fadeInTime = 0.5f;
    public float fadeOutTime = 0.5f;

    private float fadingTimer = 0.0f;

    /// <summary>
    /// Both timers grow in UpdateInputs and are compared with timeToChangeControl, which throttles
    /// a held stick or button. With 0.25, focus moves at most about four times a second.
    /// </summary>
    protected float timeSinceLastMove = 0.0f;
    protected float timeSinceLastPress = 0.0f;
    public float timeToChangeControl = 0.25f;

	/// <summary>
	/// A negative value means no focus, and UpdateInputs skips navigation while it stays negative.
	/// </summary>
	protected int focusedWidget = -1;

    public delegate void BaseScreenDelegate(BaseScreen screen);
    public event BaseScreenDelegate FinishedFadingIn;
    public event BaseScreenDelegate FinishedFadingOut;

    void Update()
    {
        //Apply logic for fade in/out
        UpdateFading();

        if(!fadingOut)
            UpdateInputs();

        ScreenUpdate();
    }

    void OnEnable()
    {
        if (fadingWidgets == null)
        {
            Init();
        }

        // Applies the current fade state to the widgets as soon as the screen is enabled. This
        // call also advances fadingTimer by one frame's deltaTime.
        UpdateFading();
    }

    /// <summary>
    /// Activates the screen.
    /// </summary>
    public virtual void ActivateScreen()
    {
        activeScreen = true;

        fadingIn = true;
        fadingOut = false;
        // Each activation restarts the fade-in from zero, even if a fade-out was in progress.
        fadingTimer = 0;

        //Reset the inputs
        ResetControls();

        // Setting both timers to 0 means the first move or press is only accepted after
        // timeToChangeControl seconds have passed on this screen.
        timeSinceLastMove = 0.0f;
        timeSinceLastPress = 0.0f;

        // Mouse control stays off during the fade-in; FinishFadingIn turns it back on.
        EnableMouseControl(false);

        //Make sure the key buttons show the right key
        UIKeyButton[] keyButtonsFound = GetComponentsInChildren<UIKeyButton>(true);
        for (int i = 0; i < keyButtonsFound.Length; i++)
        {
            keyButtonsFound[i].UpdateKeySprite();
        }

		// Activation always puts focus back on the first widget, and every other widget is
		// explicitly unfocused.
		focusedWidget = 0;
		if(iterativeWidgets != null && (iterativeWidgets.Length > 0) && (focusedWidget >= 0))
		{
			for (int i = 0; i < iterativeWidgets.Length; i++)
			{
				bool focusFlag = i == focusedWidget;
				FocusControl(iterativeWidgets[i], focusFlag);
			}
		}

    }

    /// <summary>
    /// Deactivates the screen.
    /// </summary>
    public virtual void DeactivateScreen()
    {
        fadingIn = false;
        fadingOut = true;
        // The fade-out starts from zero. activeScreen stays true until UpdateFading completes the
        // fade.
        fadingTimer = 0;

        EnableMouseControl(false);
    }

    public virtual void ForceDeactivateScreen()
    {
        // Runs the normal deactivation so that mouse control is disabled, then clears the flags at
        // once. No fade-out plays and FinishedFadingOut is not raised.
        DeactivateScreen();

        activeScreen = false;
        fadingOut = false;
    }

    public virtual void PostActivation()
    {
    }

    protected virtual void ScreenUpdate()
    {
    }

    public virtual bool ChangeSceneIndex(ref int sceneIndex)
    {
        return false;
    }

    protected virtual void UpdateFading()
    {
        if (fadingIn || fadingOut)
        {
            fadingTimer += Time.deltaTime;

            float percentage;
            if (fadingIn)
            {
                // For example, with fadeInTime 0.5 and 0.2 s elapsed the percentage is 0.4.
                // Mathf.Min caps it at exactly 1, which the completion check below depends on.
                percentage = Mathf.Min(1.0f, fadingTimer / this.fadeInTime);
            }
            else
            {
                percentage = Mathf.Min(1.0f, fadingTimer / this.fadeOutTime);
            }

            foreach (UIBaseFading widget in fadingWidgets)
            {
                // Every widget gets the fade direction together with the same percentage.
                widget.UpdateFading(fadingIn, percentage);
            }

            if (percentage == 1.0f)
            {
                if (fadingOut)
                {
                    // The screen is marked inactive before the event fires, so handlers already
                    // see Active as false.
                    activeScreen = false;
                    if (FinishedFadingOut != null)
                        FinishedFadingOut(this);
                }
                else
                {
                    // The order on fade-in completion is: widgets are notified first, then
                    // FinishFadingIn restores focus and mouse control, then subscribers are told.
                    foreach (UIBaseFading widget in fadingWidgets)
                    {
                        widget.FinishedFadingIn();
                    }
                    FinishFadingIn();
                    if (FinishedFadingIn != null)
                        FinishedFadingIn(this);
                }

                // Clearing both flags ends the fade, and the timer is not advanced again until the
                // next activation or deactivation.
                fadingIn = false;
                fadingOut = false;
            }
        }
    }

    /// <summary>
    /// Init this instance getting the UIWidget components from the childs of this object.
    /// </summary>
    protected virtual void Init()
    {
        if (initialized)
            return;

        // Passing true includes inactive children, so widgets that start hidden still take part in
        // fades.
        UIBaseFading[] widgetsFound = GetComponentsInChildren<UIBaseFading>(true);
        fadingWidgets = widgetsFound;

        initialized = true;
    }

    protected virtual void FinishFadingIn()
    {
        // Gives focus to the first widget if none is set, before all widgets are refocused.
        if (focusedWidget < 0) focusedWidget = 0;

        if (iterativeWidgets != null && (iterativeWidgets.Length > 0) && (focusedWidget >= 0))
        {
            for (int i = 0; i < iterativeWidgets.Length; i++)
            {
                bool focusFlag = i == focusedWidget;
                FocusControl(iterativeWidgets[i], focusFlag);
            }
        }

        EnableMouseControl(true);
    }


    private UnityEngine.Collider[] screenColliders = null;
    private UIButton[] screenButtons = null;

    public virtual void EnableMouseControl(bool enable)
    {
        // Colliders and buttons are collected only on the first call and cached. Children added
        // later are not switched on or off.
        if (screenColliders == null)
        {
            screenColliders = GetComponentsInChildren<Collider>(true);
            screenButtons = GetComponentsInChildren<UIButton>(true);
        }

        for (int i=0; i < screenButtons.Length; i++)
        {
            screenButtons[i].isEnabled = enable;
        }
        
        for (int i=0; i < screenColliders.Length; i++)
        {
            screenColliders[i].enabled = enable;
        }
    }

    protected virtual void UpdateInputs()
    {
        timeSinceLastMove += Time.deltaTime;
        timeSinceLastPress += Time.deltaTime;

        GatherInputs();

        // Subclass input handling runs before the built-in navigation, and it runs even when there
        // are no widgets to navigate.
        UpdateScreenInputs();

        //Perform basic "navigation" between the different controls
		if (focusedWidget < 0 || iterativeWidgets == null || iterativeWidgets.Length == 0)
		{
            return;
        }

        CheckChangeFocus();

        CheckUseWidget();
    }

    private void ResetControls()
    {
        inputs.Reset();
    }

    private void CheckChangeFocus()
    {
        if (timeSinceLastMove < timeToChangeControl || iterativeWidgets.Length == 0)
            return;

        int deltaFocus = 0;
        // The stick has to pass half deflection. Above 0.5 focus moves to the next index, and
        // below -0.5 it moves to the previous one.
        if (verticalAxis > 0.5f) { deltaFocus = 1; }
        if (verticalAxis < -0.5f) { deltaFocus = -1; }

        if (deltaFocus != 0)
        {
            FocusControl(iterativeWidgets[focusedWidget], false);
            // Focus wraps around. With 3 widgets, index 2 + 1 becomes 0. Index 0 - 1 gives -1
            // because C# % keeps the sign, and the next line turns that into 2.
            focusedWidget = (focusedWidget + deltaFocus) % iterativeWidgets.Length;
            if (focusedWidget < 0)
                focusedWidget = iterativeWidgets.Length - 1;
            FocusControl(iterativeWidgets[focusedWidget], true);

            timeSinceLastMove = 0;
        }
    }

    protected virtual void FocusControl(GameObject obj, bool focus)
    {
        // Each supported focus component on the object receives the flag, and any combination of
        // them may be present. The sprite-change component is also looked for in children.
        UIButtonScale buttonWithColList = obj.GetComponent<UIButtonScale>();
        if(buttonWithColList != null)
        {
            buttonWithColList.FocusWidget(focus);
        }

        UIScalePeriodically buttonWithScaling = obj.GetComponent<UIScalePeriodically>();
        if (buttonWithScaling != null)
        {
            buttonWithScaling.FocusWidget(focus);
        }

        UIScaleInOut buttonWithScalingInOut = obj.GetComponent<UIScaleInOut>();
        if (buttonWithScalingInOut != null)
        {
            buttonWithScalingInOut.FocusWidget(focus);
        }

        UIChangeSpriteOnFocus buttonWithSpriteChange = obj.GetComponentInChildren<UIChangeSpriteOnFocus>();
        if (buttonWithSpriteChange != null)
        {
            buttonWithSpriteChange.FocusWidget(focus);
        }
    }

    private void CheckUseWidget()
    {
        if (timeSinceLastPress < timeToChangeControl)
            return;

		// A checkbox is tested before a button. A button is used by calling the onClick of its
		// UIEventListener directly, as a click would. Sliders and popups get no A-button handling
		// here, and any other type logs a warning on each call once the press delay has passed.
		UnityEngine.GameObject focused = iterativeWidgets[focusedWidget];
        UIButton uibtn = focused.GetComponent<UIButton>();
        UISlider uislider = focused.GetComponent<UISlider>();
        UIPopupList uipopup = focused.GetComponent<UIPopupList>();
        UICheckbox uicheck = focused.GetComponent<UICheckbox>();
        if (uicheck != null)
        {
            if (aPressed)
            {
                uicheck.isChecked = !uicheck.isChecked;

                // The press timer restarts only when something was actually used.
                timeSinceLastPress = 0;
            }
        }
        else if(uibtn != null)
        {
            if (aPressed)
            {
                UIEventListener.Get(focused).onClick(focused);

                timeSinceLastPress = 0;
            }
        }
        else if (uislider != null || uipopup)
        {
        }
        else
        {
            Debug.LogWarning("Unknown type of widget");
        }
    }

    protected virtual void UpdateScreenInputs()
    {
    }
}
