using UnityEngine;

/// <summary>
/// Speed blur: the image is sampled along the ray from the screen centre, scaled between
/// minFactor and maxFactor, fading in from noBlurRadius to maxBlurRadius.
/// </summary>
[RequireComponent(typeof(Camera))]
public class RadialBlurPostProcess : MonoBehaviour
{
	public float minFactor = 1.0f;
	public float maxFactor = 1.0f;
	public float noBlurRadius = 1.3f;
	public float maxBlurRadius = 2.0f;

	private Material material = null;

	void Awake()
	{
		material = new Material(Shader.Find("Hidden/RadialBlur"));
		material.hideFlags = HideFlags.DontSave;
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetFloat("_MinFactor", minFactor);
		material.SetFloat("_MaxFactor", maxFactor);
		material.SetFloat("_NoBlurRadius", noBlurRadius);
		material.SetFloat("_MaxBlurRadius", maxBlurRadius);

		Graphics.Blit(source, destination, material);
	}
}
