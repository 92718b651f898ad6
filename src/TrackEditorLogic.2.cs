/*
 * Lists the edge-detection post-effect options and the kinds of object the editor handles.
 */
using UnityEngine;

public enum EdgeDetectPostProcessEffect
{
	Fast = 0,
	Detailed,
	DetailedNormal
}

public enum EditorObjectType
{
	StaticObject = 0,
	DynamicObject,
	TrackNode,
	PickUp,
	Checkpoint
}
