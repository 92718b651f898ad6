/*
 * Gathers the scene's cameras once and picks out each special camera by the component it carries.
 * For several local players, it clones the first third-person and top-down cameras once per extra
 * player. Update performs the one-time move of cameras to a shared render target, or to
 * split-screen targets when there is more than one player. It then rebuilds the active camera list
 * every frame. Initialize must run before Update reads the cameras array, so Awake calls it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CameraManager : MonoBehaviour
{
	bool initialized = false;
	
	// Properties
	public bool WantToMoveAllCamsToRenderTarget { get; set; }
	public bool UsingSplitScreen { get; set; }
	
	public List<Camera> ActiveCameras { get { return activeCameras; } }
	/// <summary>
	/// Returns the first active camera that is neither the minimap nor the pause camera. If every
	/// active camera is one of those, it returns the first one anyway. It returns null only when
	/// nothing is active.
	/// </summary>
	public Camera ActiveCamera {
		get {
			if(activeCameras.Count > 0) {
				for(int i = 0; i < activeCameras.Count; ++i) {
					if(activeCameras[i].GetComponent<MiniMapCamera>() || activeCameras[i].GetComponent<PauseImageEffect>()) {
						continue;
					}
					return activeCameras[i];
				}
				return activeCameras[0];
			}
			return null;
		}
	}

	// A bit dirty, we can create a hud generation scene
	public Camera HudCamera {
		// Yields null until Initialize finds a camera with a UICamera component.
		get {
			Camera hudCam = null;
			if(hudCameraIndex >= 0) {
				hudCam = cameras[hudCameraIndex];
			}
			return hudCam;
		}
	}

	public TopDownCamera[]		TopDownCameras	{ get; private set; }
	public ThirdPersonCamera[]	ThirdPersonCameras	{ get; private set; }
	public TrackEditorCamera	EditorCamera    { get; private set; }
	public FreeCamera			FreeCamera    { get; private set; }
	public PauseImageEffect		PauseImageEffectCamera { get; private set; }
	public MiniMapCamera		MiniMapCamera { get; private set; }

	public RenderTexture		RenderTarget { get { return renderTarget; } }
	
	// Temp solution to replace camera in the main screen that wouldn't be able to find a ration to fit in split screen
	private Camera[]		cameras;
	private int				hudCameraIndex = -1;

	public Vector3			renderTargetCenter = new Vector3(0,-250,0); // -108 was too close
	private Camera			bgCam;
	private RenderTexture	renderTarget;

	private RenderTexture[] splitScreenRTs;
	private Camera			splitScreenRTCam;

	private List<Camera> activeCameras = new List<Camera>();



	void Awake() {
		Initialize();
	}

	/// <summary>
	/// ForceAllCamerasToUseRenderTarget also clears the flag, but resetting it here covers the
	/// split-screen branch.
	/// </summary>
	void Update () {
        if ( WantToMoveAllCamsToRenderTarget ) {
            if ( GameSetupInfo.Instance.NumLocalHumanPlayers <= 1 ) {
                ForceAllCamerasToUseRenderTarget();
            } else { 
				PrepareSplitScreenRenderTargets();
            }
            WantToMoveAllCamsToRenderTarget = false;
		}

		// The same list object is refilled every frame, so a caller that keeps ActiveCameras sees
		// it change. The HUD camera, disabled cameras and inactive cameras are excluded.
		activeCameras.Clear();
		for(int i = 0; i < cameras.Length; ++i) {
			if(i == hudCameraIndex || !cameras[i].enabled || !cameras[i].gameObject.activeInHierarchy) {
				continue;
			}
			activeCameras.Add(cameras[i]);
		}

		if(splitScreenRTCam != null) {
			splitScreenRTCam.enabled = UsingSplitScreen;
		}
	}

    public bool HudCameraActive {
        get { 
			if(hudCameraIndex >= 0) {
				Camera cam = cameras[hudCameraIndex];
				return cam.enabled && cam.gameObject.activeInHierarchy;
			}
			return false;
        }
    }

	/// <summary>
	/// The flag makes repeat calls no-ops. Otherwise, a manual call followed by Awake would clone
	/// the player cameras twice.
	/// </summary>
	public void Initialize() {
		if(initialized) {
			return;
		}
		initialized = true;

		WantToMoveAllCamsToRenderTarget = true;
		UsingSplitScreen = false;
		
		int numHumanPlayers = GameSetupInfo.Instance.NumLocalHumanPlayers;
		TopDownCameras		= new TopDownCamera[numHumanPlayers];
		ThirdPersonCameras	= new ThirdPersonCamera[numHumanPlayers];
		
		// FindObjectsOfType skips inactive objects. That is why this manager's own inactive child
		// cameras are added in a second pass without duplicates. Cameras carrying SaveSystem are
		// left out of both passes.
		UnityEngine.Object[] objects = FindObjectsOfType(typeof(Camera));
		List<Camera>	foundObjects = new List<Camera>(objects.Length);
		for(int i = 0; i < objects.Length; ++i) {
			Camera cam = objects[i] as Camera;
			if(cam != null && cam.GetComponent<SaveSystem>() == null) {
				foundObjects.Add(cam);
			}
		}
		foreach(Camera cam in GetComponentsInChildren<Camera>(true)) {
			if(cam != null && foundObjects.IndexOf(cam) < 0) {
				foundObjects.Add(cam);
			}
		}
		cameras = foundObjects.ToArray();
		// When several cameras carry the same component, the last one in the array wins. Slot 0 of
		// each player array receives the scene's own camera.
		for(int i = 0; i < cameras.Length; ++i) {
			Camera cam = cameras[i];
			if(cam.GetComponent<UICamera>() != null) {
				hudCameraIndex = i;
			}
			if(cam.GetComponent<ThirdPersonCamera>() != null) {
				ThirdPersonCameras[0] = cameras[i].GetComponent<ThirdPersonCamera>();
			}
			if(cam.GetComponent<TopDownCamera>() != null) {
				TopDownCameras[0] = cameras[i].GetComponent<TopDownCamera>();
			}
			if(cam.GetComponent<TrackEditorCamera>() != null) {
				EditorCamera = cameras[i].GetComponent<TrackEditorCamera>();
			}
			if(cam.GetComponent<FreeCamera>() != null) {
				FreeCamera = cameras[i].GetComponent<FreeCamera>();
			}
			if(cam.GetComponent<PauseImageEffect>() != null) {
				PauseImageEffectCamera = cameras[i].GetComponent<PauseImageEffect>();
			}
			if(cam.GetComponent<MiniMapCamera>() != null) {
				MiniMapCamera = cameras[i].GetComponent<MiniMapCamera>();
			}
		}

		// Each extra player gets copies of both camera objects under the same parent, named with
		// their one-based player number. Each copy's AudioListener is removed so that only the
		// first camera keeps one.
		if(ThirdPersonCameras[0] != null && TopDownCameras[0] != null) {
			// Create one camera for each player
			for(int playerIndex = 1; playerIndex < numHumanPlayers; ++playerIndex) {
				// Ugly bit of code, but could'n think of any better way
				GameObject go;
				GameObject cloneGameObj;

				go = ThirdPersonCameras[0].gameObject;
				cloneGameObj = Instantiate(go) as GameObject;
				cloneGameObj.transform.parent = go.transform.parent;
				cloneGameObj.name = go.name + " Player " + (playerIndex + 1).ToString();
				ThirdPersonCameras[playerIndex] = cloneGameObj.GetComponent<ThirdPersonCamera>();
				AudioListener listener = cloneGameObj.GetComponent<AudioListener>();
				if(listener != null) {
					Destroy(listener);
				}

				go = TopDownCameras[0].gameObject;
				cloneGameObj = Instantiate(go) as GameObject;
				cloneGameObj.transform.parent = go.transform.parent;
				cloneGameObj.name = go.name + " Player " + (playerIndex + 1).ToString();
				TopDownCameras[playerIndex] = cloneGameObj.GetComponent<TopDownCamera>();
				listener = cloneGameObj.GetComponent<AudioListener>();
				if(listener != null) {
					Destroy(listener);
				}
			}
		}

		if(GameSetupInfo.Instance.User.Options.UsePixelatePostProcess) {
			AddEasterEggPostProcessEffect();
		}

		// Applies the configured rendering path to both camera kinds of every player, including
		// the clones.
		for(int i = 0; i < numHumanPlayers; ++i) {
			CustomQualitySettings.SetCameraRenderingPath(TopDownCameras[i].camera);
			CustomQualitySettings.SetCameraRenderingPath(ThirdPersonCameras[i].camera);
		}
    }

	/// <summary>
	/// With shutDownUICams false, cameras with a UICamera component are left active.
	/// </summary>
	public void ShutDownAllCameras(bool shutDownUICams) {
		for ( int i = 0; i < cameras.Length; i++ ) {
			if ( shutDownUICams || cameras[i].GetComponent<UICamera>() == null ) {
				cameras[i].gameObject.SetActive(false);
			}
        }	
    }




	/// <summary>
	/// A top-down preference selects the top-down camera. Every other case, including a null User,
	/// falls back to third-person.
	/// </summary>
	public GameObject GetPlayerGameCameraObj(int playerIndex) {
		if ( GameSetupInfo.Instance.User != null &&
			 GameSetupInfo.Instance.User.Options.PreferredCameraType == CameraType.TopDown ) {
			return TopDownCameras[playerIndex].gameObject;
		}

		return ThirdPersonCameras[playerIndex].gameObject;
	}


	
	/// <summary>
	/// Creates one shared render target, shown on a mesh at renderTargetCenter through its own
	/// camera. Every camera except the HUD and SaveSystem ones then draws into it.
	/// </summary>
	public void ForceAllCamerasToUseRenderTarget() {
		DebugUtils.Assert(renderTarget == null,
						  "Trying to force all cameras to use a render target twice! This should only happen once");


		renderTarget	= RenderTargetUtils.CreateRenderTarget();
		
		RenderTargetUtils.CreateRenderTargetMesh(renderTarget, renderTargetCenter);
		RenderTargetUtils.CreateRenderTargetCamera(renderTargetCenter, true);

		for(int i = 0; i < cameras.Length; ++i) {
			if(i == hudCameraIndex || cameras[i].GetComponent<SaveSystem>() != null) {
				continue;
			}
			cameras[i].targetTexture = renderTarget;
		}
		if(bgCam != null) {
			bgCam.targetTexture = renderTarget;
		}
		WantToMoveAllCamsToRenderTarget = false;
	}

	#region SPLITSCREEN
	private void PrepareSplitScreenRenderTargets() {
		RenderTargetUtils.GenerateSplitScreenRenderTargetsSystem(out splitScreenRTs, out splitScreenRTCam);
	}
	#endregion

	#region EASTER_EGG_EFFECT
	/// <summary>
	/// Adds the pixelate effect to every camera except the HUD, pause, minimap and editor cameras.
	/// </summary>
	private void AddEasterEggPostProcessEffect() {
		for(int i = 0; i < cameras.Length; ++i) {
			if(i == hudCameraIndex) {
				continue;
			}
			// Skip the map and the "camera movies and some UIs"
			if(cameras[i].GetComponent<PauseImageEffect>() == null &&
			   cameras[i].GetComponent<MiniMapCamera>() == null && 
			   cameras[i].GetComponent<TrackEditorCamera>() == null) {
				cameras[i].gameObject.AddComponent<PixelizePostProcess>();
			}
		}
	}
	#endregion
}
