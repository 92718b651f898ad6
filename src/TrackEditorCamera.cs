/*
 * After this camera renders each frame, OnPostRender has the track, the start grid and the editor
 * logic draw their editor overlays in that order. All three are located once at start.
 */
using UnityEngine;

[RequireComponent(typeof (UnityEngine.Camera))]
public class TrackEditorCamera : MonoBehaviour
{
	TrackEditorLogic editorLogic;
	Track track;
	StartGrid startGrid;

	float aspectRatio;

	public float minSize = 10;
	public float maxSize = 100;
	public float sizeInc = 10;

	void Start ()
	{
		track = FindObjectOfType (typeof (Track)) as Track;
		editorLogic = FindObjectOfType (typeof (TrackEditorLogic)) as TrackEditorLogic;
		startGrid = FindObjectOfType (typeof (StartGrid)) as StartGrid;
		
		aspectRatio = (float)Screen.width / (float)Screen.height;
	}
	
	void Update ()
	{

	}
	
	void OnPostRender ()
	{
		track.RenderEditorLines ();
		startGrid.RenderEditorLines ();

		editorLogic.PostRender ();
	}

}
