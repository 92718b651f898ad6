/*
 * Curve shapes available for interpolation, ending with Count for their number.
 */
using UnityEngine;

public enum InterpolationType
{
	Linear,
	Quadratic,
	Sine,
	Quadratic2,
	QuadraticOver,
	LinearSine,
	QuadraticSine,
	
	Count
}
