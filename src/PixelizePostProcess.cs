using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PixelizePostProcess : MonoBehaviour
{
	public int pixelSize = 4;

	private Material material = null;

	void Awake()
	{
		material = new Material(Shader.Find("Hidden/Pixelize"));
		material.hideFlags = HideFlags.DontSave;
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// Set every frame, so a changed pixelSize or source size applies at once.
		material.SetFloat("_PixelSize", pixelSize);
		material.SetFloat("_ScreenWidth", source.width);
		material.SetFloat("_ScreenHeight", source.height);

		Graphics.Blit(source, destination, material);
	}
}
