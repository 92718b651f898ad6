/*
 * Adds two decorative effects over a UI widget, inside a rectangle in the parent's local space.
 * The first is a sparkle sprite that appears at random intervals and grows, spins and fades at a
 * random point inside the rectangle or on its border. The second is a glow quad that sweeps
 * diagonally across the rectangle. Start may take the rectangle from a BoxCollider, creates both
 * effect objects as siblings of this widget and draws the first random timings. Update then runs
 * each enabled effect's own timer, alternating between a hidden pause phase and a visible phase.
 */
using UnityEngine;

public class UIWidgetSparkleEffects : MonoBehaviour
{
    public enum EffectsPositions
    {
        Inside,
        OnBorder
    }

    /// <summary>
    /// When set and a BoxCollider is present, Start replaces bounds with the collider's XY
    /// footprint.
    /// </summary>
    public bool useColliderBounds = true;
    /// <summary>
    /// Rectangle offset from the widget's local position, given as minimum corner, then width and
    /// height.
    /// </summary>
    public Rect bounds = new Rect(-50.0f, -50.0f, 100.0f, 100.0f);
    /// <summary>
    /// Local Z offset the glow quad is moved to on every glow update.
    /// </summary>
    public float effectsZ = -10.0f;

    public UIAtlas atlas;

    public bool useSparkleEffect = true;
    public string sparkleSpriteName = string.Empty;
    public Vector3 sparkleMinSize = new Vector3(25.0f, 25.0f, 1.0f);
    public Vector3 sparkleMaxSize = new Vector3(50.0f, 50.0f, 1.0f);
    public float sparkleMinRotation = 45.0f;
    public float sparkleMaxRotation = 90.0f;
    /// <summary>
    /// Pause before each sparkle, drawn again uniformly from this range after every sparkle.
    /// </summary>
    public float minSparklePeriod = 1.5f;
    public float maxSparklePeriod = 2.5f;
    /// <summary>
    /// Length of each sparkle's visible phase; it drives both the scale lerp and the fade-out.
    /// </summary>
    public float minSparkleDuration = 1.0f;
    public float maxSparkleDuration = 1.5f;
    public float sparkleFadeInTime = 0.2f;
    /// <summary>
    /// Seconds before the end of the sparkle at which fading out starts.
    /// </summary>
    public float sparkleTimeToFadeOut = 0.5f;
    public EffectsPositions effectsPositions = EffectsPositions.Inside;
    private float sparkleTimer;
    private UISprite sparkleSprite;
    private bool showingSparkle;
    private float nextSparklePeriod;
    private float nextSparkleRotation;
    private float nextSparkleDuration;
    private Vector3 nextSparklePosition;

    public bool useGlowEffect;
    /// <summary>
    /// Seconds for the glow band to travel from the top-left corner of bounds to the bottom-right
    /// corner.
    /// </summary>
    public float glowDuration = 0.75f;
    /// <summary>
    /// Width of the glow band, measured along the sweep diagonal.
    /// </summary>
    public float glowWidth = 20.0f;
    public float minGlowPeriod = 2.0f;
    public float maxGlowPeriod = 4.0f;
    public Material glowMaterial;
    public float glowAlpha = 0.5f;
    private float glowTimer;
    private MeshFilter  glowMeshFilter;
    private MeshRenderer glowMeshRenderer;
    private bool glowing;
    private float  nextGlowPeriod;

    void Start()
    {
        if (useColliderBounds && collider != null && collider is BoxCollider)
        {
            var boxCollider = collider as BoxCollider;
            // Converts center and size to a minimum-corner Rect; for example, center (0,0) and
            // size (200,80) give Rect(-100,-40,200,80).
            bounds = new Rect(boxCollider.center.x - 0.5f * boxCollider.size.x,
                              boxCollider.center.y - 0.5f * boxCollider.size.y,
                              boxCollider.size.x,
                              boxCollider.size.y);
        }

        // Init sparkle sprite
        GameObject sparkleObject = new GameObject(name + "-Sparkle");
        // Both effect objects are siblings of the widget, so their positions are set from the
        // widget's own local position plus the effect offsets.
        sparkleObject.transform.parent = transform.parent;
        sparkleObject.transform.localPosition = transform.localPosition;
        sparkleObject.transform.localRotation = transform.localRotation;
        sparkleObject.transform.localScale = sparkleMinSize;
        sparkleObject.layer = LayerMask.NameToLayer("UI");

        sparkleSprite = sparkleObject.AddComponent<UISprite>();
        sparkleSprite.atlas = atlas;
        sparkleSprite.spriteName = sparkleSpriteName;
        // Drawn at a fixed depth and kept hidden until the first sparkle phase starts.
        sparkleSprite.depth = 30;
        sparkleSprite.enabled = false;

        nextSparklePeriod = Random.Range(minSparklePeriod, maxSparklePeriod);
        nextSparkleDuration = Random.Range(minSparkleDuration, maxSparkleDuration);
        nextSparkleRotation = Random.Range(sparkleMinRotation, sparkleMaxRotation);
        GenerateNextSparklePos();
        sparkleTimer = 0.0f;
        showingSparkle = false;

        // Init glow sprite
        GameObject glowObject = new GameObject(name + "-Glow");
        glowObject.transform.parent = transform.parent;
        // Starts 5 units in front of the widget in Z; UpdateGlowGeometry later moves it to
        // effectsZ.
        glowObject.transform.localPosition = transform.localPosition + new Vector3(0.0f, 0.0f, -5.0f);
        glowObject.transform.localRotation = transform.localRotation;
        glowObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        glowObject.layer = LayerMask.NameToLayer("UI");

        glowMeshFilter = glowObject.AddComponent<MeshFilter>();
        glowMeshRenderer = glowObject.AddComponent<MeshRenderer>();
        glowMeshRenderer.material = glowMaterial;
        // Builds a quad of four vertices and two triangles with all vertices at the origin; the
        // real positions are written on each frame of a glow.
        GenerateGlowGeometry();
        glowMeshRenderer.enabled = false;

        nextGlowPeriod = Random.Range(minGlowPeriod, maxGlowPeriod);
        glowTimer = 0.0f;
        glowing = false;
    }

    void Update()
    {
        float dt = Time.deltaTime;

        if (useSparkleEffect)
        {
            UpdateSparkle(dt);
        }
        if (useGlowEffect)
        {
            UpdateGlow(dt);
        }
    }

    /// <summary>
    /// Draws a random point relative to the widget, stores it in nextSparklePosition and also
    /// returns it.
    /// </summary>
    private Vector3 GenerateNextSparklePos()
    {
        switch (effectsPositions)
        {
            case EffectsPositions.Inside:
                {
                    // Uniform anywhere inside the rectangle; Z is zero, so the sparkle keeps the
                    // widget's depth.
                    float x = Random.Range(bounds.xMin, bounds.xMax);
                    float y = Random.Range(bounds.yMin, bounds.yMax);
                    nextSparklePosition = new Vector3(x, y, 0.0f);
                }
                break;
            case EffectsPositions.OnBorder:
                {
                    // [0:w]   -> bottom line    [formula: xMin + rand; yMin]
                    // [0:h]   -> right side     [formula: xMax; yMin + rand]
                    // [0:w]   -> top line       [formula: xMax - rand; yMax]
                    // [0:h-1] -> left side      [formula: xMin; yMax - rand]
                    float totalSize = 2.0f * (bounds.width + bounds.height);
                    // Picks a distance along the perimeter, walked counterclockwise from the
                    // minimum corner, so each edge is chosen in proportion to its length. With the
                    // default 100 by 100 bounds the perimeter is 400, and rand 250 falls in the
                    // top-edge branch with x = 50, giving (0, 50).
                    float rand = Random.Range(0.0f, totalSize);
                    if (rand < bounds.width)
                    {
                        nextSparklePosition = new Vector3(bounds.xMin + rand, bounds.yMin, 0.0f);
                    }
                    else if (rand < bounds.width + bounds.height)
                    {
                        float y = rand - bounds.width;
                        nextSparklePosition = new Vector3(bounds.xMax, bounds.yMin + y, 0.0f);
                    }
                    else if (rand < 2.0f * bounds.width + bounds.height)
                    {
                        float x = rand - bounds.width - bounds.height;
                        nextSparklePosition = new Vector3(bounds.xMax - x, bounds.yMax, 0.0f);
                    }
                    else
                    {
                        float y = rand - 2.0f * bounds.width - bounds.height;
                        nextSparklePosition = new Vector3(bounds.xMin, bounds.yMax - y, 0.0f);
                    }
                }
                break;
            default:
                DebugUtils.Assert(false, "Invalid position type!");
                break;
        }

        return nextSparklePosition;
    }

    void UpdateSparkle  (float dt)
    {
        sparkleTimer += dt;
            
        // pause effect
        if (!showingSparkle)
        {
            // Pause phase: the sprite stays hidden until the drawn period has passed.
            sparkleSprite.enabled = false;
            // full pause passed
            if (sparkleTimer >= nextSparklePeriod)
            {
                showingSparkle = true;
                // Each sparkle starts at minimum size with the widget's rotation, at the point
                // drawn at the end of the previous sparkle.
                sparkleSprite.transform.localScale = sparkleMinSize;
                sparkleSprite.transform.localRotation = transform.localRotation;
                sparkleSprite.transform.localPosition = transform.localPosition + nextSparklePosition;
                sparkleTimer = 0.0f;
            }
        }
        // sparkle effect
        else
        {
            sparkleSprite.enabled = true;

            // update rotation
            float delta = dt * nextSparkleRotation;
            // Spins about Z at nextSparkleRotation degrees per second.
            Vector3 angles = sparkleSprite.transform.localEulerAngles;
            angles.z += delta;
            sparkleSprite.transform.localEulerAngles = angles;
            // update scale
            float timeRatio = sparkleTimer / nextSparkleDuration;
            // Vector3.Lerp clamps its parameter, so the size holds at sparkleMaxSize once the
            // timer reaches the duration.
            Vector3 scale = Vector3.Lerp(sparkleMinSize, sparkleMaxSize, timeRatio);
            sparkleSprite.transform.localScale = scale;

            // update alpha
            // fade in
            if (sparkleTimer < sparkleFadeInTime)
            {
                // Alpha rises linearly from 0 to 1 over sparkleFadeInTime.
                float alpha = Mathf.Clamp01(sparkleTimer / sparkleFadeInTime);
                sparkleSprite.alpha = alpha;
            }
            // fade out
            else
            {
                // After the fade-in, alpha is the time remaining over sparkleTimeToFadeOut,
                // clamped. With a duration of 1.2 and a fade-out of 0.5, alpha stays 1 until 0.7 s
                // and reaches 0 at 1.2 s.
                float fo = nextSparkleDuration - sparkleTimer;
                float alpha = Mathf.Clamp01(fo / sparkleTimeToFadeOut);
                sparkleSprite.alpha = alpha;
            }

            // full sparkle effect passed
            if (sparkleTimer >= nextSparkleDuration)
            {
                // The next pause, duration, spin rate and position are drawn now, and the next
                // sparkle uses them when it appears.
                showingSparkle = false;

                // generate new "random" numbers
                nextSparklePeriod = Random.Range(minSparklePeriod, maxSparklePeriod);
                nextSparkleDuration = Random.Range(minSparkleDuration, maxSparkleDuration);
                nextSparkleRotation = Random.Range(sparkleMinRotation, sparkleMaxRotation);
                GenerateNextSparklePos();

                sparkleTimer = 0.0f;
            }
        }
    }

    void UpdateGlow(float dt)
    {
        // Same two-phase cycle as the sparkle: hidden for a random period, then visible for
        // glowDuration while t runs from 0 to 1.
        glowTimer += dt;

        if (glowing)
        {
            glowMeshRenderer.enabled = true;
            float t = glowTimer / glowDuration;
            UpdateGlowGeometry(t);

            if (glowTimer >= glowDuration)
            {
                glowing = false;
                glowTimer = 0.0f;
                nextGlowPeriod = Random.Range(minGlowPeriod, maxGlowPeriod);
            }
        }
        else
        {
            glowMeshRenderer.enabled = false;
            if (glowTimer >= nextGlowPeriod)
            {
                glowing = true;
                glowTimer = 0.0f;
            }
        }
    }

    void GenerateGlowGeometry()
    {
        // Reading MeshFilter.mesh gives this filter its own mesh instance, which later updates
        // write into.
        Mesh mesh = glowMeshFilter.mesh;

        // vertices
        Vector3[] vertices = new Vector3[4];
        for (int i = 0; i < 4; ++i )
        {
            vertices[i] = new Vector3(0,0,0);
        }

        // colors
        Color[] colors = new Color[4];
        for (int i = 0; i < 4; ++i)
        {
            // Alpha is fixed here when the mesh is built; changing glowAlpha afterwards does not
            // affect this mesh.
            colors[i] = new Color(1, 1, 1, glowAlpha);
        }
        
        // triangles
        int[] tris = new int[6];
        // Two triangles share the edge between vertices 1 and 2; vertices 0 and 1 form the band's
        // trailing edge, and 2 and 3 its leading edge.
        tris[0] = 0;
        tris[1] = 1;
        tris[2] = 2;
        
        tris[3] = 2;
        tris[4] = 1;
        tris[5] = 3;

        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.triangles = tris;
    }

    void UpdateGlowGeometry(float t)
    {
        // Applied again on every glow frame, so the quad follows the widget if it moves.
        glowMeshFilter.transform.localPosition = transform.localPosition + new Vector3(0.0f, 0.0f, effectsZ);
        glowMeshFilter.transform.localRotation = transform.localRotation;

        // The sweep runs along the diagonal from the top-left corner (xMin, yMax) to the
        // bottom-right corner (xMax, yMin).
        Vector2 left = new Vector2(bounds.xMin, bounds.yMax);
        Vector2 right = new Vector2(bounds.xMax, bounds.yMin);
        Vector2 p = Vector2.Lerp(left, right, t);

        float distleft = Vector2.Distance(p, left);

        float distright = Vector2.Distance(p, right);

        float halfWidth = 0.5f * glowWidth;
        float diag = Vector2.Distance(left, right);
        // ratio turns half the band width into a fraction of the diagonal, so p_left and p_right
        // lie glowWidth apart around p. With the default 100 by 100 bounds the diagonal is about
        // 141.4, so a glowWidth of 20 gives a ratio of about 0.0707.
        float ratio = halfWidth / diag;

        Vector2 p_left = Vector2.Lerp(left, right, t - ratio);
        Vector2 p_right = Vector2.Lerp(left, right, t + ratio);

        Vector3[] vertices = new Vector3[4];

        // Near the start of the sweep, the trailing edge collapses onto the top-left corner,
        // giving a triangle instead of a quad.
        if (distleft < halfWidth)
        {
            vertices[0] = vertices[1] = new Vector3(left.x, left.y, 0);
        }
        else
        {
            // Otherwise the edge runs from p_left along the 45-degree direction to the nearer of
            // the left or bottom sides, then to the nearer of the right or top sides. At t = 0.5
            // with default bounds, p_left is about (-7.07, 7.07), which gives vertices (-50,
            // -35.86) and (35.86, 50).
            float a = p_left.x - bounds.xMin;
            float b = p_left.y - bounds.yMin;
            float smallest = Mathf.Min(a, b);

            vertices[0] = new Vector3(p_left.x - smallest, p_left.y - smallest, 0.0f);

            a = bounds.xMax - p_left.x;
            b = bounds.yMax - p_left.y;
            smallest = Mathf.Min(a, b);

            vertices[1] = new Vector3(p_left.x + smallest, p_left.y + smallest, 0.0f);
        }

        if (distright < halfWidth)
        {
            // In the same way, the leading edge collapses onto the bottom-right corner near the
            // end of the sweep.
            vertices[2] = vertices[3] = new Vector3(right.x, right.y, 0);
        }
        else
        {
            float a = p_right.x - bounds.xMin;
            float b = p_right.y - bounds.yMin;
            float smallest = Mathf.Min(a, b);

            vertices[2] = new Vector3(p_right.x - smallest, p_right.y - smallest, 0.0f);

            a = bounds.xMax - p_right.x;
            b = bounds.yMax - p_right.y;
            smallest = Mathf.Min(a, b);

            vertices[3] = new Vector3(p_right.x + smallest, p_right.y + smallest, 0.0f);

        }

        // the mesh & component are inside the same gameobject
        glowMeshFilter.mesh.vertices = vertices;
    }
}
