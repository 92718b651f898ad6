/*
 * Lists the editor gizmo kinds and the gizmo button actions, each closed by a Count entry.
 */
using UnityEngine;

public enum GizmoButtonType
{
	None,
	Delete,
	Duplicate,
	SetStartLine,
	
	Count
}

public enum GizmoType
{
	None = -1,
	Movement,
	Movement_X_Axis,
	Movement_Y_Axis,
	Rotation,
	Scale,
	Button,
	
	Count
}
