/*
 * Records skid trails as a ring buffer of nodes and turns them into one dynamic mesh on this
 * object's MeshFilter. Callers feed AddSkidMark one point at a time and pass back the index it
 * returned last time, so each node links to its predecessor. The mesh gets one quad per node,
 * running from the predecessor's left and right edge points to the node's own. Every added index
 * is queued in dirtyNodes, and LateUpdate rewrites only those quads and uploads the arrays once
 * per frame. Node indices keep counting past maxSkidmarkNodes and are taken modulo the capacity,
 * so the oldest quads are overwritten in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SkidmarkManager : MonoBehaviour
{
    /// <summary>
    /// One point on a trail; its slot in skidmarks also owns one quad's worth of entries in the
    /// mesh arrays.
    /// </summary>
    public struct SkidmarkNode
    {
        public Vector3 pos;
        public Vector3 normal;
        public Vector4 tangent;

        /// <summary>
        /// Edge points half a skidmarkWidth to either side of pos, across the direction of travel;
        /// they become the quad corners shared with the next node.
        /// </summary>
        public Vector3 posLeft;
        public Vector3 posRight;

        /// <summary>
        /// Clamped to 0..1 and written as the vertex alpha, in place of color.a.
        /// </summary>
        public float intensity;
        /// <summary>
        /// Unwrapped index that AddSkidMark returned for the previous node, or negative when this
        /// node starts a trail.
        /// </summary>
        public int prevSkidmarkIndex;
        public Color color;

        /// <summary>
        /// True once the node is far enough from its predecessor to stand as its own segment; while
        /// false, the next AddSkidMark chained to it moves this node instead of adding one.
        /// </summary>
        public bool finalPos;
    }
    /// <summary>
    /// Ring buffer of maxSkidmarkNodes nodes, indexed by node index modulo the capacity.
    /// </summary>
    private SkidmarkNode[] skidmarks;
    /// <summary>
    /// Count of nodes created since Awake or Reset; it is not wrapped, so values past
    /// maxSkidmarkNodes mean older slots have been reused.
    /// </summary>
    private int numNodes;
    private int numNodesLastUpdate;

    /// <summary>
    /// Cached square so distance checks can use sqrMagnitude; the default 0.25 gives 0.0625. It is
    /// set only in Awake, so later edits of minDistanceBetweenNodes are not picked up.
    /// </summary>
    private float minDistanceBetweenNodesSq;

    /// <summary>
    /// Per-vertex data with four entries per node slot (slot i uses 4i..4i+3); meshTriangles holds
    /// six indices per slot.
    /// </summary>
    private ListArray<Vector3> meshVerts;
    private ListArray<Vector3> meshNormals;
    private ListArray<Vector4> meshTangents;
    private ListArray<Color> meshColors;
    private ListArray<Vector2> meshUVs;
    private ListArray<int> meshTriangles;

    public int maxSkidmarkNodes = 1024;
    public float skidmarkWidth = 0.05f;
    public float height = 0.1f;

    public float minDistanceBetweenNodes = 0.25f;
    public float timeBetweenNodes = 0.025f;

    /// <summary>
    /// Unwrapped indices touched by AddSkidMark since the last LateUpdate; an index can appear
    /// twice when a node is moved, which just rewrites the same slot.
    /// </summary>
    private List<int> dirtyNodes = new List<int>(64);

    public static Color DefaultSkidmarkColor
    {
        get
        {
            // Opaque black; only its RGB reaches the mesh, because vertex alpha comes from the
            // node intensity.
            return new Color(0f, 0f, 0f, 1f);
        }
    }

    private void Awake()
    {
        minDistanceBetweenNodesSq = minDistanceBetweenNodes * minDistanceBetweenNodes;

        // The buffer and mesh arrays are sized from maxSkidmarkNodes here, so changing that field
        // after Awake leaves them at the old size.
        skidmarks = new SkidmarkNode[maxSkidmarkNodes];
        numNodes = 0;

        for (int i = 0; i < maxSkidmarkNodes; i++)
        {
            skidmarks[i] = new SkidmarkNode();
        }

        MeshFilter filter = GetComponent(typeof(MeshFilter)) as MeshFilter;
        if (filter != null && filter.mesh == null)
            filter.mesh = new Mesh();

        // Capacities match a full buffer at 4 vertices and 6 indices per node, so the default 1024
        // nodes give 4096 and 6144.
        meshVerts = new ListArray<Vector3>(maxSkidmarkNodes * 4);
        meshNormals = new ListArray<Vector3>(maxSkidmarkNodes * 4);
        meshTangents = new ListArray<Vector4>(maxSkidmarkNodes * 4);
        meshColors = new ListArray<Color>(maxSkidmarkNodes * 4);
        meshUVs = new ListArray<Vector2>(maxSkidmarkNodes * 4);
        meshTriangles = new ListArray<int>(maxSkidmarkNodes * 6);
    }

    private void LateUpdate()
    {
        // Runs after all Update calls, so every mark added this frame is uploaded in one pass;
        // frames without new marks do nothing.
        if (dirtyNodes.Count > 0)
        {
            UpdateDirtySkidmarkMesh();
            dirtyNodes.Clear();
            numNodesLastUpdate = numNodes;
        }
    }

    /// <summary>
    /// Empties the node buffer and the mesh arrays, and numNodes restarts at 0 so the next new node
    /// gets index 0 again. Indices kept from before the reset would refer to cleared nodes.
    /// </summary>
    public void Reset()
    {
        numNodes = 0;
        numNodesLastUpdate = -1;

        for (int i = 0; i < maxSkidmarkNodes; i++)
        {
            skidmarks[i] = new SkidmarkNode();
        }

        meshVerts.Clear();
        meshNormals.Clear();
        meshTangents.Clear();
        meshColors.Clear();
        meshUVs.Clear();
        meshTriangles.Clear();
    }

    /// <summary>
    /// Uses DefaultSkidmarkColor; the five-argument overload describes how prevIndex chains nodes.
    /// </summary>
    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int prevIndex)
    {
        return AddSkidMark(pos, normal, intensity, prevIndex, DefaultSkidmarkColor);
    }

    /// <summary>
    /// Adds or moves a trail point and returns its unwrapped index. The caller passes that index
    /// back as prevIndex on the next call to extend the same trail, or passes a negative prevIndex
    /// to start a new trail.
    /// </summary>
    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int prevIndex, Color color)
    {
        intensity = Mathf.Clamp01(intensity);

        int currIndex;
        SkidmarkNode currNode;

        // A predecessor that has not reached finalPos is reused rather than followed, so slow
        // movement slides one node forward instead of filling the buffer with tiny segments. The
        // reused node keeps its own prevSkidmarkIndex as the link.
        if (prevIndex >= 0 && !skidmarks[prevIndex % maxSkidmarkNodes].finalPos)
        {
            // this means the previous skidmark is actually the last one
            // we created because we didn't have enough movement to create a 
            // segment, so change it to a new position
            currIndex = prevIndex;
            currNode = skidmarks[currIndex % maxSkidmarkNodes];
        }
        else
        {
            // create a new position entry
            currIndex = numNodes;
            // numNodes grows without bound and is wrapped only when indexing; with 1024 slots,
            // index 1030 lands in slot 6.
            currNode = skidmarks[currIndex % maxSkidmarkNodes];
            currNode.prevSkidmarkIndex = prevIndex;
            ++numNodes;
        }

        // Lifted along the surface normal by height (0.1 by default) so the quad sits above the
        // surface that was hit.
        currNode.pos = pos + (normal * height);
        currNode.normal = normal;
        currNode.intensity = intensity;
        currNode.color = color;

        if (prevIndex >= 0)
        {
            SkidmarkNode prevNode;
            // Follows the stored link, which differs from prevIndex when the node was reused
            // above. With the default spacing (0.0625 squared), a node 0.2 away gives 0.04, so
            // finalPos stays false and the next call moves this node again.
            int prevIndexTmp = currNode.prevSkidmarkIndex;
            prevNode = skidmarks[prevIndexTmp % maxSkidmarkNodes];

            // figure out how far we are from the last node
            float distSq = (prevNode.pos - currNode.pos).sqrMagnitude;

            // if we have a distance that's large enough, it's a new segment
            currNode.finalPos = distSq >= minDistanceBetweenNodesSq;

            // figure out the mesh coordinates 
            Vector3 posDelta = currNode.pos - prevNode.pos;
            // The cross of travel direction and surface normal points sideways along the surface.
            // If the node has not moved from its predecessor, the delta is zero and normalized
            // gives a zero vector, which puts both edge points on pos.
            Vector3 crossDir = Vector3.Cross(posDelta, normal).normalized;
            // With the default width 0.05, each edge point lies 0.025 from pos.
            currNode.posLeft = currNode.pos - (0.5f * skidmarkWidth * crossDir);
            currNode.posRight = currNode.pos + (0.5f * skidmarkWidth * crossDir);
            currNode.tangent = new Vector4(crossDir.x, crossDir.y, crossDir.z, 1.0f);

            // should we also update the parent node? only if this is the first
            // update for it, because we don't alpha falloff until we move off of
            // the first position --
            if (prevNode.prevSkidmarkIndex == -1)
            {
                // also update the node itself
                prevNode.tangent = currNode.tangent;
                // A trail's first node had no direction when it was added, so its edge points and
                // tangent are filled in now from the first segment's direction.
                prevNode.posLeft = prevNode.pos - (0.5f * skidmarkWidth * crossDir);
                prevNode.posRight = prevNode.pos + (0.5f * skidmarkWidth * crossDir);
                skidmarks[prevIndexTmp % maxSkidmarkNodes] = prevNode;
            }
        }
        else
        {
            // A trail start is final at once, so the next call chained to it always creates a new
            // node rather than moving this one.
            currNode.finalPos = true;
        }

        // SkidmarkNode is a struct, so the edited copy must be written back to keep the change.
        skidmarks[currIndex % maxSkidmarkNodes] = currNode;
        // Queued for LateUpdate; the mesh does not change until then.
        dirtyNodes.Add(currIndex);
        return currIndex;
    }

    /// <summary>
    /// Regenerates every quad from scratch in slot order, filling the mesh arrays with Add instead
    /// of writing fixed slots as UpdateDirtySkidmarkMesh does.
    /// </summary>
    private void RebuildSkidmarksMesh()
    {
        MeshFilter filter = GetComponent(typeof(MeshFilter)) as MeshFilter;
        Mesh mesh = filter.mesh;

        int numSegmentsCreated = 0;

        meshVerts.Clear();
        meshNormals.Clear();
        meshTangents.Clear();
        meshColors.Clear();
        meshUVs.Clear();
        meshTriangles.Clear();

        // Only slots that have held a node are visited; once the buffer has wrapped, that is all
        // of them.
        int numToProcess = Mathf.Min(numNodes, maxSkidmarkNodes);
        for (int i = 0; i < numToProcess; ++i)
        {
            int prevIndex = i;
            // Follows the link only while the predecessor's index is greater than numNodes -
            // maxSkidmarkNodes; otherwise the node pairs with itself and its quad has no length.
            if ((skidmarks[i].prevSkidmarkIndex >= 0) && (skidmarks[i].prevSkidmarkIndex > (numNodes - maxSkidmarkNodes)))
            {
                prevIndex = skidmarks[i].prevSkidmarkIndex % maxSkidmarkNodes;
            }
            SkidmarkNode prevNode = skidmarks[prevIndex];
            SkidmarkNode currNode = skidmarks[i];

            // create four new vertices, make two normal faces
            meshVerts.Add(prevNode.posLeft);
            meshVerts.Add(prevNode.posRight);

            meshVerts.Add(currNode.posLeft);
            meshVerts.Add(currNode.posRight);

            meshNormals.Add(prevNode.normal);
            meshNormals.Add(prevNode.normal);

            meshNormals.Add(currNode.normal);
            meshNormals.Add(currNode.normal);

            meshTangents.Add(prevNode.tangent);
            meshTangents.Add(prevNode.tangent);

            meshTangents.Add(currNode.tangent);
            meshTangents.Add(currNode.tangent);

            meshColors.Add(new Color(prevNode.color.r, prevNode.color.g, prevNode.color.b, prevNode.intensity));
            meshColors.Add(new Color(prevNode.color.r, prevNode.color.g, prevNode.color.b, prevNode.intensity));

            meshColors.Add(new Color(currNode.color.r, currNode.color.g, currNode.color.b, currNode.intensity));
            meshColors.Add(new Color(currNode.color.r, currNode.color.g, currNode.color.b, currNode.intensity));

            // bottom left, bottom right, top left, (2nd tri) top right
            meshUVs.Add(new Vector2(0.0f, 0.0f));
            meshUVs.Add(new Vector2(1.0f, 0.0f));

            meshUVs.Add(new Vector2(0.0f, 1.0f));
            meshUVs.Add(new Vector2(1.0f, 1.0f));

            // Each segment's vertices start at 4 * segment, and triangles (0,1,2) and (2,1,3)
            // cover the quad between the previous and the current edge points.
            meshTriangles.Add((numSegmentsCreated * 4) + 0);
            meshTriangles.Add((numSegmentsCreated * 4) + 1);	// left tri
            meshTriangles.Add((numSegmentsCreated * 4) + 2);

            meshTriangles.Add((numSegmentsCreated * 4) + 2);
            meshTriangles.Add((numSegmentsCreated * 4) + 1);	// right tri
            meshTriangles.Add((numSegmentsCreated * 4) + 3);

            numSegmentsCreated++;
        }

        mesh.vertices = meshVerts.InternalArray;
        mesh.normals = meshNormals.InternalArray;
        mesh.tangents = meshTangents.InternalArray;
        mesh.colors = meshColors.InternalArray;
        mesh.uv = meshUVs.InternalArray;

        if (numNodes < maxSkidmarkNodes)
        {
            mesh.triangles = meshTriangles.ToArray();
        }
        else
        {
            mesh.triangles = meshTriangles.InternalArray;
        }
    }

    /// <summary>
    /// Rewrites only the quads of the nodes in dirtyNodes, then hands the arrays to the mesh. Each
    /// node's quad lives at a fixed slot, so after wrap-around a new node replaces the oldest quad.
    /// </summary>
    private void UpdateDirtySkidmarkMesh()
    {
        MeshFilter filter = GetComponent(typeof(MeshFilter)) as MeshFilter;
        Mesh mesh = filter.mesh;

        // Flags the mesh for frequent updates, since this runs on every frame that adds marks.
        mesh.MarkDynamic();

        for (int i = 0; i < dirtyNodes.Count; ++i)
        {
            // Wrapped slot of the dirty node; index 2050 with 1024 slots gives slot 2 and vertices
            // 8..11.
            int modNode = dirtyNodes[i] % maxSkidmarkNodes;
            int arrayStart = 4 * modNode;
            int arrayEnd = arrayStart + 4;

            // The arrays grow only as far as the highest slot written so far, here just enough to
            // cover this slot.
            if (meshVerts.Count < arrayEnd)
            {
                // resize arrays
                meshVerts.Resize(arrayEnd);
                meshUVs.Resize(arrayEnd);
                meshNormals.Resize(arrayEnd);
                meshTangents.Resize(arrayEnd);
                meshColors.Resize(arrayEnd);

                // The triangle list is sized to match, with six indices for every slot up to and
                // including modNode.
                int triArrayEnd = 6 * (modNode + 1);
                meshTriangles.Resize(triArrayEnd);
            }

            int prevIndex = modNode;
            // The predecessor is used only while its index is still in the live window. With 1024
            // slots and numNodes 1100, a link to 80 is kept (80 > 76). A link to 70 is not, since
            // slot 70 now holds node 1094, and the quad then spans this node's own edge points.
            if ((skidmarks[modNode].prevSkidmarkIndex >= 0) && (skidmarks[modNode].prevSkidmarkIndex > (numNodes - maxSkidmarkNodes)))
            {
                prevIndex = skidmarks[modNode].prevSkidmarkIndex % maxSkidmarkNodes;
            }
            SkidmarkNode prevNode = skidmarks[prevIndex];
            SkidmarkNode currNode = skidmarks[modNode];

            // create four new vertices, make two normal faces
            meshVerts[arrayStart] = prevNode.posLeft;
            meshVerts[arrayStart + 1] = prevNode.posRight;

            meshVerts[arrayStart + 2] = currNode.posLeft;
            meshVerts[arrayStart + 3] = currNode.posRight;

            meshNormals[arrayStart] = prevNode.normal;
            meshNormals[arrayStart + 1] = prevNode.normal;

            meshNormals[arrayStart + 2] = currNode.normal;
            meshNormals[arrayStart + 3] = currNode.normal;

            meshTangents[arrayStart] = prevNode.tangent;
            meshTangents[arrayStart + 1] = prevNode.tangent;

            meshTangents[arrayStart + 2] = currNode.tangent;
            meshTangents[arrayStart + 3] = currNode.tangent;

            meshColors[arrayStart] = new Color(prevNode.color.r, prevNode.color.g, prevNode.color.b, prevNode.intensity);
            meshColors[arrayStart + 1] = new Color(prevNode.color.r, prevNode.color.g, prevNode.color.b, prevNode.intensity);

            meshColors[arrayStart + 2] = new Color(currNode.color.r, currNode.color.g, currNode.color.b, currNode.intensity);
            meshColors[arrayStart + 3] = new Color(currNode.color.r, currNode.color.g, currNode.color.b, currNode.intensity);

            meshUVs[arrayStart] = new Vector2(0, 0);
            meshUVs[arrayStart + 1] = new Vector2(1, 0);

            meshUVs[arrayStart + 2] = new Vector2(0, 1);
            meshUVs[arrayStart + 3] = new Vector2(1, 1);

            // The triangle indices point at this slot's own four vertices, with the same winding
            // as the full rebuild.
            int triStart = 6 * modNode;
            meshTriangles[triStart] = arrayStart;
            meshTriangles[triStart + 1] = arrayStart + 1;	// left tri
            meshTriangles[triStart + 2] = arrayStart + 2;

            meshTriangles[triStart + 3] = arrayStart + 2;
            meshTriangles[triStart + 4] = arrayStart + 1;	// right tri
            meshTriangles[triStart + 5] = arrayStart + 3;
        }

        mesh.vertices = meshVerts.InternalArray;
        mesh.normals = meshNormals.InternalArray;
        mesh.tangents = meshTangents.InternalArray;
        mesh.colors = meshColors.InternalArray;
        mesh.uv = meshUVs.InternalArray;

        if (numNodes < maxSkidmarkNodes)
        {
            mesh.triangles = meshTriangles.ToArray();
        }
        else
        {
            mesh.triangles = meshTriangles.InternalArray;
        }

        // Bounds are refreshed from the new vertices so the mesh is culled against where the marks
        // now are.
        mesh.RecalculateBounds();
    }
}
