using UnityEngine;

/// <summary>
/// Draws the track editor's helper shapes with GL lines, in the material the track hands over.
/// Call it while a camera renders, as from OnPostRender.
/// </summary>
public class EditorRenderHelper : MonoBehaviour
{
	private static EditorRenderHelper instance;

	static public EditorRenderHelper Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject singleton = new GameObject("EditorRenderHelper");
				instance = singleton.AddComponent<EditorRenderHelper>();
			}

			return instance;
		}
	}

	private Material renderMat;
	public Material RenderMat
	{
		get { return renderMat; }
		set { renderMat = value; }
	}

	public void RenderWireframeCube(Vector3 center, Vector3 scale, Color color)
	{
		RenderWireframeCube(Quaternion.identity, center, scale, color);
	}

	/// <summary>
	/// scale is the half size along each axis, so the corners are center +- rotation * scale.
	/// </summary>
	public void RenderWireframeCube(Quaternion rotation, Vector3 center, Vector3 scale, Color color)
	{
		// Bits 0, 1 and 2 of a corner's index choose its side along x, y and z.
		Vector3[] corners = new Vector3[8];
		for (int i = 0; i < 8; ++i)
		{
			Vector3 offset = new Vector3((i & 1) == 0 ? -scale.x : scale.x,
										 (i & 2) == 0 ? -scale.y : scale.y,
										 (i & 4) == 0 ? -scale.z : scale.z);
			corners[i] = center + rotation * offset;
		}

		if (renderMat != null)
		{
			renderMat.SetPass(0);
		}

		GL.Begin(GL.LINES);
		GL.Color(color);
		// Each of the 12 edges joins two corners that differ in one bit.
		for (int i = 0; i < 8; ++i)
		{
			for (int bit = 1; bit < 8; bit <<= 1)
			{
				if ((i & bit) == 0)
				{
					GL.Vertex(corners[i]);
					GL.Vertex(corners[i | bit]);
				}
			}
		}
		GL.End();
	}
}
