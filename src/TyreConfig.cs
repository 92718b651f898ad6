/*
 * Serializable set of tyre tuning numbers. It holds slip and friction values at the extremum and
 * asymptote points for forward, sideways and handbrake grip. It also holds min and max value pairs
 * with a speed field for the minimum, and a steering threshold for extra lateral friction. It
 * holds data only and computes nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class TyreConfig
{
    public float tyreEfficiency = 1.0f;
    public float forwardAsymptoteSlip = 1.0f;
    public float forwardExtremumSlip = 0.25f;
    public float sidewaysAsymptoteSlip = 1.0f;
    public float sidewaysExtremumSlip = 0.25f;
    public float forwardFrictionExtremumValue = 10.0f;
    public float forwardFrictionAsymptoteValue = 5.0f;
    public float speedForMinSidewaysFriction = 200.0f;
    public float sidewaysFrictionExtremumMaxValue = 12.0f;
    public float sidewaysFrictionExtremumMinValue = 7.0f;
    public float sidewaysFrictionAsymptoteMaxValue = 10.0f;
    public float sidewaysFrictionAsymptoteMinValue = 5.0f;
    public float speedForMinHandbrakeFriction = 200.0f;
    public float handbrakeFrictionExtremumMaxValue = 4.0f;
    public float handbrakeFrictionExtremumMinValue = 1.0f;
    public float handbrakeFrictionAsymptoteMaxValue = 2.0f;
    public float handbrakeFrictionAsymptoteMinValue = 0.75f;
    public float extraLateralFrictionNoSteering = 1.25f;
    public float steeringForNoExtraLatFriction = 0.1f;
}
