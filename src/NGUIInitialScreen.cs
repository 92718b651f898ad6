/*
 * Title screen that waits for a start key or controller button. It records which device pressed it
 * as the user's preferred input, then moves to the main menu and starts the user-generated-content
 * file update. Each frame it also refreshes an optional label with the Steam connection state and
 * user name.
 */
using UnityEngine;
using XInputDotNetPure;

public class NGUIInitialScreen : NGUIBaseScreen 
{
    public UISprite startButton;
    public UISprite enterKey;
    public UILabel steamConnectionLabel;

    public override ScreenType Type
    {
        get { return ScreenType.InitialScreen; }
    }

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        UpdateFading();
        CheckInputsToStart();

        // The label is optional. When the Steam SDK instance or its API object is missing, it
        // shows Not Connected.
        if (steamConnectionLabel != null)
        {
            bool initialized = false;
            string userName = string.Empty;

            if (SteamSDK.Instance != null && SteamSDK.Instance.API != null)
            {
                var api = SteamSDK.Instance.API;
                initialized = api.Initialized;
                userName = api.UserName;
            }

            if (initialized)
            {
                steamConnectionLabel.text = "Steam Status: Connected. User: " + userName;
                steamConnectionLabel.color = Color.green;
            }
            else
            {
                steamConnectionLabel.text = "Steam Status: Not Connected";
                steamConnectionLabel.color = Color.red;
            }
        }
    }

    public override void PostActivation()
    {
        // Activation only switches the career background off; the base PostActivation is not
        // called here.
        SetCareerBackground(false);
    }

    private void CheckInputsToStart()
    {
        bool start = false;

        // All four XInput pads are read every frame, and the IsConnected checks skip any pad that
        // is not plugged in.
        var controller1State = GamePad.GetState(PlayerIndex.One);
        var controller2State = GamePad.GetState(PlayerIndex.Two);
        var controller3State = GamePad.GetState(PlayerIndex.Three);
        var controller4State = GamePad.GetState(PlayerIndex.Four);

        // Checks run in priority order, keyboard first and then pads 1 to 4. Only the first match
        // sets the preferred input, so Enter held together with pad 2's A records Keyboard.
        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.KeypadEnter))
        {
            start = true;
            GameSetupInfo.Instance.User.Options.PreferredInputType = InputType.Keyboard;
        }
        else if (controller1State.IsConnected && 
            (controller1State.Buttons.A == ButtonState.Pressed || controller1State.Buttons.Start == ButtonState.Pressed))
        {
            start = true;
            GameSetupInfo.Instance.User.Options.PreferredInputType = InputType.Controller1;
        }
        else if (controller2State.IsConnected &&
            (controller2State.Buttons.A == ButtonState.Pressed || controller2State.Buttons.Start == ButtonState.Pressed))
        {
            start = true;
            GameSetupInfo.Instance.User.Options.PreferredInputType = InputType.Controller2;
        }
        else if (controller3State.IsConnected &&
            (controller3State.Buttons.A == ButtonState.Pressed || controller3State.Buttons.Start == ButtonState.Pressed))
        {
            start = true;
            GameSetupInfo.Instance.User.Options.PreferredInputType = InputType.Controller3;
        }
        else if (controller4State.IsConnected &&
            (controller4State.Buttons.A == ButtonState.Pressed || controller4State.Buttons.Start == ButtonState.Pressed))
        {
            start = true;
            GameSetupInfo.Instance.User.Options.PreferredInputType = InputType.Controller4;
        }

        // GetKey and the pad states report held buttons on every frame. The transition is acted on
        // only while the screen is not fading out.
        if (start && !FadingOut)
        {
            menuManager.ChangeScreen(ScreenType.MainMenu);
            UGCFilesUpdater.Instance.StartUpdatingUGCFiles();
        }
    }
}
