/*
 * Track editor interaction modes, and the delegate signature that passes a TrackEditorLogic.
 */
using UnityEngine;

public enum TrackEditorMode
{
	Default = 0,
	ObjectSelected,
	Creating,
	Transforming,
	MovingCamera,
	
	Count
}

public delegate void TrackEditorLogicDelegate(TrackEditorLogic logic);
