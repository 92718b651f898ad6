/*
 * Callback signature reporting a PickUpManager together with the PickUpItem involved.
 */
using UnityEngine;

public delegate void PickUpManagerDelegate(PickUpManager manager, PickUpItem pickUp);
