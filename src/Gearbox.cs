/*
 * Models a gearbox with reverse (-1), neutral (0) and forward gears 1..N, where gear n uses
 * gearRatios[n-1]. It turns engine torque into wheel torque through the gear ratio, differential
 * ratio and efficiency, and gives Engine the ratio it uses to derive rpm from wheel speed. Shifts
 * start a timed change that disengages the engine, except a shift out of neutral. With
 * automaticGearbox on, Update picks gears from engine rpm, throttle, brake and speed, and waits
 * minTimeBetweenGearChanges between shifts. SetupGearbox must run after the car's engine is
 * assigned, because the shift thresholds come from its rpm range.
 */
using UnityEngine;




[System.Serializable]

public class Gearbox {

    /// <summary>
    /// Forward speed along the car's z axis at or below which braking in neutral engages reverse.
    /// </summary>
    private const float MinSpeedToAllowEngagingBackGear = 1f;
    

    public float gearChangeTime = 0.2f;

    public float minTimeBetweenGearChanges = 0.3f;
    
    /// <summary>
    /// Fraction of torque that reaches the wheels; it scales torque in
    /// ConvertEngineTorqueToWheelsTorque but not the ratio Engine uses for rpm.
    /// </summary>
    public float transmissionEfficiency = 0.75f;

    public float differentialRatio = 3.5f;

    public float[] gearRatios = { 2.66f, 1.78f, 1.30f, 1.0f, 0.74f, 0.50f };

    public bool automaticGearbox = true;

    /// <summary>
    /// These two values are fractions of the way from the engine's min to max rpm, turned into
    /// absolute thresholds in SetupGearbox.
    /// </summary>
    public float rpmsPercToShiftUp = 0.95f;

    public float rpmsPercToShiftDown = 0.50f;

    public float effectsDuration = 0.1f;

    public Color effectsColor = new Color(1.0f, 0.9f, 0.5f, 1.0f);
    


    internal bool EngineEngaged {

        get {

            // False in neutral and during a timed shift, so Engine then lets rpm drift and sends
            // no torque.
            return (currentGear != 0 && !changingGear);

        }

    }

    internal int currentGear;

    internal bool changingGear;

    internal float TotalDifferentialRatio {

        get {

            float ratio;

            if (currentGear < 0) {

                // Reverse reuses the first gear ratio negated, so the rpm and torque derived from
                // it change sign.
                ratio = -gearRatios[0]; //rear

            }

            else {

                if (currentGear == 0 || changingGear) //neutral && clutch pedal

                    ratio = 0;

                else

                    ratio = gearRatios[currentGear-1]; //first gear is 0 in array

            }



            // E.g. second gear gives 1.78 × 3.5 = 6.23, while neutral or a shift in progress gives
            // 0.
            return ratio * differentialRatio;

        }

    }



    [HideInInspector]

    private Car car;

    [HideInInspector]

    private Engine engine;

    private float engagingTimer;

    private float rpmsToShiftUp;

    private float rpmsToShiftDown;

    /// <summary>
    /// Not cleared by SetupGearbox or Reset, so it keeps counting from the last shift.
    /// </summary>
    private float timeSinceLastGearChange;





    public event GearboxDelegate GearShiftedUp;
    public event GearboxDelegate GearShiftedDown;



    public void SetupGearbox(Car car) {

        // Needs at least two forward gears.
        DebugUtils.Assert(gearRatios != null && gearRatios.Length > 1, "Invalid gear box setup");

        DebugUtils.Assert(car != null, "car needs to be initialized and not null");
        
        this.car = car;
        engine = car.engine;

        currentGear = 0;

        changingGear = false;

        engagingTimer = 0;        

        // With a range of 1000 to 7000 rpm: shift up at 1000 + 6000 × 0.95 = 6700 and down at 1000
        // + 6000 × 0.5 = 4000.
        rpmsToShiftUp = engine.minEngineRPM + ((engine.maxEngineRPM - engine.minEngineRPM) * rpmsPercToShiftUp);

        rpmsToShiftDown = engine.minEngineRPM + ((engine.maxEngineRPM - engine.minEngineRPM) * rpmsPercToShiftDown);

    }



    public void Update(float deltaTime) {

        timeSinceLastGearChange += deltaTime;



        // Automatic shifting waits until a timed change finishes.
        if (changingGear) {

            engagingTimer += deltaTime;

            if (engagingTimer >= gearChangeTime) {

                changingGear = false;

                engagingTimer = 0;

            }

        }

        else if (automaticGearbox) {

            UpdateAutomaticGearbox();

        }

    }



    public float ConvertEngineTorqueToWheelsTorque(float torque) {
        float ratio = TotalDifferentialRatio * transmissionEfficiency;

        // E.g. 100 of engine torque in second gear gives 100 × 6.23 × 0.75 ≈ 467 at the wheels.
        return torque * ratio;
    }

    

    public void Reset() {

        currentGear = 0;

        changingGear = false;

        engagingTimer = 0;

    }



    public void DebugRender(Vector2 topLeft) {

        Color White = new Color(1, 1, 1), Gray = new Color(0.25f, 0.25f, 0.25f);



        // Rows are drawn downward 0.022 apart in this order: ratios, reverse, neutral, then each
        // forward gear, with the current gear in white.
        Vector2 textPos = topLeft;

        DrawHelper.DrawText("differential ratio = " + differentialRatio + ", transmission efficiency = " + transmissionEfficiency, textPos);

        textPos.y -= 0.022f;

        DrawHelper.DrawText("total ratio = " + TotalDifferentialRatio + "(with efficiency = " + TotalDifferentialRatio * transmissionEfficiency + ")", textPos);

        

        textPos.y -= 0.022f;

        Color c = (currentGear == -1) ? White : Gray;

        DrawHelper.DrawText("Rear" + " - " + (-gearRatios[0]), textPos, c);



        textPos.y -= 0.022f;

        c = (currentGear == 0) ? White : Gray;

        DrawHelper.DrawText("Stop - 0.0", textPos, c);



        textPos.y -= 0.022f;

        for (int i = 0; i < gearRatios.Length; ++i) {

            string gearNumber = (i+1).ToString();    



            c = (currentGear == i+1) ?  White : Gray;

            DrawHelper.DrawText(gearNumber + " gear" + " - " + gearRatios[i] , textPos, c);



            textPos.y -= 0.022f;

        }



        // Progress of the current shift from 0 to 1, drawn as a bar beside the gear list.
        float prog = Mathf.Clamp01(engagingTimer / gearChangeTime);

        Vector2 p0 = new Vector2(topLeft.x + .1f, topLeft.y - .044f);

        Vector2 p1 = new Vector2(topLeft.x + .1f + .025f, textPos.y);

        DrawHelper.DrawVerticalFillingBar(p0, p1, prog, Color.blue);



        textPos.x += 0.075f;

        DrawHelper.DrawText("engaging timer = " + engagingTimer, textPos);

    }



    private void UpdateAutomaticGearbox() {

        //first condition makes sure we dont constantly change down and up without waiting for the torque impulse to act.
        
        if (timeSinceLastGearChange < minTimeBetweenGearChanges && currentGear != 0) {

            // Returning skips all shifting this frame; neutral is exempt, so leaving it is never
            // delayed.
            return;

        }



        //This could be written much smaller but prefer to maintain readability

        if (currentGear > 0) {

            // Upshift is checked first; a downshift is considered only when no upshift is due.
            if (MustShiftGearUp()) {

                ShiftGearUp();

            }

            else if (engine.rpm <= rpmsToShiftDown) {


                // we dont move back into 0 gear (neutral) until we lift off the throttle or rest in the ground

                if (currentGear > 1 || car.Throttle == 0f) { 

                    ShiftGearDown();

                }		

            }

        }

        else if (currentGear == 0 && car.Throttle > 0) {

            // In neutral, throttle engages first gear at once, since a shift out of neutral starts
            // no timed change.
            ShiftGearUp();

        }

        else if (currentGear == 0 && car.relativeVelocity.z <= MinSpeedToAllowEngagingBackGear && car.Brake > 0f) {

            // In neutral, braking while nearly stopped or rolling backwards engages reverse.
            ShiftGearDown();

        }

        else if (currentGear < 0 && engine.rpm <= rpmsToShiftDown && car.Brake == 0f) {

            // Reverse returns to neutral once rpm is at or below the downshift threshold and the
            // brake is released.
            ShiftGearUp();

        }

    }



    private bool MustShiftGearUp() {

        float avgDriveWheelsGroundAngVel = GetAverageDriveWheelsGroundAngVel();

        float driveWheelsRPM = avgDriveWheelsGroundAngVel * WheelSim.radToRPMFactor;

        // Estimates rpm from ground speed under the wheels rather than from their spin, so
        // spinning wheels alone do not trigger an upshift.
        float engineRPM = driveWheelsRPM * car.gearbox.TotalDifferentialRatio; 

        bool mustShiftUp = (engineRPM >= rpmsToShiftUp);

        return mustShiftUp;

    }



    private float GetAverageDriveWheelsGroundAngVel() {

        float avgGroundAngVel = 0f;

        int wheelsCount = 0;

        // Reads the first four wheels, driven or not, so car.wheels needs at least four entries;
        // airborne wheels are skipped, and with none the result is 0.
        for (int i = 0; i < 4; ++i) {

            if (car.wheels[i].collider.IsGrounded) {
                avgGroundAngVel += car.wheels[i].collider.GroundFwdSpeed / car.wheels[i].collider.radius;
                ++wheelsCount;
            }

        }

        if (wheelsCount > 1) avgGroundAngVel /= wheelsCount;

        return avgGroundAngVel;

    }



    public void ShiftGearUp() {

        // Top gear is gearRatios.Length, where shifting up does nothing; from reverse this lands
        // in neutral.
        if (currentGear < gearRatios.Length) {

            //check if going to widh (from N to 1)

            if (currentGear != 0) {

                // Only a shift out of neutral skips the timed change.
                changingGear = true;

                engagingTimer = 0;

            }

            

            currentGear++;

            
            // The flame plays only on reaching second gear or higher.
            if (car.boostFX != null && currentGear > 1) {
                car.boostFX.PlayExhaustFlame(effectsDuration, effectsColor);

            }



            // Restarts the wait that UpdateAutomaticGearbox enforces between shifts.
            timeSinceLastGearChange = 0;

            
            if(GearShiftedUp != null)
                GearShiftedUp.Invoke(this);
        }

    }



    public void ShiftGearDown() {

        // Reverse (-1) is the lowest gear.
        if (currentGear > -1) {

            //check if going to neutral (from 1 to N)

            if (currentGear != 0) {

                // Only the shift from neutral into reverse skips the timed change.
                changingGear = true;

                engagingTimer = 0;

            }

            currentGear--;

            timeSinceLastGearChange = 0;


            if (GearShiftedDown != null)
                GearShiftedDown.Invoke(this);
        }
    }

}
