/*
 * Component that only stores a path string for a background object.
 */
using UnityEngine;

public class EditorBackground : MonoBehaviour {

    public string path = string.Empty;
}
