/*
 * Reports its type as InputType.WiiUDRC and looks up the scene's CameraManager when constructed.
 * Its UpdateInputs only raises a debug assertion and sets no inputs.
 */
using System;

using UnityEngine;

#region WiiUDRCController

public class WiiUDRCController : BaseInputController
{
    public WiiUDRCController(Car car) : base(car)
    {
        cameraManager = UnityEngine.Object.FindObjectOfType(typeof(CameraManager)) as CameraManager;
    }

    public override InputType Type
    {
        get { return InputType.WiiUDRC; }
    }

    private CameraManager cameraManager;

    private Vector2 camDirection = Vector2.zero;

    public override void UpdateInputs()
    {
        DebugUtils.Assert(false, "This type of controller should be accessible only on WiiU builds!");
    }

}

#endregion //WiiUDRCController
