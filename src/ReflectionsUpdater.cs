using UnityEngine;

/// <summary>
/// Gives the car's materials the track's reflection cubemap when it starts. Disabling it before
/// Start keeps a cubemap applied by someone else.
/// </summary>
public class ReflectionsUpdater : MonoBehaviour
{
	public Cubemap defaultTrackCubemap;

	void Start()
	{
		if (defaultTrackCubemap != null)
		{
			ApplyCubemap(defaultTrackCubemap, transform);
		}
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
