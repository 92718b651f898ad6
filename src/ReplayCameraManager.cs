/*
 * Switches the local player's view during replays between cameras placed along the track, and lets
 * a free photo camera take over the view. Awake gathers the child replay cameras, adds edge-detect
 * and depth-of-field post processing where it is missing, sets their rendering path, hides them,
 * and disables the component so Update only runs after EnableReplayCameras. Each frame, Update
 * keeps a single active camera, picks the camera of the track node the player is nearer to, and
 * swaps activation only when that choice changes. Photo mode pauses this switching and hands the
 * view to the free camera until DisablePhotoCamera restores the current one.
 */
using UnityEngine;
using System.Collections.Generic;


public class ReplayCameraManager : MonoBehaviour{
    
    RaceManager raceManager;
    CameraManager cameraManager;
    
    ReplayCamera[] replayCameras;
    GameObject currentCamera;

    bool inPhotoMode = false;

    FreeCamera photoCam;
    
    public bool InPhotoMode {
        get { return inPhotoMode; }
    }
    
    
    internal ReplayCamera[] ReplayCameras
    {
        get { return replayCameras; }
    }

    public FreeCamera PhotoCam {
        get { return photoCam; }
    }

    void Awake () {
        raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
        DebugUtils.Assert(raceManager != null, "You can't have replay cameras if there's no race manager!");
        cameraManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
        DebugUtils.Assert(cameraManager != null, "There should be a camera manager in the level!");
        replayCameras = this.GetComponentsInChildren<ReplayCamera>(true);
        for(int i = 0; i < replayCameras.Length; ++i){
            // Add post process components, if not present
            EdgeDetectPostProcess[] edp = replayCameras[i].GetComponentsInChildren<EdgeDetectPostProcess>(true);
            if (edp == null || edp.Length == 0)
                replayCameras[i].gameObject.AddComponent<EdgeDetectPostProcess>();

            AutoAdjustDoF[] dof = replayCameras[i].GetComponentsInChildren<AutoAdjustDoF>(true);
            if(dof == null || dof.Length == 0)
                replayCameras[i].gameObject.AddComponent<AutoAdjustDoF>();

            CustomQualitySettings.SetCameraRenderingPath(replayCameras[i].camera);


            replayCameras[i].gameObject.SetActive(false);
        }

        FreeCamera[] photoCams = GetComponentsInChildren<FreeCamera>(true);
        if(photoCams.Length > 0)
        {
            // Only the first FreeCamera found becomes the photo camera; if none exists, entering
            // photo mode just pauses the switching.
            photoCam = photoCams[0];
            photoCam.gameObject.SetActive(false);

            CustomQualitySettings.SetCameraRenderingPath(photoCam.camera);

        }


        // Disabling here means Update does not run until EnableReplayCameras turns the component
        // back on.
        this.enabled = false;
    }


    void Start(){
        if(cameraManager.ActiveCamera != null) {
            currentCamera = cameraManager.ActiveCamera.gameObject;
        }
    }


	void Update () {
        if(raceManager == null || cameraManager == null || inPhotoMode) {
            return;
        }
        
        // Make sure at most one camera is rendering to a given viewport, else on PC
        // you'll get the x2 viewport bloom effect:
        List<Camera> activeCameras = cameraManager.ActiveCameras;
        // The loop starts at 1, so the first active camera stays on and becomes the current one,
        // while every other camera in the list is turned off.
        for(int i = 1; i < activeCameras.Count; ++i) {
            activeCameras[i].gameObject.SetActive(false);
        }
        currentCamera = activeCameras[0].gameObject;
        
        LogicPlayer player = raceManager.GetLocalPlayer();
        // Switch to next once more than 50% of way around link
        TrackNode node;
        TrackLink link = player.CurrentLink;
        // Example: with LinkUV.y at 0.6 the player is past the midpoint, so the Next node's camera
        // is used; at 0.4 the Prev node's camera is used.
        if(player.LinkUV.y >= 0.5f) {
            node = link.Next;
        } else {
            node = link.Prev;
        }
        ReplayCamera replayCam = node != null ? node.replayCamera : null;
        // Just in case, fall back on player camera if node doesn't have one.
        GameObject nextCam;
        if(replayCam == null) {
            nextCam = cameraManager.GetPlayerGameCameraObj(0);
        } else {
            nextCam = replayCam.gameObject;
        }
        
        // Activation only changes when the chosen camera differs from the current one, so the same
        // camera stays on across frames without being toggled.
        if(nextCam != currentCamera) {
            currentCamera.SetActive(false);
            currentCamera = nextCam;
            currentCamera.SetActive(true);
        }
        // Else, currentCamera is the same, and we stay in the same camera mode.
        if(replayCam != null) {
            // Only a replay camera is updated from the player each frame; the player-camera
            // fallback gets no such call.
            replayCam.UpdateCamera(player);
        }
	}
    
    
    public void EnableReplayCameras() {
        this.enabled = true;
        
        // Activate all the listeners so sound follows camera:
        foreach(ReplayCamera camera in replayCameras) {
            // Each replay camera's listener is enabled up front; since only one camera object is
            // active at a time, the active one carries the sound.
            AudioListener listener = camera.GetComponent<AudioListener>();
            if(listener != null) {
                listener.enabled = true;
            }
        }
    }
    /// <summary>
    /// Returns the view to player 0's game camera only if another camera is current, then stops the
    /// per-frame switching.
    /// </summary>
    public void DisableReplayCameras() {
        // Make sure we are using the game track camera so that the track doesn't disappear:
        if(currentCamera != cameraManager.GetPlayerGameCameraObj(0)) {
            currentCamera.SetActive(false);
            currentCamera = cameraManager.GetPlayerGameCameraObj(0);
            currentCamera.SetActive(true);
        }
        this.enabled = false;
    }


    public void EnablePhotoCamera()
    {
        // The flag is set before the null check, so Update stops switching even when there is no
        // photo camera.
        inPhotoMode = true;

        if(photoCam == null)
        {
            return;
        }

        currentCamera.SetActive(false);

        photoCam.gameObject.SetActive(true);
        // The photo camera is initialized from the camera it replaces, which stays as
        // currentCamera so DisablePhotoCamera can reactivate it.
        photoCam.InitToOtherCamera(currentCamera.camera);
    }

    public void DisablePhotoCamera() {
        inPhotoMode = false;

        if (photoCam == null) {
            return;
        }

        photoCam.gameObject.SetActive(false);

        currentCamera.SetActive(true);
    }

}
