/*
 * Runs keyboard-triggered debug options. Each option pairs a key, optional Ctrl and Shift
 * modifiers, a label and a callback. Update polls every registered option each frame and invokes
 * the option's callback when IsTriggered reports a release. DebugRender, the DebugRenderObj
 * override, draws one text line per option while showListOptions is on. RegisterCommonOptions adds
 * an F1 entry whose callback flips that flag. Options stay in registration order, and registering
 * the same key twice is not checked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DebugInfoManager : DebugRenderObj {

    // Use to inherit text or get any data to position text
    public Transform playerVehicle;

    /// <summary>
    /// Flipped by OnShowListOptions and read by DebugRender; starts false, so the list is hidden
    /// until F1 is released.
    /// </summary>
    private bool showListOptions;
    private List<DebugInfoOption> options = new List<DebugInfoOption>();

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Count is read on every pass, so an option that a callback registers during this loop is
        // polled in the same frame.
        for (int i = 0; i < options.Count; i++) {
            DebugInfoOption option = options[i];
            if (option.IsTriggered()) {
                option.triggerDelegate(option);
            }
        }
    }

    public void RegisterDebugInfoOption(KeyCode key, bool control, bool shift, string text, TriggerDebugInfoOptionDelegate triggerDelegate) {
        options.Add(new DebugInfoOption(key, control, shift, text, triggerDelegate));
    }

    /// <summary>
    /// Protected, so only subclasses can call it; nothing in this class does.
    /// </summary>
    protected void RegisterCommonOptions() {
        RegisterDebugInfoOption(KeyCode.F1, false, false, "Show list of options", OnShowListOptions);
    }

    public override void DebugRender() {
        if (showListOptions) {
            ShowListOptions();
        }
    }

    /// <summary>
    /// Each option's line comes from ComposeMessage and is drawn through DrawHelper.DrawTextLine,
    /// in registration order.
    /// </summary>
    private void ShowListOptions() {
        foreach (DebugInfoOption debugOption in options) {
            string message = debugOption.ComposeMessage();
            DrawHelper.DrawTextLine(message);
        }
    }

    /// <summary>
    /// Callbacks receive the option that fired, so one handler can serve several options.
    /// </summary>
    public delegate void TriggerDebugInfoOptionDelegate(DebugInfoOption option);

    public void OnShowListOptions(DebugInfoOption option) {
        showListOptions = !showListOptions;
    }

    public class DebugInfoOption {
        public string text;

        public bool   control;
        public bool   shift;
        public KeyCode key;

        public TriggerDebugInfoOptionDelegate triggerDelegate;

        /// <summary>
        /// Records whether the full combination was held on the last call; it is what lets
        /// IsTriggered react to a release instead of a hold.
        /// </summary>
        private bool keyPressed;
        
        public DebugInfoOption(KeyCode key, bool control, bool shift, string text, TriggerDebugInfoOptionDelegate triggerDelegate) {
            this.text            = text;
            this.control         = control;
            this.shift           = shift;
            this.key             = key;
            this.triggerDelegate = triggerDelegate;
        }

        /// <summary>
        /// With key F1, control true and shift false, this builds "Ctrl + F1 - " followed by the
        /// text.
        /// </summary>
        public string ComposeMessage() {
            string message = String.Empty;
            if (control) {
                message += "Ctrl + ";
            }
            if (shift) {
                message += "Shift + ";
            }
            message += key.ToString();
            message += " - ";
            message += text;

            return message;
        }

        /// <summary>
        /// Fires once on release, not on press. If F1 is held for two frames and then let go, the
        /// calls return false, false, then true. Letting go of a required modifier while the key is
        /// still down also counts as a release. Extra modifiers are not rejected, so Ctrl+F1 also
        /// satisfies an option that needs plain F1.
        /// </summary>
        public bool IsTriggered() {
            bool controlPressed = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            // While the combination was held last frame, it stays held or it has just been
            // released; returning the negation gives true exactly on that release frame.
            if (keyPressed) {
                keyPressed = Input.GetKey(key) && (!control || controlPressed) && (!shift || shiftPressed);
                return !keyPressed;
            }

            // A fresh press only arms the state, so the callback cannot fire on the first frame.
            keyPressed = Input.GetKey(key) && (!control || controlPressed) && (!shift || shiftPressed);
            return false;
        }
    }
}
