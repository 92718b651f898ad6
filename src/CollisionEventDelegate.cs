/*
 * Callback signature that forwards a Unity Collision to a subscribed handler.
 */
using UnityEngine;

public delegate void CollisionEventDelegate( Collision collision );
