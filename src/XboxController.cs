/*
 * Reads an XInput gamepad on each update and maps the triggers, left stick and face buttons onto
 * the car's controls. It then drives rumble from collisions and boosting, and it steers the
 * third-person camera from the right stick, D-pad and LB. The car's CollisionEnter event calls
 * OnCarCrashed, which sets a rumble strength and restarts a timer that UpdateInputs fades out over
 * the following second. A disconnected pad releases every control and holds the handbrake.
 */
using System;
using System.Linq;

using UnityEngine;
using XInputDotNetPure;


#region XboxController

public class XboxController : BaseInputController
{
    public const float MinValueOfCamDirectionToUseSqr = 0.25f;
    public const float RumblingIntensityForBoost = 0.5f;

    public XboxController(Car car, int index) : base(car)
    {
        controllerIndex = index;

        // Indices 0 to 3 map to Controller1 to Controller4, and any other index keeps the default
        // Controller1.
        switch (controllerIndex)
        {
            case 0:
                inputType = InputType.Controller1;
                break;
            case 1:
                inputType = InputType.Controller2;
                break;
            case 2:
                inputType = InputType.Controller3;
                break;
			case 3:
				inputType = InputType.Controller4;
				break;
        }

        cameraManager = UnityEngine.Object.FindObjectOfType(typeof(CameraManager)) as CameraManager;

        // Whether the game is online is read once here, at construction, and not checked again.
        isOnline = GameSetupInfo.Instance.GameType == GameType.Online;

        //Vibrations!
        car.CollisionEnter += OnCarCrashed;

    }

    private int controllerIndex;

    private InputType inputType = InputType.Controller1;
    public override InputType Type
    {
        get { return inputType; }
    }

    private CameraManager cameraManager;

    //vibrations
    private float totalRumbleCollisionTime = 1.0f;
    private float fadeOffRumbleCollisionTime = 0.5f;
    /// <summary>
    /// Starts beyond totalRumbleCollisionTime, so there is no collision rumble until the first
    /// crash.
    /// </summary>
    float rumbleTimer = 10.0f;

    /// <summary>
    /// Holds both the crash strength and the last value sent to the pad. The faded value is stored
    /// back here, so during the fade each frame scales the previous frame's value.
    /// </summary>
    private float rumbleIntensity = 0.0f;

    public override void UpdateInputs()
    {
        // Casts the 0-based index straight to XInput's PlayerIndex, so index 0 addresses the first
        // pad.
        PlayerIndex playerIndex = (PlayerIndex)controllerIndex;
        GamePadState state = GamePad.GetState(playerIndex);

        if (state.IsConnected)
        {
            throttle = state.Triggers.Right;
            brake = state.Triggers.Left;
            steering = state.ThumbSticks.Left.X;
            handbrake = (state.Buttons.B == ButtonState.Pressed);
            triggerBoost = (state.Buttons.A == ButtonState.Pressed);
            triggerPowerUp = (state.Buttons.X == ButtonState.Pressed);

            forceRespawn = (state.Buttons.Y == ButtonState.Pressed);

            //Janky handbrake
            if (throttle > 0.5f && brake > 0.5f)
            {
                // Pressing both triggers past half engages the handbrake and cancels the brake,
                // while the throttle is kept.
                handbrake = true;
                brake = 0.0f;
            }

            //Vibrations

            rumbleTimer += Time.deltaTime;

            float intensity = 0.0f;
            // Rumble stays at full strength for the first 0.5 s, then fades toward 0 at 1.0 s. For
            // example, at 0.75 s fadeOffPerc is 0.5.
            if (rumbleTimer < totalRumbleCollisionTime)
            {
                intensity = rumbleIntensity;

                if (rumbleTimer > fadeOffRumbleCollisionTime)
                {
                    float fadeOffTimer = rumbleTimer - fadeOffRumbleCollisionTime;
                    float fadeOffDelta = totalRumbleCollisionTime - fadeOffRumbleCollisionTime;
                    float fadeOffPerc = fadeOffTimer / fadeOffDelta;

                    intensity = intensity * (1.0f - fadeOffPerc);
                }
            }

            if (car.boosting)
            {
                // Boosting keeps the rumble at 0.5 or more, whatever the crash state.
                intensity = Mathf.Max(intensity, RumblingIntensityForBoost);
            }

            // Vibration is sent to the pad only when the value changes.
            if (rumbleIntensity != intensity)
            {
                rumbleIntensity = intensity;

                GamePad.SetVibration(playerIndex, intensity, intensity);
            }
        }
        else
        {
            throttle = 0;
            brake = 0;
            // A disconnected pad holds the handbrake rather than releasing it.
            handbrake = true;
            steering = 0;
            triggerBoost = false;
            triggerPowerUp = false;
            forceRespawn = false;
        }

        //Update inputs for the polling rate
        UpdateCameraDirectionInputs();
    }

    private Vector2 cameraDirectionInput = Vector2.zero;

    /// <summary>
    /// Runs whether or not the pad is connected. It reads Unity Input axes whose names end in the
    /// 1-based pad number, for example "RStickHorizontal1" for index 0.
    /// </summary>
    private void UpdateCameraDirectionInputs()
    {
        int controllerNumber = controllerIndex + 1;
        string controllerStr = controllerNumber.ToString();

        cameraDirectionInput.x = Input.GetAxis("RStickHorizontal" + controllerStr);
        // The stick's vertical axis is inverted and the D-pad's is not. Both sources are added
        // together, so a component can go beyond 1.
        cameraDirectionInput.y = -1.0f * Input.GetAxis("RStickVertical" + controllerStr);

        // DPad can also control CamDirection
        cameraDirectionInput.x += Input.GetAxis("DPadHorizontal" + controllerStr);
        cameraDirectionInput.y += Input.GetAxis("DPadVertical" + controllerStr);

        if (Input.GetButton("LB" + controllerStr))
        {
            // Holding LB overrides the stick and D-pad with a fixed (0, -1) direction.
            cameraDirectionInput = new Vector2(0, -1);
        }

        if (cameraManager != null)
        {
            int selectedCameraIndex;



            // Online play always uses camera 0; otherwise the camera at the car's player index is
            // used.
            selectedCameraIndex = isOnline ? 0 : car.logicPlayer.playerIndex;

            if (cameraManager.ThirdPersonCameras != null &&
                cameraManager.ThirdPersonCameras.Length > selectedCameraIndex)
            {
                ThirdPersonCamera cam = cameraManager.ThirdPersonCameras[selectedCameraIndex];

                // A squared threshold of 0.25 means the combined input must be longer than 0.5 to
                // take over the camera.
                bool hasMovement = cameraDirectionInput.sqrMagnitude > MinValueOfCamDirectionToUseSqr;

                cam.ForceCameraDirection = hasMovement;
                cam.ForcedCameraDirection = cameraDirectionInput;
            }
        }
    }

    public void OnCarCrashed(Collision collision)
    {
        // For example, a relative speed of 10 gives 0.5, and 20 or more is capped at 1.
        float force = collision.relativeVelocity.magnitude/20.0f;
        float maxForce = 1.0f;
        float intensity = Mathf.Min(force, maxForce);
        rumbleIntensity = intensity;
        rumbleTimer = 0;
    }

}

#endregion
