/*
 * Draws one face of an episode cube as a textured quad whose vertex colour shows its lock state
 * and fades it in and out. Start reads the parent UIEpisode for size and index, picks the atlas
 * sprite from those, and builds the mesh and renderer settings. UIEpisode then drives SetLocked,
 * Focused, HideEpisode and ShowEpisode, while Update runs the fade, writing the colour to all four
 * vertices and switching the renderer off whenever alpha is 0.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class UIEpisodeEvent : MonoBehaviour
{
	public enum HidingState
	{
		Visible,
		FadingOut,
		Hidden,
		FadingIn,
	}
	
	// State
	private bool focused;
	public bool Focused
	{
		get      { return focused;  }
		set
		{
			focused = value;
		}
	}
	private HidingState hidingState;
	public bool Visible { get { return hidingState == HidingState.Visible; } }
	public HidingState HiddenState { get { return hidingState; } }
	
	// Properties
	public Material material;
	public UIAtlas atlas;
	public int eventIndex;
	
	// Size
	private float size = 100.0f;
	
	// Vertex Color
	private Color normalStateColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private Color color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private TimedColorInterpolator colorInterpolator = new TimedColorInterpolator(InterpolationType.Linear);
	
	// Episode
	private UIEpisode episode;
	private string spriteName;
	
	// Use this for initialization
	void Start ()
	{
		// Size comes from the parent episode; without one, the default of 100 stays.
		episode = (UIEpisode)transform.parent.GetComponent(typeof(UIEpisode));
		if (episode != null)
		{
			size = episode.size;
		}
		
		ComposeSpriteName();
		CreateMesh();
		CreateMaterial();
	}
	
	// Update is called once per frame
	void Update ()
	{
		float dt = Time.deltaTime;
		
		// Hide
		UpdateHidingState(dt);
	}
	
	// Locked state
	public void SetLocked(bool locked, bool episodeLocked)
	{
		// Events in a locked episode show black at 0.25 alpha, locked events in an unlocked
		// episode grey at 0.2 alpha, and everything else opaque white. A fade-in returns to this
		// colour.
		normalStateColor = episodeLocked ? new Color(0.0f, 0.0f, 0.0f, 0.25f) : new Color(1.0f, 1.0f, 1.0f, 1.0f);
		if (!episodeLocked && locked)
		{
			normalStateColor = new Color(0.2f, 0.2f, 0.2f, 0.2f);
		}
		SetVerticesColor(normalStateColor);
	}
	
	// Mesh
	private void CreateMesh()
	{
        MeshFilter mf = (MeshFilter)GetComponent(typeof(MeshFilter));
        Mesh mesh = mf.mesh;
        if (mesh == null)
            mesh = new Mesh();

        mesh.Clear();

		// UVs
		Vector2 min = new Vector2(0.0f, 0.0f);
		Vector2 max = new Vector2(1.0f, 1.0f);
		
		if (atlas != null)
		{
			UIAtlas.Sprite spriteInfo = atlas.GetSprite(spriteName);
			float textureWidth = atlas.texture.width;
			float textureHeight = atlas.texture.height;
			if (spriteInfo != null)
			{
				// UVs are inset half a texel from the sprite's outer rect, with v taken as 1 minus
				// y over height; e.g. xMin 0 in a 512-wide texture gives u of 0.5/512. Without an
				// atlas or a matching sprite, the whole texture is used.
				min = new Vector2((spriteInfo.outer.xMin + 0.5f)/textureWidth, 1.0f - (spriteInfo.outer.yMax - 0.5f)/textureHeight);
				max = new Vector2((spriteInfo.outer.xMax - 0.5f)/textureWidth, 1.0f - (spriteInfo.outer.yMin + 0.5f)/textureHeight);
			}
		}
		
        
        // Vertices
        float s = 1.004f * size;
        Vector3[] vertices = {
            new Vector3(-s, -s, 0),
            new Vector3( s, -s, 0),
            new Vector3(-s,  s, 0),
            new Vector3( s,  s, 0)
		};
		
		// Normals
		Vector3[] normals = {
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1),
            new Vector3(0, 0, -1)
        };
		
		// UVs
		Vector2[] uvs = {
            new Vector2(min.x, min.y),
            new Vector2(max.x, min.y),
            new Vector2(min.x, max.y),
            new Vector2(max.x, max.y)
        };
		
		// Colors
		Color[] colors = {
			new Color(1.0f, 1.0f, 1.0f), 
			new Color(1.0f, 1.0f, 1.0f), 
			new Color(1.0f, 1.0f, 1.0f),
			new Color(1.0f, 1.0f, 1.0f)
        };

        // Triangles after Unity's clock wise convention
        int[] triangles = { 0, 1, 2, 2, 1, 3 };

        mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.colors = colors;
        mesh.triangles = triangles;
    }
	
	private void CreateMaterial()
	{
		renderer.castShadows = false;
		renderer.receiveShadows = false;
		renderer.material = material;
	}
	
	// Sprite name
	private string ComposeSpriteName()
	{
		int eventStartIndex = episode.index;
		// The episode number is padded to two digits and the event number follows, e.g. episode
		// index 2 and event index 4 give Event035.
		spriteName = string.Format("Event{0:00}{1}", eventStartIndex + 1, eventIndex + 1);
		return spriteName;
	}
	
	// Vertex Color
	private void SetVerticesColor(Color col)
	{
		color = col;
		Color[] newColors = {
			col, 
			col, 
			col,
			col
        };
		MeshFilter mf = (MeshFilter)GetComponent(typeof(MeshFilter));
        Mesh mesh = mf.mesh;
		
		mesh.colors = newColors;

		// A fully transparent colour turns the renderer off rather than drawing an invisible quad.
		renderer.enabled = (col.a > 0.0f);
	}

	// Hiding animation	
	private void UpdateHidingState(float dt)
	{
		// Visible returns before the colour write, so a visible event keeps whatever SetLocked
		// last set.
		switch (hidingState)
		{
		case HidingState.Visible:
			return;
		
		case HidingState.FadingOut:
			color = colorInterpolator.Update(dt);
			if (colorInterpolator.Finished)
			{
				// Each fade ends on exact values: zero colour when hidden, the lock colour when
				// shown again.
				color = new Color(0f, 0f, 0f, 0f);
				hidingState = HidingState.Hidden;
			}
			break;
		
		case HidingState.FadingIn:
			color = colorInterpolator.Update(dt);
			if (colorInterpolator.Finished)
			{
				color = normalStateColor;
				hidingState = HidingState.Visible;
			}
			break;
		
		case HidingState.Hidden:
			break;

		default:
			DebugUtils.Assert(false, "Unknown hiding state: " + hidingState);
			break;
		}

		SetVerticesColor(color);
	}
	
	public void HideEpisode(float interpolationTime)
	{
		// Hiding is allowed from Visible or in the middle of a fade-in, starting at the current
		// alpha so a reversed fade does not jump.
		if (hidingState != HidingState.Visible && hidingState != HidingState.FadingIn)
		{
			return;
		}
		
		hidingState = HidingState.FadingOut;
		Color argb = new Color(normalStateColor.r, normalStateColor.g, normalStateColor.b, color.a);
		colorInterpolator.Init(argb, new Color(normalStateColor.r, normalStateColor.g, normalStateColor.b, 0), interpolationTime);
	}
	
	public void ShowEpisode(float interpolationTime)
	{
		// Showing is allowed from Hidden or in the middle of a fade-out, again starting from the
		// current alpha.
		if (hidingState != HidingState.Hidden && hidingState != HidingState.FadingOut)
		{
			return;
		}
		
		hidingState = HidingState.FadingIn;
		Color argb = new Color(normalStateColor.r, normalStateColor.g, normalStateColor.b, color.a);
		// Fades back to the lock colour's alpha; the lock colour is also set when the fade
		// finishes.
		Color targetArgb = normalStateColor;
		colorInterpolator.Init(argb, targetArgb, interpolationTime);
	}
}
