/*
 * Tags its object with a gizmo type and a gizmo button type.
 */
using UnityEngine;

public class GizmoCollider : MonoBehaviour 
{
    public GizmoType gizmoType;
    public GizmoButtonType gizmoButtonType;
}
