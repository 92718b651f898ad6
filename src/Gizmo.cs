/*
 * Each frame, scales the gizmo uniformly in proportion to the editor camera's orthographic size.
 */
using UnityEngine;

public class Gizmo : MonoBehaviour 
{
    private TrackEditorCamera editorCam;
    public float camSizeForDefaultScale = 50.0f;

    void Start()
    {
        editorCam = FindObjectOfType(typeof(TrackEditorCamera)) as TrackEditorCamera;
    }

    void Update()
    {
        UpdateScale();
    }

    private void UpdateScale()
    {
        Camera mainC = editorCam.camera;
        float camSize = mainC.orthographicSize;

        // For example, a camera size of 100 against the default 50 gives a scale of 2.
        float gizmoRatio = camSize / camSizeForDefaultScale;

        transform.localScale = new Vector3(gizmoRatio, gizmoRatio, gizmoRatio);
    }
}
