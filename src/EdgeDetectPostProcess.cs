using UnityEngine;

/// <summary>
/// Draws outlines where depth (and, in DetailedNormal, the normals) change sharply. It turns itself
/// off when it wakes if the user has outlines off; graphics settings only change in the menus.
/// </summary>
[RequireComponent(typeof(Camera))]
public class EdgeDetectPostProcess : MonoBehaviour
{
	public EdgeDetectPostProcessEffect mode = EdgeDetectPostProcessEffect.Detailed;

	private Material material = null;

	void Awake()
	{
		material = new Material(Shader.Find("Hidden/EdgeDetect"));
		material.hideFlags = HideFlags.DontSave;

		UserInfo user = GameSetupInfo.Instance.User;
		enabled = user == null || user.Options.CustomQualitySettings.OutlinesEnabled;
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetFloat("_Mode", (float)mode);

		Graphics.Blit(source, destination, material);
	}
}
