/*
 * Defines one node of the AI racing line as a scene component: a point with a width, a racing-line
 * fraction across that width, and speed and drift values, joined to its successors through the
 * next array. In Awake each node adds itself to its successors' prev lists and re-aims them, so a
 * node's rotation, and with it its edge points, follows the average of its incoming and outgoing
 * directions. AITrackLink objects read those edges and interpolate the per-node values. Distances
 * from the start line are built up from predecessors once they are ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AITrackNode : DebugRenderObj
{
    public static Color NodeColor = new Color( 0.1f, 0.8f, 0.6f );
    public static Color TrackColor = new Color( 0.65f, 0.1f, 0.9f );
    public static Color CenterColor = new Color( 0.5f, 1f, 0.8f );
    public static Color RacingLineColor = new Color( 1f, 0.9f, 0.1f );

    /// <summary>
    /// Full track width at this node. LeftPos and RightPos sit half of it to each side along
    /// transform.right, so the default 20 puts each edge 10 units from the node, and AITrackLink
    /// uses those edges as quad corners.
    /// </summary>
    public float           width = 20.0f;
    public float           racingLine = 0.5f;                // Where the line is. This line should be centered quite often
                                                          // (do not over - or under -steer!)   0.5f is centered;  0.0f is totally left side;  1.0f is totally right side
    public float           driftingChances = 0.0f;            // from 0 to 1.0f - We just pick a normalized value
    public bool            shortcut = false;
    public bool            keepDrifting = false;
    public float           idealSpeedKmh = 400.0f;               // The ideal speed in KM/H, not meters per second!
    public bool            canRespawn = true;
    public float           preRaceCamHeight = 4;
    public float           preRaceCamFocusHeight = -2;

    /// <summary>
    /// Successors set in the editor; more than one entry makes the track branch. CalculateTransform
    /// reads next.Length with no null check.
    /// </summary>
    public AITrackNode[]	next;
    internal List<AITrackNode> prev = new List<AITrackNode>();
    private List<AITrackLink> prevLinks = new List<AITrackLink>();
    private List<AITrackLink> nextLinks = new List<AITrackLink>();

    internal float idealSpeed;
    internal float totalDistanceFromStartLine = 0.0f;

    // public functions:
    public Vector3    LeftPos { get { return transform.position - 0.5f * width * transform.right; } }
    public Vector3    RightPos { get { return transform.position + 0.5f * width * transform.right; } }

    // dynamic connections
    public List<AITrackLink> PrevLinks { get { return prevLinks; } }
    public List<AITrackLink> NextLinks { get { return nextLinks; } }

    /// <summary>
    /// Lerps from the left edge to the right edge by racingLine. With width 20 and racingLine 0.25
    /// the result is 0.75·Left + 0.25·Right, which is 5 units left of the node centre.
    /// </summary>
    public Vector3	RacingLinePos
    {
        get
        {
            Vector3 racingLinePos = ( 1.0f - racingLine ) * LeftPos +
                                     racingLine * RightPos;
            return racingLinePos;
        }
    }

    // Unity functions:
    private void Awake()
    {
        // Adding itself to a successor before re-aiming it matters, because the successor's
        // CalculateTransform averages over its prev list. A successor is recomputed each time
        // another predecessor registers.
        if(next != null)
        {
            for(int n = 0; n < next.Length; n++)
            {
                next[n].prev.Add(this);
                next[n].CalculateTransform();
            }

            CalculateTransform();
        }

        idealSpeed = Utils.KmhToMs(idealSpeedKmh);
    }

    void OnDrawGizmos()
    {

        Gizmos.color = NodeColor;
        Gizmos.DrawCube(transform.position, new Vector3(2, 2, 2));

        // helper to check validity at edit time:
        try
        {
            // Re-aims the node while drawing, so the edges follow nodes that are moved in the
            // editor. The empty catch stops an exception from an incomplete node setup from ending
            // the drawing at this point.
            CalculateTransform();
        }
        catch { }

        Gizmos.color = TrackColor;
        Gizmos.DrawLine( transform.position,
                         transform.position + 0.5f * width * transform.right );
        Gizmos.DrawLine( transform.position,
                         transform.position - 0.5f * width * transform.right );

        foreach(AITrackNode n in next)
        {
            if(n == null) continue;

            Gizmos.color = CenterColor;
            Gizmos.DrawLine(transform.position, n.transform.position);
            Gizmos.color = TrackColor;

            Gizmos.DrawLine(RightPos, n.RightPos);
            Gizmos.DrawLine(LeftPos, n.LeftPos);

            Gizmos.color = RacingLineColor;
            Gizmos.DrawLine(RacingLinePos, n.RacingLinePos);
        }
    }

    public static bool RenderAITrack = false;

    public override void DebugRender()
    {
        if ( RenderAITrack )
        {
            DrawHelper.DrawLine( transform.position,
                                 transform.position + 0.5f * width * transform.right,
                                 TrackColor );
            DrawHelper.DrawLine( transform.position,
                                 transform.position - 0.5f * width * transform.right,
                                 TrackColor );

            foreach ( AITrackNode n in next )
            {
                DrawHelper.DrawLine( transform.position, n.transform.position, CenterColor );
                DrawHelper.DrawLine( RightPos, n.RightPos, TrackColor );
                DrawHelper.DrawLine( LeftPos, n.LeftPos, TrackColor );
                DrawHelper.DrawLine( RacingLinePos, n.RacingLinePos, RacingLineColor );
            }
        }
    }

    //Compute the forward direction line, which basically is the average forward direction between the previous node and itself
    internal void CalculateTransform()
    {
        // Sums unit vectors from each predecessor to this node. With no predecessors, the current
        // forward stands in for them.
        Vector3 toPrevDir = prev.Count == 0 ? transform.forward : Vector3.zero;

        for(int n = 0; n < prev.Count; n++)
        {
            Vector3 toPrev = transform.position - prev[n].transform.position;
            toPrev.Normalize();
            toPrevDir += toPrev;
        }

        toPrevDir.Normalize();

        // Successors are summed the same way. Branches at 45° left and right, (−0.707,0,0.707) and
        // (0.707,0,0.707), sum to (0,0,1.414) and normalize to straight ahead.
        Vector3 toNextDir = next.Length == 0 ? transform.forward : Vector3.zero;

        for (int n = 0; n < next.Length; n++)
        {
            Vector3 toNext = next[n].transform.position - transform.position;
            toNext.Normalize();
            toNextDir += toNext;
        }

        toNextDir.Normalize();

        Vector3 forward = 0.5f * (toPrevDir + toNextDir);

        // At a full reversal the incoming and outgoing directions cancel and the average is near
        // zero. In that case the old forward is kept instead of looking at the node's own
        // position.
        if ( forward.sqrMagnitude > 0.00001f )
        {
            forward.Normalize();
        }
        else
        {
            forward = transform.forward;
        }

        // LookAt changes transform.right, so this step decides where LeftPos, RightPos and
        // RacingLinePos lie.
        transform.LookAt( transform.position + forward );
    }

    public void AddPrevLink( AITrackLink link )
    {
        // A link whose Next is not this node is reported and then kept out of the list. PrevLinks
        // therefore holds only links ending here, and AITrackLink.PrevLinks reads it through a
        // link's Prev node.
        DebugUtils.Assert( link.Next == this, "This link doesn't belong here!" );
        if ( link.Next != this ) return;

        prevLinks.Add( link );
    }

    public void AddNextLink( AITrackLink link )
    {
        DebugUtils.Assert( link.Prev == this, "This link doesn't belong here!" );
        if ( link.Prev != this ) return;

        nextLinks.Add( link );
    }

    internal void CalculateDistanceFromStartLine()
    {
        // Takes the longest route in. With predecessor A at 100 and 30 units away, and B at 120
        // and 5 units away, the result is max(130, 125) = 130. With no predecessors the result is
        // 0.
        float maxDist = 0.0f;

        for ( int i = 0; i < prev.Count; i++ )
        {
            float directDist = Vector3.Distance( transform.position, prev[ i ].transform.position );
            float travelDist = prev[ i ].totalDistanceFromStartLine + directDist;

            maxDist = Mathf.Max( maxDist, travelDist );
        }

        totalDistanceFromStartLine = maxDist;
    }

    // Return if we can start the traversal from here backward
    internal bool CanCalculateDistFromStart()
    {
        // Returns true only when every predecessor's distance is 0 or more, so a negative value
        // marks a node as not ready. The loop stops at the first such predecessor, and an empty
        // prev list gives true.
        bool canCalc = true;

        for ( int i = 0; canCalc && i < prev.Count; i++ )
        {
            canCalc = prev[ i ].totalDistanceFromStartLine >= 0.0f;
        }

        return canCalc;
    }
}
