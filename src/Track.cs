using UnityEngine;

public partial class Track : DebugRenderObj {
	public static bool DebugRenderTrack = false;

	public TrackNode		finishLine;
	public Material			trackEditorRenderMat;

	private bool			initialized = false;
	private bool			valid = false;
	private int				numNodes = 0;
	private TrackLink[]		links;
	private float			trackLength;

	public bool Initialized {
		get { return initialized; }
	}

	public bool Valid {
		get { return valid; }
	}

	public float TrackLength {
		get { return trackLength; }
	}

	void Start () {
		Init();

		// mmmmh this is bad.. how can we identify the editor in which we should plug the material?
		if (trackEditorRenderMat == null)
			trackEditorRenderMat = EditorRenderHelper.Instance.RenderMat;
		else
			EditorRenderHelper.Instance.RenderMat = trackEditorRenderMat;
	}

	void OnDrawGizmos() {
		if (finishLine != null) {
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(finishLine.transform.position, new Vector3(5.0f, 5.0f, 5.0f));
		}
	}

	public override void DebugRender() {
		if (!valid || !DebugRenderTrack)
			return;

		if (links != null) {
			foreach (TrackLink l in links)
				l.DebugRender();
		}
	}

	public void EnableEditorElems(bool enable) {
		// Assumes finishLine is set; the walk stops at the end of the chain, back at the finish
		// line, or after 1000 nodes.
		TrackNode node = finishLine;
		numNodes = 1;
		do {
			if (node.renderer != null)
				node.renderer.enabled = enable;

			if (node.collider != null)
				node.collider.enabled = enable;

			node = node.next;
			numNodes++;
		} while (node != null && node != finishLine && numNodes < 1000);

	}

	public void RenderEditorLines() {
		TrackNode node = finishLine;
		numNodes = 1;
		trackEditorRenderMat.SetPass(0);
		GL.Begin(GL.LINES);

		do {
			// Stops at a node with no prev, as the lines below read from prev.
			if (node.prev == null) // some broken track (do not crash unity because of this!)
				break;

			GL.Color(new Color(1.0f, 1.0f, 0.0f));
			GL.Vertex(node.LeftPos);
			GL.Vertex(node.RightPos);

			GL.Color(new Color(1.0f, 0.0f, 0.0f));
			GL.Vertex(node.LeftPos);
			GL.Vertex(node.prev.LeftPos);

			GL.Vertex(node.RightPos);
			GL.Vertex(node.prev.RightPos);

			GL.Color(new Color(1.0f, 0.5f, 0.0f));
			GL.Vertex(node.transform.position);
			GL.Vertex(node.prev.transform.position);

			node = node.next;
			numNodes++;
		} while (node != null && node != finishLine && numNodes < 1000);

		GL.End();
	}

	public void SwapTrackDirection() {
		// Swaps every TrackNode in the scene, not just those linked from finishLine.
		TrackNode[] nodes = FindObjectsOfType(typeof(TrackNode)) as TrackNode[];

		// first swap everything
		foreach (TrackNode n in nodes) {
			TrackNode t = n.prev;
			n.prev = n.next;
			n.next = t;
		}

		// then recalculate the transformations
		foreach (TrackNode n in nodes) {
			n.CalculateTransform();
		}
	}

	// This function can be called both by the editor *OR* by the game to make sure that the Init function has been called.
	public void Init() {
		// Runs only once; an invalid track leaves initialized false, so each later call checks it
		// again.
		if (initialized)
			return;

		valid = CheckTrackValid();
		if (!valid) {
			Debug.LogWarning("Track is not valid!");
			return;
		}

		BuildLinks();

		initialized = true;
	}

	private bool CheckTrackValid() {
		if (finishLine == null) { // have you forgotten to set the finish line???
			numNodes = 0;
			return false;
		}

		TrackNode node = finishLine.next;

		// Counts the finish line as node 1 and sets each prev pointer from next, so prev links
		// need not be authored.
		numNodes = 1;
		if (finishLine.next != null)
			finishLine.next.prev = finishLine;
		// Ends back at the finish line for a closed loop, at null for an open chain, or after 1000
		// nodes for a loop that skips the finish line.
		while (node != null && node != finishLine && numNodes < 1000) {
			if (node.next == null) {
				node = null;
				break;
			}
			node.next.prev = node;
			node.next.CalculateTransform();
			node.CalculateTransform();

			node = node.next;
			numNodes++;
		}

		if (node == null) {
			Debug.LogError("The track is not valid: found a node with no next node!");
			return false;
		}

		if (numNodes >= 1000) {
			Debug.LogError("The track is not valid: the track has an internal loop that excludes the finish line");
			return false;
		}

		return true;
	}

	private void BuildLinks() {
		DebugUtils.Assert(valid, "If the track is not valid we can't build the links!");

		// One link per node, including the closing link from the last node back to the finish
		// line.
		links = new TrackLink[numNodes];

		trackLength = 0.0f;
		TrackNode node = finishLine;
		for (int i = 0; i < numNodes; i++) {
			links[i] = new TrackLink(node, node.next);
			trackLength += links[i].Length;
			node = node.next;
		}

		float currTrackProp = 0.0f;
		TrackLink prev = links[numNodes - 1];
		for (int i = 0; i < numNodes; i++) {
			// Each link covers a share of the whole loop by length, e.g. a 25-unit link on a
			// 100-unit track covers 0.25 of the progress.
			float newTrackProp = currTrackProp + links[i].Length;

			float startProp = currTrackProp / trackLength;
			float endProp = newTrackProp / trackLength;

			links[i].StartTrackProp = startProp;
			links[i].EndTrackProp = endProp;

			links[i].PrevLink = prev;
			// Both ends wrap, so the link list works as a ring around the loop.
			links[i].NextLink = links[(i + 1) % numNodes];

			prev = links[i];
			currTrackProp = newTrackProp;
		}
		
		Logger.Log(LogChannels.GameLogic, "Track built! " + links.Length + " links created");
	}

	// Given a position in world coordinates, get the U (side pos from -0.5 to 1.5) and v (the proportion of the track this point is)
	public Vector2 FindTrackPositionAllTrack(Vector3 pos) {
		TrackLink link;
		Vector2 uv;
		return FindTrackPositionAllTrack(pos, out link, out uv);
	}

	// Given a position in world coordinates, get the U (side pos from -0.5 to 1.5) and v (the proportion of the track this point is)
	public Vector2 FindTrackPositionAllTrack(Vector3 pos, out TrackLink link, out Vector2 linkUV) {

		link = null;
		// first look for a link that contains the position
		foreach (TrackLink l in links) {
			if (l.PointInLink(pos)) {
				link = l;
				break;
			}
		}

		if (link == null) {
			// if not found find the closest link
			float minDist = float.MaxValue;

			// Fallback when no link contains the point: the link with the nearest centre line is
			// used.
			foreach (TrackLink l in links) {
				float dist = l.DistanceToLinkCenterLine(pos);
				if (dist < minDist) {
					minDist = dist;
					link = l;
				}
			}

		}

		linkUV = link.GetUV(pos);

		// calculate the score
		float scoreLinkUV = Mathf.Clamp01(linkUV.y); // the part behind and in front of the link are mapped to the current link
		float proportionOfTrack = Mathf.Lerp(link.StartTrackProp, link.EndTrackProp, scoreLinkUV);
		Vector2 score = new Vector2(linkUV.x, proportionOfTrack);
		
		return score;
	}

	public Vector2 UpdateTrackPosition(Vector3 pos, ref TrackLink link, ref Vector2 linkUV, int numIterations) {
		return UpdateTrackPosition(pos, ref link, ref linkUV, numIterations, true);
	}

	public Vector2 UpdateTrackPosition(Vector3 pos, ref TrackLink link, ref Vector2 linkUV, int numIterations, bool checkAllTrack) {
		linkUV = link.GetUV(pos);
		// Fast path: the point is still on the cached link, with its side position between -0.5
		// and 1.5.
		if (linkUV.y >= 0.0f && linkUV.y <= 1.0f && linkUV.x >= -0.5f && linkUV.x <= 1.5f) {
			float proportionOfTrack = Mathf.Lerp(link.StartTrackProp, link.EndTrackProp, linkUV.y);
			Vector2 score = new Vector2(linkUV.x, proportionOfTrack);
			return score;
		}

		// try to see if the point is in the next or previous link (we do it iteratively up to numIterations times)
		TrackLink tmpLink = link;
		for (int i = 0; i < numIterations; i++) {
			// Searches forward if the point is past the middle of the link, else backward, moving
			// up to numIterations links.
			if (linkUV.y > 0.5f)
				tmpLink = tmpLink.NextLink;
			else
				tmpLink = tmpLink.PrevLink;

			bool result = tmpLink.PointInLink(pos);
			if (result) {
				linkUV = tmpLink.GetUV(pos);

				link = tmpLink;

				float proportionOfTrack = Mathf.Lerp(link.StartTrackProp, link.EndTrackProp, linkUV.y);
				Vector2 score = new Vector2(linkUV.x, proportionOfTrack);
				return score;
			}
		}

		if (checkAllTrack) {
			return FindTrackPositionAllTrack(pos, out link, out linkUV);
		} else {
			// Keeps the old link; v can fall outside 0..1, so the result can run beyond the link's
			// share of the track.
			linkUV = link.GetUV(pos);
			float proportionOfTrack = Mathf.Lerp(link.StartTrackProp, link.EndTrackProp, linkUV.y);
			Vector2 score = new Vector2(linkUV.x, proportionOfTrack);
			return score;
		}
	}

	public Vector3 GetPoint(Vector2 uv) {
		TrackLink link;
		Vector2 linkUV;
		GetLinkAndLocalUV(uv, out link, out linkUV);

		Vector3 pt = link.GetPoint(linkUV);

		return pt;
	}

	public void GetLinkAndLocalUV(Vector2 uv, out TrackLink link, out Vector2 linkUV) {
		link = null;
		foreach (TrackLink l in links) {
			if (uv.y >= l.StartTrackProp && uv.y <= l.EndTrackProp) {
				link = l;
				break;
			}
		}

		linkUV = new Vector2(uv.x, (uv.y - link.StartTrackProp) / (link.EndTrackProp - link.StartTrackProp));
	}

	public int GetLinkIndex(TrackLink link) {
		for (int i = 0; i < links.Length; i++)
			if (links[i] == link)
				return i;
		return -1;
	}
}
