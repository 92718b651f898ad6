/*
 * Drives a remote player's car from the most recent PlayerUpdateMessage. Inputs are copied from
 * that message while it is less than MaxTimeToMaintainMessageActive seconds old in race time, and
 * they are zero otherwise. SetLastPlayerUpdate keeps only newer messages and marks the prediction
 * dirty. The Predicted properties call PredictState lazily, and it extrapolates the position
 * linearly from the message's velocity. MaxOffsetFromPredictedPos gives a distance tolerance that
 * grows with the message's age.
 */
using System;
using System.Linq;

using UnityEngine;

#region OnlineController

public class OnlineController : BaseInputController
{

    public OnlineController(Car car) : base(car)
    {
        aiPlayer = car.GetComponent<AIPlayer>();
    }

    public override InputType Type
    {
        get { return InputType.Online; }
    }

    #region LastPlayerUpdate

    public float LastPlayerUpdateTime { get { return lastPlayerUpdateTime; } }
    public PlayerUpdateMessage LastPlayerUpdate { get { return lastPlayerUpdate; } }
    /// <summary>
    /// For example, at race time 10.0 a message stamped after 9.0 counts as valid, and one stamped
    /// at 9.0 or earlier does not.
    /// </summary>
    public bool IsLastPlayerUpdateValid { get { return lastPlayerUpdate != null && lastPlayerUpdateTime > car.raceManager.RaceTime - MaxTimeToMaintainMessageActive; } }
    private float MaxOffset { get { return MaxTimeToMaintainMessageActive * timeToOffsetFactor; } }

    #endregion //LastPlayerUpdate

    #region PredictedState

    public bool PredictionDirty { get { return predictionDirty; } }
    /// <summary>
    /// Recomputed only while the dirty flag is set, and only SetLastPlayerUpdate sets it. The
    /// cached values therefore do not advance with race time on their own; calling PredictState
    /// refreshes them.
    /// </summary>
    public Vector3 PredictedPos { get { if (predictionDirty) { PredictState(); } return predictedPos; } }
    public Vector3 PredictedEulerAngles { get { if (predictionDirty) { PredictState(); } return predictedEulerAngles; } }
    public Vector3 PredictedVelocity { get { if (predictionDirty) { PredictState(); } return predictedVelocity; } }
    public Vector3 PredictedAngularVelocity { get { if (predictionDirty) { PredictState(); } return predictedAngularVel; } }

    #endregion //PredictedState

    public override void UpdateInputs()
    {
        if (IsLastPlayerUpdateValid)
        {
            // The message supplies throttle, brake, steering and handbrake.
            lastPlayerUpdate.UpdateInputs(out throttle, out brake, out steering, out handbrake);
        }
        else
        {
            throttle = 0.0f;
            brake = 0.0f;
            steering = 0.0f;
            handbrake = false;
        }


        // Boost and power-up are never triggered by this controller.
        triggerBoost = false;
        triggerPowerUp = false;               
    }

    private OnlineLobby lobby = null;
    private AIPlayer aiPlayer = null;


    #region Prediction
    
    public const float MaxTimeToMaintainMessageActive = 1.0f;

    private float minOffset = 0.5f;
    private float timeToOffsetFactor = 10.0f;

    private float lastPlayerUpdateTime = 0.0f;
    private PlayerUpdateMessage lastPlayerUpdate = null;

    private Vector3 predictedPos;
    private Vector3 predictedEulerAngles;
    private Vector3 predictedVelocity;
    private Vector3 predictedAngularVel;

    public float MaxOffsetFromPredictedPos()
    {
        float currentTime = car.raceManager.RaceTime;
        float timeOffset = currentTime - lastPlayerUpdateTime;

        // The tolerance grows by 10 units for each second of message age and never drops below
        // 0.5. For example, 0.02 s gives 0.2, raised to 0.5, and 0.3 s gives 3.0.
        float offset = timeOffset * timeToOffsetFactor;
        offset = Mathf.Max(offset, minOffset);
        return offset;
    }

    public void SetLastPlayerUpdate(float time, PlayerUpdateMessage msg)
    {
        // Messages older than the stored one are dropped, and a message with an equal time
        // replaces it.
        if (time >= lastPlayerUpdateTime)
        {
            lastPlayerUpdateTime = time;
            lastPlayerUpdate = msg;

            predictionDirty = true;
        }
    }

    private bool predictionDirty = true;

    public void PredictState()
    {
        if (!IsLastPlayerUpdateValid)
        {
            // Without a valid message, the prediction is simply the car's current transform and
            // rigidbody state.
            predictedPos = car.transform.position;
            predictedEulerAngles = car.transform.eulerAngles;
            predictedVelocity = car.rigidbody.velocity;
            predictedAngularVel = car.rigidbody.angularVelocity;

            predictionDirty = false;
            return;
        }
        
        //Position
        Vector3 pos = lastPlayerUpdate.Position;
        Vector3 eulerAngles = lastPlayerUpdate.EulerAngles;
        Vector3 vel = lastPlayerUpdate.Velocity;
        Vector3 angularVel = lastPlayerUpdate.AngularVelocity;


        float currentTime = car.raceManager.RaceTime;
        // When race time has not passed the message time, the message values are used unchanged.
        if (currentTime <= lastPlayerUpdateTime)
        {
            predictedPos = pos;
            predictedEulerAngles = eulerAngles;
            predictedVelocity = vel;
            predictedAngularVel = angularVel;

            predictionDirty = false;

            return;
        }

        float timeOffset = currentTime - lastPlayerUpdateTime;
        Vector3 angularVelDeg = angularVel * Mathf.Rad2Deg;

        // Only the position is extrapolated. For example, with position (0,0,0), velocity (10,0,0)
        // and 0.2 s elapsed the result is (2,0,0). Rotation and both velocities are kept as
        // received.
        predictedPos = pos + vel * timeOffset;
        predictedEulerAngles = eulerAngles;
        predictedVelocity = vel;
        predictedAngularVel = angularVel;

        predictionDirty = false;

    }

    #endregion //Prediction
}

#endregion //OnlineController
