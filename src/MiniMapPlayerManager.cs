/*
 * Owns one combined mesh that holds every car's minimap disc. GeneratePlayers must be called once
 * first: it creates a child MiniMapPlayer for each race player and builds the shared buffers, and
 * until then LateUpdate returns at once. Each LateUpdate clears the buffers, lets every marker
 * append its disc, and replaces the whole mesh, so the mesh is rebuilt every frame. Because
 * LateUpdate follows the Update calls, the markers have already moved to this frame's car
 * positions.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class MiniMapPlayerManager : MonoBehaviour {

    private MiniMap miniMap;
    private MiniMapPlayer[] players;
    
    /// <summary>
    /// Created in GeneratePlayers from the per-player vertex and index counts, then cleared rather
    /// than recreated on each LateUpdate.
    /// </summary>
    private ListArray<Vector3> vertices;
    private ListArray<Vector3> normals;
    private ListArray<Vector2> uvs;
    private ListArray<Color> colors;
    private ListArray<int> indices;

    // public
    public Vector3 offset = new Vector3(0, -175, 0);
    /// <summary>
    /// Picked per car in MiniMapPlayer.GenerateGeometry: the AI colour is checked first, then
    /// local, otherwise the online colour.
    /// </summary>
    public Color humanPlayerColor = new Color(1, 0, 0);
    public Color aiPlayerColor = new Color(0, 0, 1);
    public Color onlinePlayerColor = new Color(0, 1, 0);

	// Use this for initialization
	void Start() {
	
	}

    void LateUpdate() {
        if (players == null)
            return;

        vertices.Clear();
        normals.Clear();
        uvs.Clear();
        colors.Clear();
        indices.Clear();

        for (int i = 0; i < players.Length; i++) {
            players[i].GenerateGeometry(vertices, normals, uvs, colors, indices);
        }

        MeshFilter mf = GetComponent<MeshFilter>();
        Mesh mesh = mf.mesh;
        // Clearing first drops the old triangles, so a smaller vertex array can be assigned
        // without the old indices pointing past its end.
        mesh.Clear();
        // Only the entries in use: a car no longer drawn leaves no disc behind.
        mesh.vertices = vertices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.colors = colors.ToArray();
        // Triangles are assigned last, once the vertex arrays they index into are in place.
        mesh.triangles = indices.ToArray();
    }

    public void GeneratePlayers(MiniMap miniMap) {
        // A second call returns early and keeps the first set of markers and buffers.
        DebugUtils.Assert(players == null, "Trying to create the players twice!");
        if (players != null)
            return;

        this.miniMap = miniMap;
        RaceManager raceManager = miniMap.RaceManager;
        // One marker per race player, in the race manager's player order.
        players = new MiniMapPlayer[raceManager.NumPlayers];
        for (int i = 0; i < players.Length; i++)
            players[i] = CreatePlayer(raceManager.GetLogicPlayer(i));

        int numPlayers = players.Length;
        vertices = new ListArray<Vector3>(numPlayers * MiniMapPlayer.NumVerticesPerPlayer);
        normals = new ListArray<Vector3>(numPlayers * MiniMapPlayer.NumVerticesPerPlayer);
        uvs = new ListArray<Vector2>(numPlayers * MiniMapPlayer.NumVerticesPerPlayer);
        colors = new ListArray<Color>(numPlayers * MiniMapPlayer.NumVerticesPerPlayer);
        indices = new ListArray<int>(numPlayers * MiniMapPlayer.NumIndicesPerPlayer);
    }

    private MiniMapPlayer CreatePlayer(LogicPlayer logicPlayer) {
        GameObject minimapPlayerObj = new GameObject("MiniMapPlayer" + logicPlayer.playerIndex);
        MiniMapPlayer minimapPlayer = minimapPlayerObj.AddComponent<MiniMapPlayer>();
        minimapPlayer.player = logicPlayer;
        minimapPlayer.manager = this;

        minimapPlayerObj.transform.parent = transform;
        // Placed at once so the marker starts at the car's spot before its own Update runs.
        minimapPlayerObj.transform.position = logicPlayer.transform.position + offset;
        minimapPlayerObj.transform.rotation = logicPlayer.transform.rotation;

        return minimapPlayer;
    }

}
