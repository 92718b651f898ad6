using UnityEngine;

/// <summary>
/// Photo camera filters: NoDoF turns the depth of field off, Pixelize turns the pixelize effect
/// on, and BlackAndWhite is drawn here.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PhotoFiltersManager : MonoBehaviour
{
	private PhotoFilterType currFilter = PhotoFilterType.NoFilter;
	private DepthOfField34 dof;
	private PixelizePostProcess pixelize;
	private Material blackAndWhiteMaterial = null;

	void Awake()
	{
		dof = GetComponent<DepthOfField34>();
		pixelize = GetComponent<PixelizePostProcess>();
		if (pixelize == null)
		{
			pixelize = gameObject.AddComponent<PixelizePostProcess>();
		}

		blackAndWhiteMaterial = new Material(Shader.Find("Hidden/Grayscale"));
		blackAndWhiteMaterial.hideFlags = HideFlags.DontSave;

		// Sets each effect's enabled state to match the starting filter before the first frame.
		ApplyFilter();
	}

	public void GoToNextFilter()
	{
		// Count must stay the last entry: the step past the last filter wraps back to value 0.
		currFilter = (PhotoFilterType)(((int)currFilter + 1) % (int)PhotoFilterType.Count);
		ApplyFilter();
	}

	void ApplyFilter()
	{
		if (dof != null)
		{
			dof.enabled = (currFilter != PhotoFilterType.NoDoF);
		}
		pixelize.enabled = (currFilter == PhotoFilterType.Pixelize);
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (currFilter == PhotoFilterType.BlackAndWhite)
		{
			Graphics.Blit(source, destination, blackAndWhiteMaterial);
		}
		else
		{
			// Still copied with no filter, or destination would get no image.
			Graphics.Blit(source, destination);
		}
	}
}
