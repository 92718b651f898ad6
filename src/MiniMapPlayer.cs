/*
 * Builds a flat disc marker for one car on the minimap. Start fills a local twelve-slice triangle
 * fan once, and Update keeps the object at the car's position plus the manager's offset. The
 * manager's LateUpdate then calls GenerateGeometry, which appends that fan, moved to this position
 * and tinted by player kind, to buffers shared by all cars. Nothing is appended unless the car is
 * playing or paused.
 */
using UnityEngine;

public class MiniMapPlayer : MonoBehaviour {

    public const int NumSteps = 12;
    /// <summary>
    /// One centre vertex plus one rim vertex per step gives 12 + 1 = 13 vertices, and each step is
    /// one triangle, so 12 * 3 = 36 indices.
    /// </summary>
    public const int NumVerticesPerPlayer = NumSteps + 1;
    public const int NumIndicesPerPlayer = NumSteps * 3;
    public const float Radius = 5.0f;

    public LogicPlayer player;
    public MiniMapPlayerManager manager;

    /// <summary>
    /// Local template filled once in Start; the parameters of GenerateGeometry share these names,
    /// so the template is reached through this.
    /// </summary>
    private Vector3[] vertices = new Vector3[NumVerticesPerPlayer];
    private Vector3[] normals = new Vector3[NumVerticesPerPlayer];
    private Vector2[] uvs = new Vector2[NumVerticesPerPlayer];
    private int[] indices = new int[NumIndicesPerPlayer];

	// Use this for initialization
	void Start() {
        GenerateInternalGeometry();
    }
	
	// Update is called once per frame
	void Update() {
        transform.position = player.transform.position + manager.offset;
	}

    public void GenerateGeometry(ListArray<Vector3> vertices, ListArray<Vector3> normals, ListArray<Vector2> uvs, ListArray<Color> colors, ListArray<int> indices) {
        if (player.State == LogicPlayer.PlayerState.Playing || player.State == LogicPlayer.PlayerState.Paused) {
            Color playerColor;
            if (player.IsAIPlayer)
                playerColor = manager.aiPlayerColor;
            else if (player.IsLocalPlayer)
                playerColor = manager.humanPlayerColor;
            else
                playerColor = manager.onlinePlayerColor;

            // Template indices run 0..12, so they are shifted past whatever the shared buffer
            // already holds; with two discs already in, this is 26.
            int baseIndex = vertices.Count;

            for (int i = 0; i < NumVerticesPerPlayer; i++) {
                vertices.Add(transform.position + this.vertices[i]);
                normals.Add(this.normals[i]);
                uvs.Add(this.uvs[i]);
                colors.Add(playerColor);
            }

            for (int i = 0; i < NumIndicesPerPlayer; i++)
                indices.Add(baseIndex + this.indices[i]);
        }

    }

    private void GenerateInternalGeometry() {
        // set the normals
        for (int i = 0; i < normals.Length; i++)
            normals[i] = new Vector3(0, 1, 0);

        // set the vertices
        vertices[0] = new Vector3(0, 0, 0);
        uvs[0] = new Vector2(0.5f, 0.5f); // middle of uvs

        for (int i = 1; i < NumVerticesPerPlayer; i++) {
            // Rim vertices 1..12 sit at 30 degree steps, and i = 12 gives 2 pi, the same direction
            // as angle 0.
            float a = (((float)i) / NumSteps) * 2 * Mathf.PI;
            float y = Mathf.Sin(a);
            float x = Mathf.Cos(a);

            vertices[i] = new Vector3(x * Radius, 0, y * Radius);

            // Maps the unit circle into the 0..1 texture square, so the rim touches the texture's
            // edges and the centre is at 0.5, 0.5.
            uvs[i] = new Vector2(0.5f + x * 0.5f, 0.5f + y * 0.5f);
        }

        // and the indices
        for (int i = 0; i < NumSteps; i++) {
            indices[i * 3 + 0] = 0;
            indices[i * 3 + 1] = i + 1;
            // Wraps the last triangle back to the first rim vertex: for i = 11 this is (12 % 12) +
            // 1 = 1.
            indices[i * 3 + 2] = ((i + 1) % NumSteps) + 1;
        }
    }
}
