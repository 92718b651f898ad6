/*
 * Builds a static ribbon mesh of the AI track for the minimap. PrepareMiniMapTrack finds the
 * scene's AITrack, builds the mesh once, turns shadows off and moves the object to the MiniMap
 * layer. GenerateGeometry walks the node graph breadth first from the start node, turning each
 * node into geometry once. For every link from a node to one of its next nodes it adds a strip of
 * quads shaped by GeneratePathPoints. All vertices get an upward normal and the track colour, and
 * are shifted by offset.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MiniMapTrack : MonoBehaviour {

    public const int NumSubSteps = 2;
    /// <summary>
    /// Each link has a left and right point at NumSubSteps + 1 cross sections: 2 * (1 + 2) = 6
    /// vertices, forming two quads.
    /// </summary>
    public const int NumVerticesPerLink = 2 * (1 + NumSubSteps);

    public Vector3 offset = new Vector3(0, -200, 0);

    public Material material;
    public Color color;
    private AITrack track;

    /// <summary>
    /// GenerateGeometry reads track.startNode, so an AITrack must already be in the scene.
    /// </summary>
    public void PrepareMiniMapTrack() {
        // get the track
        track = FindObjectOfType(typeof(AITrack)) as AITrack;

        GenerateGeometry();

        // set the material
        if (material != null)
            renderer.material = material;

        renderer.castShadows = false;
        renderer.receiveShadows = false;

        // MiniMapCamera.ConfigureCamera culls every layer but this one, so the track is seen only
        // through the minimap camera.
        gameObject.layer = LayerMask.NameToLayer("MiniMap");
    }

    public void GenerateGeometry() {
        List<Vector3> vertices = new List<Vector3>();
        List<Color> colors = new List<Color>();
        List<int> indices = new List<int>();

        List<AITrackNode> nodesQueue = new List<AITrackNode>();
        // Visited list, so a node reached from several nodes, or inside a loop, is built only
        // once; IndexOf makes each check linear in the nodes seen so far.
        List<AITrackNode> nodesUsed = new List<AITrackNode>();

        nodesQueue.Add(track.startNode);
        while (nodesQueue.Count > 0) {
            AITrackNode node = nodesQueue[0];
            nodesQueue.RemoveAt(0);

            if (nodesUsed.IndexOf(node) >= 0)
                continue;

            GenerateNodeGeometry(node, vertices, colors, indices);

            // Successors are queued even when already built; the visited check skips them when
            // they are dequeued.
            for (int i = 0; i < node.next.Length; i++) {
                nodesQueue.Add(node.next[i]);
            }

            nodesUsed.Add(node);
        }
   
        Vector3[] normals = new Vector3[vertices.Count];
        for (int i = 0; i < normals.Length; i++) {
            normals[i] = new Vector3(0, 1, 0);
        }

        MeshFilter mf = GetComponent<MeshFilter>();
        Mesh mesh = mf.mesh;
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.colors = colors.ToArray();
        mesh.normals = normals;
        mesh.triangles = indices.ToArray();

        return;
    }

    private void GenerateNodeGeometry(AITrackNode node, List<Vector3> vertices, List<Color> colors, List<int> indices) {
        for (int i = 0; i < node.next.Length; i++)
            GenerateLinkGeometry(node, node.next[i], vertices, colors, indices);
    }

    private void GenerateLinkGeometry(AITrackNode node, AITrackNode next, List<Vector3> vertices, List<Color> colors, List<int> indices) {
        // Adds the same count of colours as GenerateGeometryForPoints adds vertices, which keeps
        // both lists aligned.
        for (int i = 0; i < NumVerticesPerLink; i++)
            colors.Add(color);

        Vector3[] sidePts = GeneratePathPoints(node, next);

        GenerateGeometryForPoints(sidePts, vertices, indices);
    }

    private Vector3[] GeneratePathPoints(AITrackNode node, AITrackNode next) {

        Vector3[] sidePts = new Vector3[NumVerticesPerLink];
        sidePts[0 + 0 * 2] = node.LeftPos;
        sidePts[0 + 0 * 2 + 1] = node.RightPos;

        sidePts[0 + NumSubSteps * 2] = next.LeftPos;
        sidePts[0 + NumSubSteps * 2 + 1] = next.RightPos;

        Vector3 dn = node.transform.position;
        Vector3 dm = next.transform.position;

        Vector3 tn = node.transform.forward;
        Vector3 tm = next.transform.forward;

        Vector3 c1 = dn;
        Vector3 c1tang = tn;
        // Half the straight distance between the nodes, used as the length of the step taken along
        // the current tangent.
        float tsize = (dm - dn).magnitude / 2f;

        // Only interior sections are computed; the first and last come from the nodes' edge
        // positions. With NumSubSteps = 2 this runs once, at f = 0.5.
        for (int i = 1; i < NumSubSteps; i++) {
            float f = ((float)i) / NumSubSteps;
            Vector3 calcpoint = (1-f) * dn + f * dm;
            Vector3 c1next = c1 + c1tang * tsize;
            // Blends the point reached along the start tangent with the straight-line point; at f
            // = 0.5 it is their midpoint, bending the path towards the start node's heading.
            Vector3 calcpoint2 = (1-f) * c1next + f * calcpoint;

            // calculate tangent at this point
            c1tang = ((1-f) * tn + f * tm).normalized;

            // Crossing with up gives the horizontal side direction: for a forward of +z it is -x,
            // the left side, matching LeftPos at the even indices.
            Vector3 normTang = Vector3.Cross(c1tang, new Vector3(0, 1, 0)).normalized;
            // Width is blended from one node to the next, so the ribbon narrows or widens
            // smoothly.
            float width = (1-f) * node.width + f * next.width;
            sidePts[0 + i * 2] = calcpoint2 + 0.5f * width * normTang;
            sidePts[1 + i * 2] = calcpoint2 - 0.5f * width * normTang;

            c1 = calcpoint2;
        }
        
        return sidePts;
    }

    private void GenerateGeometryForPoints(Vector3[] sidePts, List<Vector3> vertices, List<int> indices) {
        int baseInd = vertices.Count;
        for (int i = 0; i < sidePts.Length; i++)
            vertices.Add(sidePts[i] + offset);

        // Points come in left/right pairs, so 6 points give 3 sections and 2 quads.
        int numSegments = (sidePts.Length / 2) - 1;

        for (int i = 0; i < numSegments; i++) {
            // triangle 1
            indices.Add(baseInd + i * 2 + 0); // one front
            indices.Add(baseInd + i * 2 + 2); // one next-front
            indices.Add(baseInd + i * 2 + 1); // one back

            // triangle 2
            indices.Add(baseInd + i * 2 + 1); // one back
            indices.Add(baseInd + i * 2 + 2); // one next-front
            indices.Add(baseInd + i * 2 + 3); // one next-back
        }
    }

}
