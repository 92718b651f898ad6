/*
 * Maps a remote channel from 0 to 3 onto an InputType counted from WiiRemote1. Its UpdateInputs
 * only raises a debug assertion and sets no inputs.
 */
using System;

using UnityEngine;

#region WiiRemoteController

public class WiiRemoteController : BaseInputController
{
    public const float AccelerometerDeadZone = 0.3f;
    public const float AccelerometerMaxSteeringZone = 0.5f;

    private uint channel;

    public WiiRemoteController(Car car, uint channel) : base(car)
    {
        DebugUtils.Assert(channel < 4, "There's only support for 4 wii remotes!");
        this.channel = channel;
        // For example, channel 2 gives WiiRemote1 + 2. This depends on the WiiRemote entries in
        // InputType being consecutive.
        inputType = (InputType)((uint)InputType.WiiRemote1 + channel);
    }

    private InputType inputType = InputType.Controller1;
    public override InputType Type
    {
        get { return inputType; }
    }

    public override void UpdateInputs()
    {
        DebugUtils.Assert(false, "This type of controller should be accessible only on WiiU builds!");
    }

}

#endregion //WiiRemoteController
