using UnityEngine;

/// <summary>
/// Draws outlines where depth (and, in DetailedNormal, the normals) change sharply.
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
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetFloat("_Mode", (float)mode);

		Graphics.Blit(source, destination, material);
	}
}
