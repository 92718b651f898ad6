using UnityEngine;

//class that helps taking screenshots
//  should be attached to an active camera which
//  does the screenshot
[RequireComponent(typeof(Camera))]
public class ScreenshotHelper : MonoBehaviour
{
	public int screenshotWidth = 1280;
	public int screenshotHeight = 720;
	//sound to be played when a screenshot is taken
	public AudioClip takeScreenshotSound;

	private bool takeScreenshotNextTick = false;
	private TakeScreenshotDelegate screenshotTakenCallback;

	void Start()
	{
        // Adds an AudioSource when there is none so the shot sound can play; Stop keeps a new
        // source from playing at once.
        if (audio == null)
        {
            gameObject.AddComponent<AudioSource>();
            audio.Stop();
        }
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if (takeScreenshotNextTick)
		{
            // Depth buffer of 24 bits so the scene renders with correct depth into the off-screen
            // target.
            RenderTexture savedRenderTexture = new RenderTexture(screenshotWidth, screenshotHeight, 24);

			Texture2D screenShot = new Texture2D(screenshotWidth, screenshotHeight, TextureFormat.RGB24, false);
            RenderTexture oldTargetTexture = camera.targetTexture;
            RenderTexture oldActive = RenderTexture.active;

            //render to our rendertexture
			camera.targetTexture = savedRenderTexture;
			camera.Render();

            RenderTexture.active = savedRenderTexture;

            // ReadPixels copies from RenderTexture.active, so that target has to be set first.
            screenShot.ReadPixels(new Rect(0, 0, screenshotWidth, screenshotHeight), 0, 0);

            //restore render state
            camera.targetTexture = oldTargetTexture;
            // Both targets are restored so the camera goes back to drawing on screen and later
            // reads use the previous target.
            RenderTexture.active = oldActive;

			if (screenshotTakenCallback != null)
			{
				// The texture is destroyed right after this call, so the callback has to copy or
				// encode it before it returns.
				screenshotTakenCallback(screenShot);
			}

            //destroy textures
            Destroy(savedRenderTexture);//we really don't need this anymore, since we got the copy
            Destroy(screenShot);

			takeScreenshotNextTick = false;
			screenshotTakenCallback = null;
            if (takeScreenshotSound != null)
            {
                audio.PlayOneShot(takeScreenshotSound);
            }
		}
	}

	/// <summary>
	/// Only one request is kept; a second call before the next LateUpdate replaces the first
	/// callback.
	/// </summary>
	public void TakeScreenshotNextTick(TakeScreenshotDelegate screenshotTakeCallback)
	{
		takeScreenshotNextTick = true;
		screenshotTakenCallback = screenshotTakeCallback;
	}
}
