using UnityEngine;

/// <summary>
/// Gives the car's materials the track's reflection cubemap when it starts, then, while enabled,
/// replaces it with a live cubemap rendered from the car as the user's reflections quality asks:
/// Low keeps the track's cubemap, Medium renders one face a frame, High all six faces every frame.
/// Disabling it keeps a cubemap applied by someone else.
/// </summary>
public class ReflectionsUpdater : MonoBehaviour
{
	public Cubemap defaultTrackCubemap;

	private Camera cubemapCamera;
	private Cubemap liveCubemap;

	void Start()
	{
		if (defaultTrackCubemap != null)
		{
			ApplyCubemap(defaultTrackCubemap, transform);
		}
	}

	void LateUpdate()
	{
		UserInfo user = GameSetupInfo.Instance.User;
		int quality = user != null ? user.Options.CustomQualitySettings.ReflectionsQualityLevel : new CustomQualitySettings().ReflectionsQualityLevel;
		if (quality == 0)
		{
			return;
		}

		if (cubemapCamera == null)
		{
			cubemapCamera = new GameObject("ReflectionsCamera").AddComponent<Camera>();
			cubemapCamera.enabled = false;
			cubemapCamera.transform.parent = transform;
			cubemapCamera.transform.localPosition = Vector3.zero;
			liveCubemap = new Cubemap(128, TextureFormat.RGB24, false);
			ApplyCubemap(liveCubemap, transform);
		}

		// Medium renders the faces in turn, one a frame; 63 is all six.
		cubemapCamera.RenderToCubemap(liveCubemap, quality == 2 ? 63 : 1 << (Time.renderedFrameCount % 6));
	}

	public static void ApplyCubemap(Cubemap cubemap, Transform root)
	{
		ApplyCubemap(cubemap, root, false);
	}

	public static void ApplyCubemap(Cubemap cubemap, Transform root, bool includeInactive)
	{
		foreach (Renderer r in root.GetComponentsInChildren<Renderer>(includeInactive))
		{
			foreach (Material mat in r.materials)
			{
				mat.SetTexture("_Cube", cubemap);
			}
		}
	}
}
