/*
 * Simulates engine speed and the torque it sends to the drive wheels, with a traction control
 * (ESP) that cuts throttle when the drive wheels slip. SetupEngine must run first: it links the
 * car and its gearbox and builds the rpm-to-torque function. Each Update sets rpm in one of two
 * ways. With a gear engaged and a drive wheel grounded, rpm follows the wheels through the gearbox
 * ratio; otherwise it rises or falls freely. Update then runs the slip check and clamps rpm to its
 * range. GetTorqueOnDriveWheels turns rpm, throttle and the slip multiplier into wheel torque
 * through the gearbox.
 */
using UnityEngine;





[System.Serializable]

public class Engine {

    /// <summary>
    /// Lowest fraction of throttle kept, reached when slip hits the asymptote slip of the forward
    /// friction curve.
    /// </summary>
    public const float ESPMaxThrottleMultiplier = 0.2f;

    
    public float torqueMultiplier = 300;

    /// <summary>
    /// Torque samples across the range minEngineRPM to maxEngineRPM; they feed torqueFn in
    /// SetupEngine.
    /// </summary>
    public float[] torqueFunction = { 0.6f, 0.8f, 0.9f, 1f, 0.85f };

    public float minEngineRPM = 1000;

    public float maxEngineRPM = 7000;

    /// <summary>
    /// Used as the free fall rate when disengaged or off throttle, as the free rise rate scaled by
    /// throttle while airborne, and as the ESP cut rate.
    /// </summary>
    public float rpmLostPerSecondWhenDisengaged = 10000f;



    public bool isESPEnabled = true;



    [HideInInspector]

    private Car car;

    [HideInInspector]

    private Gearbox gearbox;
    

    internal float rpm;

    private LinearFunction torqueFn;

    internal float throttleTorqueApplied; //debug render purposes only

    internal float brakeTorqueApplied; //debug render purposes only

    private bool espActive;
    /// <summary>
    /// Set on every UpdateESP call, where 1 means no cut; GetTorqueOnDriveWheels uses the value
    /// from the last Update.
    /// </summary>
    private float espThrottleMultiplier = 1.0f;

    public bool ESPActive {
        get {
            return espActive;
        }
    }



    public void SetupEngine(Car car) {

        this.car = car;

        gearbox = car.gearbox;

        rpm = minEngineRPM;

        // Built only here, so later edits to torqueFunction, the rpm limits or torqueMultiplier
        // need SetupEngine to run again.
        torqueFn = new LinearFunction(torqueFunction, minEngineRPM, maxEngineRPM, 0, torqueMultiplier);

    }



    public void Update(float deltaTime) {



        if (gearbox.EngineEngaged) {

            bool anyDriveWheelGrounded = false;

            float driveWheelRPM = AverageDriveWheelsRPM(out anyDriveWheelGrounded);

            if (anyDriveWheelGrounded) { 

                float totalRatio = gearbox.TotalDifferentialRatio;

                // Engine locked to the wheels: e.g. 200 wheel rpm in first gear (2.66 × 3.5 =
                // 9.31) gives about 1862 rpm before clamping.
                rpm = driveWheelRPM * totalRatio;

            }

            else {

                // Airborne with a gear in: throttle raises rpm at up to
                // rpmLostPerSecondWhenDisengaged per second, while no throttle makes it fall at
                // that full rate.
                float throttle = car.Throttle > 0 ? car.Throttle : -1f;

                float disengagedRPMLoss = rpmLostPerSecondWhenDisengaged * throttle;

                rpm += disengagedRPMLoss * deltaTime;

            }

        }

        else {

            rpm -= rpmLostPerSecondWhenDisengaged * deltaTime;

        }



        // Runs before the clamp, so its rpm cut also stays inside the range.
        UpdateESP(deltaTime);



        rpm = Mathf.Clamp(rpm, minEngineRPM, maxEngineRPM);

    }



    public float GetTorqueOnDriveWheels() {

        if (!gearbox.EngineEngaged) { //changing gear or shifted to neutral, no torque on driven wheels

            throttleTorqueApplied = 0f;

        }

        else { 

            float throttle = car.Throttle;

            if (gearbox.currentGear < 0) {

                // Reverse is driven by the brake input, and the negative reverse ratio makes the
                // resulting wheel torque negative.
                throttle = car.Brake;

            }



            throttle *= espThrottleMultiplier;



            // E.g. throttle 1 cut to 0.6 by slip gives 60% of the torque the function returns at
            // the current rpm.
            float engineTorque = throttle * torqueFn.GetValue(rpm);

            throttleTorqueApplied = gearbox.ConvertEngineTorqueToWheelsTorque(engineTorque);        

        }



        return throttleTorqueApplied;

    }



    public void DebugRender() {

        torqueFn.DebugRender(0.7f, 0.95f, 0.95f, .7f, rpm);

        DrawHelper.DrawText("RPM = " + rpm, .7f, 0.675f);

        DrawHelper.DrawText("Wheels Torque = " + throttleTorqueApplied, .7f, 0.650f);

        DrawHelper.DrawText("Brake Torque = " + brakeTorqueApplied, .825f, 0.650f);

        DrawHelper.DrawText("Speed = " + Utils.MsToKmh(car.groundSpeed), .7f, 0.625f);

        Color espcol = espActive ? Color.green : Color.gray;

        DrawHelper.DrawText("ESP", .8f, .7f, espcol);

    }



    internal float AverageDriveWheelsRPM(out bool anyDriveWheelGrounded) {

        anyDriveWheelGrounded = false;

        int wheelsCount = 0;

        float driveWheelsRPM = 0f;

        foreach (var wheel in car.wheels) {

            if (wheel.driveWheel) {

                if (wheel.collider.IsGrounded) {

                    anyDriveWheelGrounded = true;

                    ++wheelsCount;

                    driveWheelsRPM += wheel.collider.RPM;

                }

            }

        }

        // Only grounded drive wheels count. With none it returns 0 and the flag stays false; with
        // one, the sum already equals that wheel's rpm.
        if (wheelsCount > 1)
            driveWheelsRPM /= (float)wheelsCount;

        return driveWheelsRPM;

    }



    public void Reset() {

        rpm = minEngineRPM;

    }
    

    private void UpdateESP(float deltaTime) {

        espActive = false;
        
        espThrottleMultiplier = 1.0f;



        if (!isESPEnabled) {

            return;

        }



        float averageFwdSlip = GetAverageDriveWheelsFwdSlip();

        // Slip past the friction curve's extremum counts as wheel spin.
        espActive = averageFwdSlip > car.forwardWheelFrictionCurve.extremumSlip;

        if (espActive) {

            // Maps slip between extremum and asymptote to 0..1. E.g. extremum 0.4, asymptote 0.8
            // and slip 0.6 give 0.5, so the multiplier is lerp(1, 0.2, 0.5) = 0.6.
            float slipModifier = (averageFwdSlip - car.forwardWheelFrictionCurve.extremumSlip) / (car.forwardWheelFrictionCurve.asymptoteSlip - car.forwardWheelFrictionCurve.extremumSlip);

            slipModifier = Mathf.Clamp01(slipModifier);

            espThrottleMultiplier = Mathf.Lerp(1.0f, ESPMaxThrottleMultiplier, slipModifier);

            //we reduce it so the vehicle always hold the wheels at the limit.

            rpm -= rpmLostPerSecondWhenDisengaged * deltaTime;

        }

    }



    private float GetAverageDriveWheelsFwdSlip() {

        int wheelsCount = 0;

        float driveWheelsSlip = 0f;

        // Unlike the rpm average, airborne drive wheels are included here.
        for (int w = 0; w < car.wheels.Length; ++w) {

            if (car.wheels[w].driveWheel) {

                driveWheelsSlip += car.wheels[w].collider.ForwardSlip;

                ++wheelsCount;

            }

        }

        if (wheelsCount > 1)

            driveWheelsSlip /= (float)wheelsCount;



        return driveWheelsSlip;

    }

}
