using UnityEngine;

/// <summary>
/// Shows the renderers of one detail level and hides the others' (lodLevels[0] is the most
/// detailed).
/// </summary>
public class LODObject : MonoBehaviour
{
	public GameObject[] lodLevels;

	private bool forcedLOD = false;

	void Start()
	{
		UpdateLODWithQualitySettings();
	}

	/// <summary>
	/// A forced level stays until the next forced call; other calls are ignored meanwhile.
	/// </summary>
	public void SetLOD(int level, bool forced)
	{
		if (forcedLOD && !forced)
		{
			return;
		}
		forcedLOD = forced;

		level = Mathf.Clamp(level, 0, lodLevels.Length - 1);
		for (int i = 0; i < lodLevels.Length; i++)
		{
			foreach (Renderer r in lodLevels[i].GetComponentsInChildren<Renderer>(true))
			{
				r.enabled = (i == level);
			}
		}
	}

	public void UpdateLODWithQualitySettings()
	{
		// Quality level 2, the highest, shows the most detailed level; each level below drops one.
		SetLOD(2 - QualitySettings.GetQualityLevel(), false);
	}
}
