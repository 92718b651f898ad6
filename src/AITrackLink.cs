using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class represents a link in the racing line used by the AI to control cars in races.
/// Links are defined as two consecutive nodes in the racing line and also holds the parent/children links,
/// which are 1 or 2 links near to it.
/// 
/// Each link tells the AI where it should be going in the next steps in the race and what racingLine
/// and speed it should have.
/// 
/// In addition, links have a 2D representation (a convex quad) with the stuff needed to do stuff like distance fields
/// 
/// The "Link Center Line" is the line (in 2D) that goes through the center of the link and parallel to its sides (Not through the center of the racing line!)
/// 
/// 
/// A bit more information:
/// We assume the racing line in general will always be mostly smooth, so when picking the preferedRacingLine for a specific point
/// in the race, we do a linear interpolation between the previous and next node
/// </summary>
public class AITrackLink
{
	private AITrackNode prev;
	private AITrackNode next;

	// Public Properties
	public AITrackNode Prev { get { return prev; } }
	public AITrackNode Next { get { return next; } }
	public float Length { get { return length; } }

	public Vector3 PrevPos { get { return prev.transform.position; } }
	public Vector3 NextPos { get { return next.transform.position; } }

	// dynamic connections
	public List<AITrackLink> PrevLinks { get { return Prev.PrevLinks; } }
	public List<AITrackLink> NextLinks { get { return Next.NextLinks; } }

	public Vector3 DirectionNormalized { get { return (NextPos - PrevPos).normalized; } }

	// Derived quantities:
	private float			length;

	private Vector2			prevLeft, prevRight;
	private Vector2			nextLeft, nextRight;


	/// <summary>
	/// Caches the length and the XZ corners of the quad at construction, so moving a node
	/// afterwards does not update them, while PrevPos and NextPos read the live transforms.
	/// </summary>
	public AITrackLink( AITrackNode prev, AITrackNode next )
	{
		this.prev = prev;
		this.next = next;

		this.length = Vector3.Distance( prev.transform.position, next.transform.position );

		this.prevLeft = new Vector2(prev.LeftPos.x, prev.LeftPos.z);
		this.prevRight = new Vector2(prev.RightPos.x, prev.RightPos.z);

		this.nextLeft = new Vector2(next.LeftPos.x, next.LeftPos.z);
		this.nextRight = new Vector2(next.RightPos.x, next.RightPos.z);
	}

	public bool IsShortcut
	{
		get { return prev.shortcut || next.shortcut; }
	}

	public bool KeepDrifting
	{
		get { return prev.keepDrifting || next.keepDrifting; }
	}

	public void DebugRender()
	{
		Color debugColorCenter = new Color(0.2f, 1f, 0.75f);
		Color debugColorLink = new Color(0.8f, 0.9f, 0.15f);

		Vector3 prevPos = PrevPos + new Vector3( 0.0f, 0.5f, 0.0f );
		Vector3 nextPos = NextPos + new Vector3( 0.0f, 0.5f, 0.0f );

		// the line that's the center of the link, to the point:
		DrawHelper.DrawLine( prevPos, nextPos, debugColorCenter );

		// and the quad corners
		Vector3 prevLeft3 = new Vector3( prevLeft.x, prevPos.y + 0.5f, prevLeft.y );
		Vector3 prevRight3 = new Vector3( prevRight.x, prevPos.y + 0.5f, prevRight.y );
		Vector3 nextLeft3 = new Vector3( nextLeft.x, nextPos.y + 0.5f, nextLeft.y );
		Vector3 nextRight3 = new Vector3( nextRight.x, nextPos.y + 0.5f, nextRight.y );

		DrawHelper.DrawLine( prevLeft3, nextLeft3, debugColorLink );
		DrawHelper.DrawLine( prevRight3, nextRight3, debugColorLink );
		DrawHelper.DrawLine( prevLeft3, prevRight3, debugColorLink );
	}

	// Operations
	// Gets the UV representation of a 3D point, in this quad (assumes point is inside):
	public Vector2 GetUV( Vector3 point )
	{
		Vector2 pointXZ = new Vector2( point.x, point.z );

		Line2D lineOfU1 = new Line2D( prevLeft, nextLeft );
		Line2D lineOfU2 = new Line2D( prevRight, nextRight );

		// t1 and t2 are the point's parameters along the left and right sides. They differ when
		// the two sides have different lengths.
		float t1 = lineOfU1.GetT( pointXZ );
		float t2 = lineOfU2.GetT( pointXZ );

		Vector2 pointOnU1 = Vector2.Lerp( prevLeft, nextLeft, t1 );
		Vector2 pointOnU2 = Vector2.Lerp( prevRight, nextRight, t2 );

		Line2D uLine = new Line2D( pointOnU1, pointOnU2 );
		float u = uLine.GetT( pointXZ );

		// u is clamped only to blend t1 and t2 into v. The returned u is left unclamped.
		float uClamped = Mathf.Clamp01( u );
		float v = Mathf.Lerp( t1, t2, uClamped );

		// On a NaN result, falls back to the centre of the prev edge so callers never receive NaN.
		if ( float.IsNaN( u ) ||
			float.IsNaN( v ))
		{
			// Don't let this get passed, there's x100 chances that it's going to crash!
			Debug.LogWarning("Error! Invalid UV position calculated!");
			u = 0.5f;
			v = 0.0f;
		}

		return new Vector2( u, v );
	}

	// Gets the 3D representation of a position from the UV space
	public Vector3 GetPoint( Vector2 uv )
	{
		Vector2 pointOnU1 = Vector2.Lerp( prevLeft, nextLeft, uv.y );
		Vector2 pointOnU2 = Vector2.Lerp( prevRight, nextRight, uv.y );

		Vector2 point = Vector2.Lerp( pointOnU1, pointOnU2, uv.x );
		float y = Mathf.Lerp(PrevPos.y, NextPos.y, uv.y);

		return new Vector3( point.x,
							y,
							point.y );
	}

	// returns true if this point belongs to this quad, using Line tests:
	public bool PointInLink( Vector3 pos )
	{
        Vector2 posXZ = new Vector2(pos.x, pos.z);
        // The test ray must reach past the quad from points far from it too, as TrackLink's does.
        float tallness = Mathf.Max(10000f, 2f * (length + prev.width + next.width));
        // The test ray goes from the point towards +Z on the XZ plane.
        Line2D line01 = new Line2D( posXZ, new Vector2( posXZ.x, posXZ.y + tallness ) );

		float t10;
        float t01;
		Vector2 inters;
        Line2D[] links = new[]
		    {
		        new Line2D( prevLeft, nextLeft ),
		        new Line2D( nextLeft, nextRight ),
		        new Line2D( nextRight, prevRight ),
		        new Line2D( prevRight, prevLeft )
		    };

		int intersectionCount = 0;

	    foreach ( Line2D line10 in links )
		{
            if (Line2D.IntersectVerticalSegments(line01, line10, out t01, out t10, out inters))
            {
                intersectionCount++;

                // A hit within 0.00001 of an edge end touches a shared corner and would be counted
                // twice, so it counts as inside straight away.
                if (t10 < 0.00001f || t10 > 0.99999f)
                {
                    Logger.Log(LogChannels.AI, "found a corner intersection: " + t10);

                    // if intersected at exactly at the corner of our test quad, we want to avoid 2 counts, so just return now
                    return true;
                }
            }
		}

		// if we intersected even numbers of times, we are out of the quad; if we intersected odd times, we are inside the quad:

		// intersectionCount will be either 0 or 1, because the link in 2D actually defines convex polygon
		return ( intersectionCount == 1 );
	}

	// Distance on the XZ plane from the point to the link's center segment:
	public float DistanceToLinkCenterLine( Vector3 pos )
	{
		Vector2 prev2 = new Vector2( PrevPos.x, PrevPos.z );
		Vector2 next2 = new Vector2( NextPos.x, NextPos.z );

		Line2D line = new Line2D( prev2, next2 );
		return line.MinDistanceSegmentToPoint( new Vector2( pos.x, pos.z ) );
	}

	/// <summary>
	/// Blends the racing line (0 is left, 1 is right) between the two nodes. v is the along-link
	/// parameter from GetUV.
	/// </summary>
	public float GetRacingLineU( float v )
	{
		float prevRacingLine = prev.racingLine;
		float nextRacingLine = next.racingLine;

		float u = Mathf.Lerp(prevRacingLine, nextRacingLine, v);
		return u;
	}

	public Vector3 GetRacingLinePos( float v )
	{
		Vector3 prevRacingLinePos, nextRacingLinePos;
		prevRacingLinePos = prev.RacingLinePos;
		nextRacingLinePos = next.RacingLinePos;
		Vector3 racingLinePos;
		racingLinePos = Vector3.Lerp( prevRacingLinePos, nextRacingLinePos, v );
		return racingLinePos;
	}

	public float GetIdealSpeed( float v )
	{
	    float idealSpeed = Mathf.Lerp( prev.idealSpeed,
                                       next.idealSpeed, v );
        return idealSpeed;
	}

	public float GetDriftingChances( float v )
	{
		float driftingChances = Mathf.Lerp(prev.driftingChances,
											next.driftingChances, v);
		return driftingChances;
	}

    #region v0.5 mods

	/// <summary>
	/// Advances uv.y by distance / length, leaving u untouched. For example, length 40, v 0.5 and
	/// distance 10 give v 0.75. Any distance past the next node carries into the link chosen by
	/// nextLinkDel, starting at v 0, with one recursion per link crossed.
	/// </summary>
	public static void MoveForward( ref AITrackLink link, ref Vector2 uv, float distance, SelectNextLinkDelegate nextLinkDel )
	{
		float distToNextNode = ( 1.0f - uv.y ) * link.length;


		// A distance exactly equal to what remains moves onto the next link at v 0 rather than
		// stopping at v 1.
		if ( distance < distToNextNode )
		{
			// will just move parameter forward
			float dU = distance / link.length;
			uv.y += dU;
			return;
		}

		// otherwise we need to recurse to neighbour nodes, update UVs and distance accordingly

		// select neighbour and plot the track ahead ( o = resources )
		link = nextLinkDel( link.NextLinks );
		uv.y = 0.0f;

		distance -= distToNextNode;
		
		// recurse!
		MoveForward( ref link, ref uv, distance, nextLinkDel );
	}

	/// <summary>
	/// Mirror of MoveForward: v falls by distance / length, and any remainder carries into a
	/// previous link chosen by nextLinkDel, entering at v 1.
	/// </summary>
	public static void MoveBackward( ref AITrackLink link, ref Vector2 uv, float distance, SelectNextLinkDelegate nextLinkDel )
	{
		float distToPrevNode = uv.y * link.length;


		if ( distance < distToPrevNode )
		{
			// will just move parameter backward
			float dU = distance / link.length;
			uv.y -= dU;
			return;
		}

		// otherwise we need to recurse to neighbour nodes, update UVs and distance accordingly

		// select neighbour and plot the track behind
		link = nextLinkDel( link.PrevLinks );
		uv.y = 1.0f;

		distance -= distToPrevNode;
		
		// recurse!
		MoveBackward( ref link, ref uv, distance, nextLinkDel );
	}

    #endregion
}
