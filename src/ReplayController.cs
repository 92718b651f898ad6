/*
 * Drives a car from recorded replay data. Each UpdateInputs asks the ReplayManager for the
 * interpolated inputs at this car's player index, including the boost and power-up triggers. It
 * reports its type as InputType.AI.
 */
using UnityEngine;

#region ReplayController

/// <summary>
/// ReplayController.
/// </summary>
public class ReplayController : BaseInputController
{
    private ReplayManager replayManager;

	public ReplayController(Car car, ReplayManager replayManager) : base(car)
	{
	    this.replayManager = replayManager;
	}

	public override InputType Type
	{
		get { return InputType.AI; }
	}

    public override void UpdateInputs()
	{
        replayManager.GetInterpolatedPlayerInputs(car.logicPlayer.playerIndex,
                                                    out throttle, out brake, out steering, out handbrake,
                                                    out triggerBoost, out triggerPowerUp);
	}
}

#endregion //ReplayController
