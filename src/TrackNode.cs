/*
 * Marks one cross-section of the track: a position, a width and links to neighbouring nodes. The
 * edge points lie half the width to each side along the node's right axis. The node turns to face
 * the average of its incoming and outgoing directions, each frame in editor state and whenever
 * gizmos are drawn, so the edges stay square to the track.
 */
using UnityEngine;

public class TrackNode : DebugRenderObj {
	public static Color NodeColor = new Color(0.1f, 0.2f, 0.8f);
	public static Color TrackColor = new Color(0.8f, 0.1f, 0.2f);
	public static Color CenterColor = new Color(1.0f, 0.4f, 0.0f);
	public static bool RenderLogicTrack = false;

	public float width = 10.0f;
	public TrackNode next;
	public ReplayCamera replayCamera;

	internal TrackNode prev;
    private TrackEditorLogic trackEditorLogic;

    /// <summary>
    /// With the default width of 10, each edge point sits 5 units from the node's centre.
    /// </summary>
    public Vector3 LeftPos { get { return transform.position - 0.5f * width * transform.right; } }

	public Vector3 RightPos { get { return transform.position + 0.5f * width * transform.right; } }

	void Awake() {
		trackEditorLogic = FindObjectOfType(typeof(TrackEditorLogic)) as TrackEditorLogic;
	}
	
	void Update () {
		// Orientation is refreshed each frame only in edit mode; with no editor logic found
		// in Awake the node never turns itself.
		if (trackEditorLogic != null && trackEditorLogic.State == TrackEditorState.EditorMode) {
			CalculateTransform();
		}
	}

	private void OnDrawGizmos() {
		Gizmos.color = NodeColor;
		Gizmos.DrawCube(transform.position, new Vector3(2.0f, 2.0f, 2.0f));

		// Drawing gizmos also re-orients the node, so the edges shown match the current
		// neighbours.
		CalculateTransform();
		Gizmos.color = TrackColor;
		Gizmos.DrawLine(transform.position, transform.position + 0.5f * width * transform.right);
		Gizmos.DrawLine(transform.position, transform.position - 0.5f * width * transform.right);

		if (next != null) {
			Gizmos.color = CenterColor;
			Gizmos.DrawLine(transform.position, next.transform.position);

			Gizmos.color = TrackColor;
			Gizmos.DrawLine(transform.position + 0.5f * width * transform.right, next.transform.position + 0.5f * next.width * next.transform.right);
			Gizmos.DrawLine(transform.position - 0.5f * width * transform.right, next.transform.position - 0.5f * next.width * next.transform.right);
		}
	}

	public override void DebugRender() {
        // A single static flag switches this drawing on or off for all nodes at once.
        if (RenderLogicTrack)
        {
		    DrawHelper.DrawLine(transform.position, transform.position + 0.5f * width * transform.right, TrackColor);
		    DrawHelper.DrawLine(transform.position, transform.position - 0.5f * width * transform.right, TrackColor);

		    if (next != null) {
			    DrawHelper.DrawLine(transform.position, next.transform.position, CenterColor);
			
			    DrawHelper.DrawLine(transform.position + 0.5f * width * transform.right, next.transform.position + 0.5f * next.width * next.transform.right, TrackColor);
			    DrawHelper.DrawLine(transform.position - 0.5f * width * transform.right, next.transform.position - 0.5f * next.width * next.transform.right, TrackColor);
		    }
        }
	}

	/// <summary>
	/// Example: prev at (0,0,0), this node at (10,0,0) and next at (10,0,10) give (1,0,0) and
	/// (0,0,1). Their average normalizes to about (0.707,0,0.707), a heading halfway between both
	/// segments. A missing neighbour uses the current forward in its place.
	/// </summary>
	public void CalculateTransform() {
		var toLink = transform.forward;
		if (prev != null) {
			toLink = transform.position - prev.transform.position;
			toLink.Normalize();
		}
		var toNext = transform.forward;
		if (next != null) {
			toNext = next.transform.position - transform.position;
			toNext.Normalize();
		}

		var direction = 0.5f * (toLink + toNext);
		// If the two directions cancel, for example when next lies straight back toward prev,
		// normalizing the near-zero average is avoided and the node stays unturned.
		if (direction.sqrMagnitude > 0.00001F) {
			direction.Normalize();
		} else {
			direction = transform.forward;
		}
		transform.LookAt(transform.position + direction);
	}
}
