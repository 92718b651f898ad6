/*
 * Names the three race camera views, with Count marking their number.
 */
using UnityEngine;

public enum CameraType
{
    TopDown = 0,
    Far,
    Close,

    Count
}
