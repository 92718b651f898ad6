/*
 * Scatters evade points around the track, one every distanceBetweenPoints along the AI path, for a
 * single lap starting at the spawn point. Start finds the RaceManager and AITrack and builds the
 * ground mask before calling GenerateEvadePoints. That method walks the AI track forward, drops
 * each position onto the ground, and tracks lap progress on the Track. It creates a child
 * EvadeObstaclePoint wherever progress is still rising and the spot is far enough from the start.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvadeObstaclesManager : MonoBehaviour {
	public const int NumIterationsTrackPosRespawning = 5;
	RaceManager raceManager;
	AITrack aiTrack;
	EvadeObstaclePoint[] points;
	/// <summary>
	/// Bitmask holding only the "Ground" layer. GetGroundPosition uses it so the downward ray
	/// ignores everything else.
	/// </summary>
	int groundMask;
	//Variables
	public float distanceBetweenPoints = 50f;
	/// <summary>
	/// Compared as squared distances. The default 80 gives 6400, so the first 50-unit step (at most
	/// 50 units from the start in a straight line) is normally skipped.
	/// </summary>
	public float minDistanceToStartPoint = 80f;

	//Accessors
	public RaceManager RaceManager{ get { return raceManager; } }
	internal EvadeObstaclePoint[] ObstaclePoints{
		get{ return points; }
	}

	/// <summary>
	/// aiTrack is set only here, so GenerateEvadePoints must not run before Start.
	/// </summary>
	void Start () {
		int groundLayer = LayerMask.NameToLayer("Ground");
		groundMask = 1 << groundLayer;

		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		aiTrack = FindObjectOfType(typeof(AITrack)) as AITrack;

		GenerateEvadePoints();
	}

	public void GenerateEvadePoints() {
		List<EvadeObstaclePoint> resultPoints = new List<EvadeObstaclePoint>();

		Track track = FindObjectOfType(typeof(Track)) as Track;

		//Make sure track is initialized
		aiTrack.Init();
		// Both tracks are initialized before any position lookup, because the walk below queries
		// both of them.
		track.Init();

		//Start from spawn point
		Vector3 startPoint = track.GetPoint(new Vector2(0.5f, 0f)); //We put 0.5f to ensure the link is track_point01, not track_point08_esp
		Vector3 currentPoint = startPoint;

		// The walk keeps two cursors: one on the AI track, which sets where each point goes, and
		// one on the Track, which measures lap progress through its y component.
		AITrackLink currTrackLink; Vector2 currTrackLinkPos;
		TrackLink currLink; Vector2 currLinkPos;
		aiTrack.FindTrackPositionAllTrack(currentPoint, out currTrackLink, out currTrackLinkPos);
		track.FindTrackPositionAllTrack(currentPoint, out currLink, out currLinkPos);

		// Starting at -1 lets the first step count as forward progress for any non-negative lap
		// position.
		float prevLapPos = -1f;
		Vector2 newTrackPos = new Vector2(0f, 0f);
		bool completedLap = false;
		int pointCount=0;

		// The loop ends at the first step whose lap position does not rise above the previous one,
		// which marks the wrap past the start line.
		while(completedLap == false) {
			//Move forward in the track
			AITrackLink.MoveForward(ref currTrackLink, ref currTrackLinkPos, distanceBetweenPoints, SelectNextLink);
			currentPoint = currTrackLink.GetPoint(currTrackLinkPos);
			currentPoint = GetGroundPosition(currentPoint);

			// The Track cursor is advanced from the ground-snapped point, not from the raw
			// AI-track point.
			newTrackPos = track.UpdateTrackPosition(currentPoint, ref currLink, ref currLinkPos, 
					NumIterationsTrackPosRespawning, true);

			//Generate a point if the player is doing laps
			if(prevLapPos < newTrackPos.y)
			{
				//Only generate points if they are not too close to the start point at the beginning
				float sqrDistToStart = minDistanceToStartPoint * minDistanceToStartPoint;
				float sqrDistToCurrPoint = (startPoint - currentPoint).sqrMagnitude;

				if(sqrDistToCurrPoint > sqrDistToStart)	{
					// pointCount counts every step, including skipped ones, so the names can jump,
					// for example from "Evade Point 0" to "Evade Point 2".
					GameObject pointGO = new GameObject("Evade Point " + pointCount);
					pointGO.transform.parent = this.transform;
					pointGO.transform.position = currentPoint;

					EvadeObstaclePoint evadePointComp = pointGO.AddComponent<EvadeObstaclePoint>();
					evadePointComp.Manager = this;
					evadePointComp.Link = currTrackLink;

					resultPoints.Add(evadePointComp);
				}
			} else {
				completedLap = true;
			}

			prevLapPos = newTrackPos.y;
			// Counts every step, including those that made no point.
			pointCount++;
		}

		points = resultPoints.ToArray();
	}

	/// <summary>
	/// Casts straight down from 10 units above pos, over a length of 100, so it finds ground as far
	/// as 90 below pos. If nothing is hit, pos comes back unchanged.
	/// </summary>
	public Vector3 GetGroundPosition(Vector3 pos){
		Vector3 result = pos;

		Vector3 origin = pos + new Vector3(0f, 10f, 0f);
		Ray ray = new Ray(origin, new Vector3(0f, -1f, 0f));
		RaycastHit hitInfo;

		if(Physics.Raycast(ray, out hitInfo, 100f, groundMask)) {
			result = hitInfo.point;
		}

		return result;
	}

	public static AITrackLink SelectNextLink(List<AITrackLink> links){
		return links[0];
	}
}
