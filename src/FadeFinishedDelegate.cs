/*
 * Callback signature for the end of a fade, telling whether it faded toward colour.
 */
using UnityEngine;

public delegate void FadeFinishedDelegate(bool fadeToColor);
