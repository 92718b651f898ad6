using UnityEngine;

/// <summary>
/// Road section between two neighbouring nodes, modelled as a four-sided polygon on the XZ plane
/// from the nodes' left and right edge points.
/// </summary>
public class TrackLink {
	private TrackNode prev;
	private TrackNode next;
	private float length;

	private float startTrackProp;
	private float endTrackProp;

	private Vector2 prevLeft;
	private Vector2 prevRight;
	private Vector2 nextLeft;
	private Vector2 nextRight;

    private TrackLink prevLink;
    private TrackLink nextLink;
    
    public TrackLink(TrackNode prev, TrackNode next) {
		this.prev = prev;
		this.next = next;
		// Straight-line 3D distance between node centres, so height changes add to it.
		this.length = Vector3.Distance(prev.transform.position, next.transform.position);
		//cache corner positions for performance...
		this.prevLeft = new Vector2(prev.LeftPos.x, prev.LeftPos.z);
		this.prevRight = new Vector2(prev.RightPos.x, prev.RightPos.z);
		this.nextLeft = new Vector2(next.LeftPos.x, next.LeftPos.z);
		this.nextRight = new Vector2(next.RightPos.x, next.RightPos.z);
	}
    
	public TrackNode Prev { get { return prev; } }

	public TrackNode Next { get { return next; } }

	public float Length { get { return length; } }

	public float StartTrackProp { get { return startTrackProp; } set { startTrackProp = value; } }

	public float EndTrackProp { get { return endTrackProp; } set { endTrackProp = value; } }

	public Vector3 PrevPos { get { return prev.transform.position; } }

	public Vector3 NextPos { get { return next.transform.position; } }
    
    public TrackLink PrevLink { get { return prevLink; } internal set { prevLink = value; } }

    public TrackLink NextLink { get { return nextLink; } internal set { nextLink = value; } }
    
	/// <summary>
	/// Not normalized: its magnitude equals Length.
	/// </summary>
	public Vector3 Dir { get { return NextPos - PrevPos; } }
	public Vector3 NormalizedDir { get { return Vector3.Normalize(Dir); } }

	public void DebugRender() {
	    Color white = new Color(0.9f, 0.6f, 0.15f);
		Color red = new Color(0.8f, 0.2f, 0.15f);

		var prevCenter = this.PrevPos + new Vector3(0, 0.5f, 0);
		var nextCenter = this.NextPos + new Vector3(0, 0.5f, 0);
		DrawHelper.DrawLine(prevCenter, nextCenter, white);
		
		var prevLeftV3 = new Vector3(this.prevLeft.x, prevCenter.y + 0.5f, this.prevLeft.y);
		var prevRightV3 = new Vector3(this.prevRight.x, prevCenter.y + 0.5f, this.prevRight.y);
		var nextLeftV3 = new Vector3(this.nextLeft.x, nextCenter.y + 0.5f, this.nextLeft.y);
		var nextRightV3 = new Vector3(this.nextRight.x, nextCenter.y + 0.5f, this.nextRight.y);

		DrawHelper.DrawLine(prevLeftV3, nextLeftV3, red);
		DrawHelper.DrawLine(prevRightV3, nextRightV3, red);
		DrawHelper.DrawLine(prevLeftV3, prevRightV3, red);
	}

	/// <summary>
	/// Returns u across the road (0 at the left edge, 1 at the right) and v along it (0 at prev, 1
	/// at next); u may fall outside 0..1 when off the road.
	/// </summary>
	public Vector2 GetUV(Vector3 point) {
		var point2 = new Vector2(point.x, point.z);

		// Left & Right line of the link
		var pLine = new Line2D(this.prevLeft, this.nextLeft);
		var qLine = new Line2D(this.prevRight, this.nextRight);
		
		// Nearest point on left and right line
		var p = pLine.GetT(point2);
		var q = qLine.GetT(point2);
		
		// Left and right point across the track at those fractions
		var leftPoint = Vector2.Lerp(this.prevLeft, this.nextLeft, p);
		var rightPoint = Vector2.Lerp(this.prevRight, this.nextRight, q);
		
		// Direction of that line
		var direction = new Line2D(leftPoint, rightPoint);
		
		// The projection of the point onto that line, T = fraction along the line
		var tValue = direction.GetT(point2);
		// Clamped only for blending p and q, so a point beyond an edge still gets a v between the
		// two edge fractions.
		var clampedT = Mathf.Clamp01(tValue);
		
		// ... which we can use as a basis to interpolate p and q to calculate v, for uv coordinates
		var v = Mathf.Lerp(p, q, clampedT);

		// u coordinate is the projection we calculated
		var u = tValue;

		return new Vector2(u, v);
	}

	/// <summary>
	/// Inverse of GetUV: y picks the fraction along both edges, x blends from left to right between
	/// them.
	/// </summary>
	public Vector3 GetPoint(Vector2 uv) {
		// Project along left and right lines between track markers, to track width at given v
		var point = Vector2.Lerp(this.prevLeft, this.nextLeft, uv.y);
		var p2 = Vector2.Lerp(this.prevRight, this.nextRight, uv.y);

		// Project horizontal direction between left and right point at point using u
		var final = Vector2.Lerp(point, p2, uv.x);

		// Calculate the height along line using v
		var height = Mathf.Lerp(this.PrevPos.y, this.NextPos.y, uv.y);

		// Return full point
		return new Vector3(final.x, height, final.y);
	}
	
	/// <summary>
	/// Ray-crossing test on the XZ plane: a ray going in +z from the point crosses an odd number of
	/// sides when inside; a convex quad is crossed at most once from inside.
	/// </summary>
	public bool PointInLink (Vector3 pos) {
		var point2 = new Vector2(pos.x, pos.z);
		
		//some big number to get a big ray to cross sides of 4-poly
		float MAX_DISTANCE = Mathf.Max(10000, (2 * (this.length + prev.width + next.width))); 
		
		var ray = new Line2D(point2, new Vector2(point2.x, point2.y + MAX_DISTANCE));
		float tIntersectRay; //(0, inf)
		float tIntersectSegment; //(0, 1) 
		Vector2 intersectPoint;
		int numIntersect = 0;
		
		Line2D[] lines = {
			new Line2D(this.prevLeft, this.nextLeft),
			new Line2D(this.nextLeft, this.nextRight),
			new Line2D(this.nextRight, this.prevRight),
			new Line2D(this.prevRight, this.prevLeft)
		};
		
		foreach (var line in lines) {
			if (Line2D.IntersectVerticalSegments(ray, line, out tIntersectRay, out tIntersectSegment, out intersectPoint)) {
				numIntersect++;
				// A hit at a segment end means the ray passes a corner and would count twice, so
				// points on a corner line are treated as inside.
				if (tIntersectSegment < 0.00001F || tIntersectSegment > 0.99999F) { //this is an exactly on a line or point case -> true
					return true;
				}
			}
		}
		
		return numIntersect == 1;
	}
	
	//return the distance of a point to the link's center line
	public float DistanceToLinkCenterLine (Vector3 pos) {
		// Height is dropped, so this is horizontal distance only.
		var line = new Line2D(new Vector2(this.PrevPos.x, this.PrevPos.z), new Vector2(this.NextPos.x, this.NextPos.z));
		return line.MinDistanceSegmentToPoint(new Vector2(pos.x, pos.z));
	}
}
