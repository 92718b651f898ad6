/*
 * Drives a car with full throttle and no other input on every update, and reports its type as
 * InputType.StatsGathering.
 */
using UnityEngine;

#region StatsGatheringController

/// <summary>
/// StatsGatheringController.
/// </summary>
public class StatsGatheringController : BaseInputController
{
    public StatsGatheringController(Car car) : base(car)
    {
    }

    public override InputType Type
    {
        get { return InputType.StatsGathering; }
    }

    public override void UpdateInputs()
    {
        //Acceleration max
        throttle = 1.0f;
        brake = 0.0f;
        steering = 0.0f;
        handbrake = false;

        triggerBoost = false;
        triggerPowerUp = false;
    }
}

#endregion //StatsGatheringController
