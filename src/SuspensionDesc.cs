/*
 * Serializable suspension tuning: the displacement limits upperPos and lowerPos, the spring
 * stiffness, and a damper that Suspension multiplies by the car mass.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SuspensionDesc
{
    public float upperPos;
    public float lowerPos;
    public float spring;
    public float damper;

    public static SuspensionDesc DefaultSuspension
    {
        get
        {
            return new SuspensionDesc()
            {
                upperPos = -.1f,
                lowerPos = .1f,
                spring = 10000f,
                damper = 5000f
                };
        }
    }
}
