/*
 * Sets up and toggles the race minimap. Start finds the child track, camera and player-marker
 * components and sizes the background to the camera view. With one local human it prepares the
 * track, the markers and a camera that follows the local player, and with several it disables
 * itself.
 */
using UnityEngine;

public class MiniMap : MonoBehaviour {

	public Transform miniMapBackground;

	private bool available;
	private RaceManager raceManager;
	private MiniMapPlayerManager playerManager;
	private MiniMapCamera miniMapCam;
	private MiniMapTrack miniMapTrack;

	public bool Available {
		get { return available; }
	}

	public RaceManager RaceManager {
		get { return raceManager; }
	}

	private void Start() {

		GameSetupInfo info = GameSetupInfo.Instance;

		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;

		miniMapTrack = GetComponentsInChildren<MiniMapTrack>(true)[0];
		miniMapCam = GetComponentsInChildren<MiniMapCamera>(true)[0];
		playerManager = GetComponentsInChildren<MiniMapPlayerManager>(true)[0];

		Camera cam = miniMapCam.camera;
		// Matches the orthographic view: an orthographicSize of 50 and an aspect of 1.5 give a
		// background of 150 by 100.
		miniMapBackground.localScale = new Vector3(2.0f * cam.aspect * cam.orthographicSize, 1, 2.0f * cam.orthographicSize);

		if(info.NumLocalHumanPlayers > 1) {
			gameObject.SetActive(false);
			available = false;
		} else {
			miniMapTrack.PrepareMiniMapTrack();
			playerManager.GeneratePlayers(this);

			LogicPlayer localPlayer = raceManager.GetLocalPlayer();
			miniMapCam.player = localPlayer;
			miniMapCam.ConfigureCamera();

			available = true;
			// The camera stays hidden until ShowMiniMap(true) is called.
			miniMapCam.gameObject.SetActive(false);
		}

	}

	public void ShowMiniMap(bool show) {
		// Returns early when Start has not yet found the camera.
		if(miniMapCam == null) {
			return;
		}

		if(!available) {
			gameObject.SetActive(false);
		}

		if(show) {
			miniMapCam.gameObject.SetActive(true);
		} else {
			miniMapCam.gameObject.SetActive(false);
		}
	}

}
