/*
 * Shows six stat bars for a car and can slide the panel between its starting local position and
 * that position plus hideOffset. HideStats sets up an interpolator, and Update applies it each
 * frame while it is active. UpdateCarStats looks a car up by name in the vehicle table and
 * animates each bar to its stat over barChangeTime.
 */
using UnityEngine;

/// <summary>
/// Car stats controller.
/// </summary>
public class CarStatsController : MonoBehaviour
{
    public bool startHidden = false;
    /// <summary>
    /// Records the target state. It changes immediately, even though the slide takes
    /// hidingDuration.
    /// </summary>
    private bool hidden;
    public bool Hidden { get { return hidden; } }

    public UIStatBarController accelerationBar;
    public UIStatBarController topSpeedBar;
    public UIStatBarController handlingBar;
    public UIStatBarController weightBar;
    public UIStatBarController driftBar;
    public UIStatBarController boostBar;

    private Vector3 initialPos;
    private TimedVector3Interpolator posInterpolator;
    public Vector3 hideOffset = new Vector3(0, 0, 0);
    public float hidingDuration = 0.5f;
    public InterpolationType hidingInterpolationType = InterpolationType.Quadratic;



    public float barChangeTime = 0.5f;

    void Start()
    {
        posInterpolator = new TimedVector3Interpolator();

        // Captured before the hide offset is applied, so it always holds the shown position.
        initialPos = transform.localPosition;

        hidden = startHidden;
        if (hidden)
        {
            transform.localPosition += hideOffset;
        }
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;

        if (posInterpolator.Active)
        {
            transform.localPosition = posInterpolator.Update(deltaTime);
        }
    }

    public void HideStats(bool hide)
    {
        // The interpolator is created in Start, so calls made before Start are ignored rather than
        // queued.
        if (posInterpolator == null)
            return;

        // A repeated request for the same state is ignored. A reversal in the middle of a slide
        // starts from the current position, so the panel turns back without jumping.
        if (hidden != hide)
        {
            hidden = hide;
            if (hide)
            {
                posInterpolator.Init(transform.localPosition, initialPos + hideOffset, hidingDuration);
            }
            else
            {
                posInterpolator.Init(transform.localPosition, initialPos, hidingDuration);
            }
        }
    }

    public void UpdateCarStats(string carName)
    {
        VehiclesTable vehiclesDB = GameDatabase.Instance.Vehicles;
        VehiclesTable.VehicleEntry car = vehiclesDB[carName];

        UpdateCarStats(car);
    }

    public void UpdateCarStats(VehiclesTable.VehicleEntry car)
    {
        // A null entry, for example from a name missing in the table, leaves the bars unchanged.
        if (car == null)
            return;

        accelerationBar.ChangeBarValue(car.statAcceleration, barChangeTime, true);
        topSpeedBar.ChangeBarValue(car.statTopSpeed, barChangeTime, true);
        handlingBar.ChangeBarValue(car.statHandling, barChangeTime, true);
        weightBar.ChangeBarValue(car.statWeight, barChangeTime, true);
        driftBar.ChangeBarValue(car.statDrifting, barChangeTime, true);
        boostBar.ChangeBarValue(car.statBoost, barChangeTime, true);
    }
}
