using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-car respawn detector. Each check can set stuck with its reason, and stuck stays true until
/// Reset, which CarRespawned also calls.
/// </summary>
public class CarStuckManager
{
    // We consider a car stuck if it does not move at least MinDistanceToNotStuck 
    // during TimeToRespawn seconds
    public const float MinDistanceToNotStuck = 2.0f; // In meters
    public const float MinTimeAcceleratingToGetStuck = 0.5f; // In seconds

    public const float TimeStuckToRespawn = 1.0f;

    // A car can fall of the race line for some reason. In that case, we 
    // assume the player is lost and needs to respawn
    public const float TimeOutsideToRespawn = 0.5f;

    // When a car is facing the wrong way for a sustained period of time, it gets respawned
    public const float TimeLookingWrongWayToRespawn = 1.5f;

    // Card flipped prevention
    public const float TimeFlippedToResetCar = 1.75f;

    // Stuck when a car crashes and does not recover for TimeAfterCrashToConsiderStuck seconds

    // A car is considered to have crashed if it has a speed larger than MinSpeedToNotConsiderCrashStuck
    // and it slows down below MaxSpeedToConsiderCrashStuck in less than SlowDownTimeToConsiderCrash
    public const float MinSpeedToNotConsiderCrashStuck = 75 * Utils.kmhToMs; // In m/s
    public const float MaxSpeedToConsiderCrashStuck = 30 * Utils.kmhToMs; // In m/s
    public const float SlowDownTimeToConsiderCrash = 0.25f; // In seconds
    public const float TimeAfterCrashToConsiderStuck = 0.5f;

    /// <summary>
    /// LinkUV.x below -0.1 or above 1.1 counts as off the link, a margin of 0.1 past either end of
    /// the [0, 1] range.
    /// </summary>
    public const float LowerUToBeOutside = -0.1f;
    public const float UpperUToBeOutside = 1.1f;

    private LogicPlayer player;
    private Car car;
    private bool stuck = false;
    private RespawnReason reason = RespawnReason.None;

    // Car flipped
    private float carFlippedTimer = 0.0f;

    // Stuck
    private Vector3 lastCarPos;
    private float carStuckTimer = 0.0f;
    private float carAcceleratingTimer = 0.0f;

    // Belong outside the track
    private bool outside = false;
    private float timeOutside = 0.0f;

    // Facing the wrong way
    private float lookingWrongWayTimer = 0.0f;

    // Car Crashed and still
    public struct PairTimeSpeed
    {
        public PairTimeSpeed(float time, float speed)
        {
            this.time = time;
            this.speed = speed;
        }

        public float time; // In seconds
        public float speed; // In m/s
    }
    private List<PairTimeSpeed> lastSpeeds = new List<PairTimeSpeed>();
    private float time = 0.0f;
    private bool inAfterCrashState = false;
    private float afterCrashTimer = 0.0f;

    public CarStuckManager(LogicPlayer player)
    {
        this.player = player;
        car = player.GetComponent<Car>();
        // Reset reads car.transform, so car has to be assigned before this call.
        Reset();
    }

    // Properties
    public bool Stuck
    {
        get { return stuck; }
    }

    public RespawnReason Reason
    {
        get { return reason; }
    }

    public void Reset()
    {
        stuck = false;
        reason = RespawnReason.None;

        // Car flipped
        carFlippedTimer = 0.0f;

        // Stuck
        lastCarPos = car.transform.position;
        carStuckTimer = 0.0f;
        carAcceleratingTimer = 0.0f;

        // Oustide Track
        outside = false;
        timeOutside = 0.0f;

        // Crashed and still
        inAfterCrashState = false;
        afterCrashTimer = 0.0f;
        lastSpeeds.Clear();
    }

    public void Update()
    {
        // Puzzle players do not have automatic respawn enabled
        if (!player.IsAIPlayer && !GameSetupInfo.Instance.User.Options.AutomaticRespawnsEnabled)
        {
            return;
        }

        float dt = Time.deltaTime;

        // When several checks fire in the same frame, the one run last here decides the reason.
        UpdateFlippedCarPrevention();
        UpdateCarStuck();
        UpdateOutside();
        UpdateCarLookingBackwards();
        UpdateCarCrashedAndStuck(dt);
    }

    public void CarRespawned()
    {
        Reset();
    }

    private void UpdateFlippedCarPrevention()
    {
        if (IsCarFlipped())
        {
            carFlippedTimer += Time.deltaTime;
            if (carFlippedTimer > TimeFlippedToResetCar)
            {
                stuck = true;
                reason = RespawnReason.UpsideDown;
            }
        }
        else
        {
            carFlippedTimer = 0.0f;
        }
    }

    private bool IsCarFlipped()
    {
        Transform carTransf = car.transform;
        // localEulerAngles.z is in [0, 360); a roll of more than 60 degrees either way (between 60
        // and 300) counts as flipped.
        return carTransf.localEulerAngles.z > 60.0f &&
               carTransf.localEulerAngles.z < 300.0f;
    }

    private void UpdateCarStuck()
    {
        float dt = Time.deltaTime;
        // Accelerating time is cumulative. Releasing the throttle does not clear it; only moving 2
        // m, braking or the handbrake does.
        if (car.Throttle > 0)
        {
            carAcceleratingTimer += dt;
        }

        // See if we have moved far enough with the throttle down
        float minDistanceToNotStuck = MinDistanceToNotStuck;
        float minDistSqr = minDistanceToNotStuck * minDistanceToNotStuck;
        Vector3 carPos = car.transform.position;
        // Distance is taken from the last anchor position, not per frame, so slow creeping still
        // counts as stuck until it totals 2 m. Squared values avoid a square root.
        float distSqr = (carPos - lastCarPos).sqrMagnitude;
        float brake = car.Brake;
        if (distSqr >= minDistSqr || brake > 0 || car.Handbrake)
        {
            carAcceleratingTimer = 0.0f;
            carStuckTimer = 0.0f;
            lastCarPos = carPos;
        }
        else
        {
            // With the throttle held and no 2 m of progress, respawn comes at the earliest after
            // 0.5 s + 1.0 s = 1.5 s.
            if (carAcceleratingTimer >= MinTimeAcceleratingToGetStuck)
            {
                // Check if we need to add the time to the stuck timer
                carStuckTimer += dt;
                if (carStuckTimer >= TimeStuckToRespawn)
                {
                    stuck = true;
                    reason = RespawnReason.CarStuck;
                }
            }
        }
    }

    public void UpdateCarLookingBackwards()
    {
        if (IsCarLookingBackwards())
        {
            lookingWrongWayTimer += Time.deltaTime;
            if (lookingWrongWayTimer > TimeLookingWrongWayToRespawn)
            {
                stuck = true;
                reason = RespawnReason.LookingBackwards;
            }
        }
        else
        {
            lookingWrongWayTimer = 0.0f;
        }
    }

    private bool IsCarLookingBackwards()
    {
        TrackLink currentLink = player.CurrentLink;
        float angle = Vector3.Dot(player.transform.forward, currentLink.Dir);
        // A negative dot product means the car points more than 90 degrees away from the link
        // direction.
        return angle < 0.0f;
    }

    private void UpdateOutside()
    {
        bool outsideTrack = player.LinkUV.x < LowerUToBeOutside || player.LinkUV.x > UpperUToBeOutside;

        // After TimeOutsideToRespawn seconds marked as outside, we respawn
        if (outside || outsideTrack)
        {
            // Neither the flag nor this timer is cleared when the car returns to the track; only
            // Reset clears them. Separate excursions add up, and a trigger-volume entry leads to a
            // respawn after 0.5 s.
            timeOutside += Time.deltaTime;
            if (timeOutside > TimeOutsideToRespawn)
            {
                stuck = true;
                reason = RespawnReason.OutsideTrack;
            }
        }
    }

    // External
    public void EnterOutsideTriggerVolume()
    {
        outside = true;
    }

    private void UpdateCarCrashedAndStuck(float dt)
    {
        // No sample is taken while time is paused, so the history never holds two entries with the
        // same timestamp.
        if (dt <= 0)
        {
            return;
        }

        time += dt;

        if (inAfterCrashState)
        {
            UpdateAfterCrashState(dt);
        }
        else
        {
            UpdateCheckCrash(dt);
        }
    }

    private void UpdateAfterCrashState(float dt)
    {
        // Samples keep being recorded here so the 0.25 s window is current when crash checking
        // resumes.
        float speed = car.groundSpeed;
        UpdateListLastSpeeds(speed);

        afterCrashTimer += dt;

        if (speed >= MinSpeedToNotConsiderCrashStuck) // Has recovered
        {
            inAfterCrashState = false;
            afterCrashTimer = 0.0f;
            Debug.Log("Player " + car.logicPlayer.playerIndex + " crashed but has recovered. Speed = " + Utils.MsToKmh(speed));
        }
        else if (afterCrashTimer >= TimeAfterCrashToConsiderStuck) // Stuck
        {
            stuck = true;
            reason = RespawnReason.CarCrashedAndStuck;

            inAfterCrashState = false;
            afterCrashTimer = 0.0f;
            lastSpeeds.Clear();
        }
    }

    private void UpdateCheckCrash(float dt)
    {
        float speed = car.groundSpeed;
        // Peak over the previous 0.25 s, read before this frame's sample is added. For example, 80
        // km/h in that window and 20 km/h now marks a crash.
        float highestSpeed = GetHighestLastSpeed();
        
        UpdateListLastSpeeds(speed);

        if (speed < MaxSpeedToConsiderCrashStuck &&
            highestSpeed > MinSpeedToNotConsiderCrashStuck) // Crashed
        {
            inAfterCrashState = true;
            afterCrashTimer = 0.0f;
        }
    }

    private void UpdateListLastSpeeds(float speed)
    {
        // Add the new speed
        PairTimeSpeed pair = new PairTimeSpeed(time, speed);

        // Remove the speeds that are too old
        for (int i = lastSpeeds.Count - 1; i >= 0; --i)
        {
            float dt = time - lastSpeeds[i].time;
            if (dt > SlowDownTimeToConsiderCrash)
            {
                lastSpeeds.RemoveAt(i);
            }
        }
        // The pruning above walks back to front so RemoveAt skips nothing; the new sample then
        // goes first, newest at index 0.
        lastSpeeds.Insert(0, pair);
    }

    private float GetHighestLastSpeed()
    {
        // An empty history gives 0, which never passes the crash threshold, so no crash is seen on
        // the first frame after Reset.
        float highest = 0.0f;
        for (int i = 0; i < lastSpeeds.Count; ++i)
        {
            if (lastSpeeds[i].speed > highest)
            {
                highest = lastSpeeds[i].speed;
            }
        }

        return highest;
    }
}
