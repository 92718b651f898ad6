/*
 * Lists the ways a fade can be applied: none, alpha, offset or quadratic offset.
 */
using UnityEngine;

public enum FadingType
{
	None,
	Alpha,
	Offset,
	QuadraticOffset
}
