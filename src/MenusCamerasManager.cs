using UnityEngine;

public class MenusCamerasManager : MonoBehaviour {
	public Camera mainCamera;
	
	private RenderTexture renderTarget;
	
	//Properties
	public Vector3 renderTargetPos = new Vector3(0f, -250f, 0f);
	
	void Start () {
		// Gathered before the render target camera is made, so that camera is not retargeted by
		// the loop below.
		Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];
		
		Vector3 renderTarget = renderTargetPos;
		
		this.renderTarget = RenderTargetUtils.CreateRenderTarget(mainCamera);
		RenderTargetUtils.CreateRenderTargetMesh(this.renderTarget, renderTarget);
		RenderTargetUtils.CreateRenderTargetCamera(renderTarget, true);

		for (int i = 0; i < cameras.Length; ++i)
		{
			//We don't want to overwrite the save system object, since that will then change
			//the observer camera and alpha blending will not be applied
			if (cameras[i].GetComponent<SaveSystem>() != null)
				continue;
		
			// Every other camera draws into the one texture, so the scene is only seen through the
			// render target mesh.
			cameras[i].targetTexture = this.renderTarget;
		}
	}
}
