using UnityEngine;

/// <summary>
/// Camera over the top-down view that draws what it sees as a tinted silhouette, so cars stay
/// visible under bridges and roofs.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SeeThroughCamera : MonoBehaviour
{
	public Color silhouetteColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);

	private Material material = null;

	void Awake()
	{
		material = new Material(Shader.Find("Hidden/SeeThrough"));
		material.hideFlags = HideFlags.DontSave;
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetColor("_Color", silhouetteColor);

		Graphics.Blit(source, destination, material);
	}
}
