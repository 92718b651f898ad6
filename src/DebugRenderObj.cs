/*
 * Abstract MonoBehaviour base whose subclasses draw their debug output through DebugRender.
 */
using UnityEngine;

public abstract class DebugRenderObj : MonoBehaviour {

    public abstract void DebugRender();
}
