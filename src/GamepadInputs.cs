/*
 * Holds a per-frame snapshot of one player's input. Update clears every field and then fills them
 * from the keyboard or from the XInput pad selected by the InputType. The flags mean "held this
 * frame", not "newly pressed". The axes run from -1 to 1, and vertical is negative for up on both
 * the keyboard and the stick. Callers call Update once per frame and then read the public fields.
 */
using UnityEngine;
using XInputDotNetPure;

public class GamepadInputs
{
    public bool aPressed = false;
    public bool bPressed = false;
    public bool xPressed = false;
    public bool yPressed = false;
    public float horizontal = 0.0f;
    public float vertical = 0.0f;
    public float triggers = 0.0f;
    public bool startPressed = false;
    public bool backPressed = false;

    /// <summary>
    /// Resets so that a fresh instance reads as all released before its first Update.
    /// </summary>
    public GamepadInputs()
    {
        Reset();
    }

    public void Reset()
    {
        aPressed = false;
        bPressed = false;
        xPressed = false;
        yPressed = false;
        startPressed = false;
        backPressed = false;
        vertical = 0.0f;
        horizontal = 0.0f;
        triggers = 0.0f;
    }

    /// <summary>
    /// Clearing first means any InputType whose branch sets nothing, or that no case matches,
    /// reports every button released and every axis at zero.
    /// </summary>
    public void Update( InputType inputType )
    {
        Reset();

        switch ( inputType )
        {
            case InputType.Keyboard:
                UpdateKeyboard();
                break;

            // Controller1 to Controller4 map to XInput PlayerIndex 0 to 3 through the int cast.
            case InputType.Controller1:
                UpdateController( 0 );
                break;

            case InputType.Controller2:
                UpdateController( 1 );
                break;

            case InputType.Controller3:
                UpdateController( 2 );
                break;

            case InputType.Controller4:
                UpdateController( 3 );
                break;

            case InputType.WiiRemote1:
                UpdateWiiRemote( 0 );
                break;

            case InputType.WiiRemote2:
                UpdateWiiRemote( 1 );
                break;

            case InputType.WiiRemote3:
                UpdateWiiRemote( 2 );
                break;

            case InputType.WiiRemote4:
                UpdateWiiRemote( 3 );
                break;

            case InputType.WiiUDRC:
                UpdateWiiUDRC();
                break;
        }
    }

    private void UpdateController( int index )
    {
        GamePadState gamepad = GamePad.GetState( (PlayerIndex)index );

        // Negated so that pushing the stick up gives a negative value, matching the Up arrow,
        // which subtracts 1 in UpdateKeyboard.
        vertical   = -gamepad.ThumbSticks.Left.Y;
        horizontal = gamepad.ThumbSticks.Left.X;

        aPressed = ( gamepad.Buttons.A == ButtonState.Pressed );
        bPressed = ( gamepad.Buttons.B == ButtonState.Pressed );
        xPressed = ( gamepad.Buttons.X == ButtonState.Pressed );
        yPressed = ( gamepad.Buttons.Y == ButtonState.Pressed );
        startPressed = ( gamepad.Buttons.Start == ButtonState.Pressed );
        backPressed = ( gamepad.Buttons.Back == ButtonState.Pressed );

        // Right trigger minus left trigger. For example, right 0.8 and left 0.3 give 0.5, and both
        // fully pressed give 0.
        triggers = gamepad.Triggers.Right - gamepad.Triggers.Left;
    }

    private void UpdateWiiRemote( int index )
    {
    }

    private void UpdateWiiUDRC()
    {
    }

    private void UpdateKeyboard()
    {
        // Holding Up and Down together cancels out to 0, and the same goes for Left and Right
        // below.
        vertical = 0.0f;
        if( Input.GetKey( KeyCode.UpArrow ) )
        {
            vertical -= 1.0f;
        }
        if( Input.GetKey( KeyCode.DownArrow ) )
        {
            vertical += 1.0f;
        }
        
        horizontal = 0.0f;
        if( Input.GetKey( KeyCode.LeftArrow ) )
        {
            horizontal -= 1.0f;
        }
        if( Input.GetKey( KeyCode.RightArrow ) )
        {
            horizontal += 1.0f;
        }

        // Keyboard mapping: Return acts as A, Escape as B, either Control key as X, R as Y, Space
        // as Start and Q as Back.
        aPressed = Input.GetKey( KeyCode.Return );
        bPressed = Input.GetKey( KeyCode.Escape );
        xPressed = Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl );
        yPressed = Input.GetKey( KeyCode.R );
        startPressed = Input.GetKey( KeyCode.Space );
        backPressed = Input.GetKey( KeyCode.Q );

        // The keyboard has no trigger input, so this axis stays at zero.
        triggers = 0.0f;
    }
}
