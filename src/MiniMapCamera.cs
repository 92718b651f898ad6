using UnityEngine;

/// <summary>
/// Follows the player from a fixed offset, looking straight down with the view turned so the
/// player's heading points up the screen.
/// </summary>
[RequireComponent(typeof(Camera))]
public class MiniMapCamera : MonoBehaviour {

	public LogicPlayer player; // player to track
	public Vector3 offset = new Vector3(0, -100, 0);

	void Start() {

	}

	void Update() {
		if (player == null)
			return;

		transform.position = player.transform.position + offset;
		Vector3 playerDir = player.transform.forward;
		playerDir.y = 0;
		// A player facing straight up or down has no horizontal heading, so fall back to world
		// forward as the up vector; LookAt cannot use an up parallel to the view.
		if (playerDir.sqrMagnitude > 1e-05f)
			transform.LookAt(transform.position + new Vector3(0, -100, 0), playerDir);
		else
			transform.LookAt(transform.position + new Vector3(0, -100, 0), new Vector3(0, 0, 1));
	}

	public void ConfigureCamera() {
		// configure and enable the render camera (this is responsible of rendering what we want to the target texture).
		int layer = LayerMask.NameToLayer("MiniMap");
		// Near 1 and far 201 span 200 units below the camera, which holds both the player discs
		// (offset -175 in the manager) and the track (offset -200).
		camera.nearClipPlane = 1;
		camera.farClipPlane = 201;
		camera.cullingMask = 1 << layer;
		camera.rect = new Rect(0.75f, 0.1f, 0.2f, 0.2f);
	}
}
