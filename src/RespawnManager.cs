using UnityEngine;

/// <summary>
/// Sends every stuck car back to the AI track, to the nearest node at or behind its progress that
/// allows respawning. RaceManager adds it to itself and switches it off for the replay, which
/// plays back the recorded respawns instead.
/// </summary>
public class RespawnManager : MonoBehaviour
{
	/// <summary>
	/// Bounds the walk back along the track, as a track has fewer nodes than this.
	/// </summary>
	private const int MaxNodesWalkedBack = 1000;

	public float respawnSpeedKmh = 50.0f;

	private RaceManager raceManager;
	private AITrack aiTrack;

	private bool inReplay = false;
	public bool InReplay
	{
		get { return inReplay; }
		set { inReplay = value; }
	}

	private void Start()
	{
		raceManager = GetComponent<RaceManager>();
		aiTrack = FindObjectOfType(typeof(AITrack)) as AITrack;
	}

	private void Update()
	{
		if (inReplay || aiTrack == null || !aiTrack.Initialized)
		{
			return;
		}

		for (int i = 0; i < raceManager.NumPlayers; ++i)
		{
			LogicPlayer player = raceManager.GetLogicPlayer(i);

			// Remote cars are respawned by their own game, which sends where to.
			if (player.State == LogicPlayer.PlayerState.Playing && !player.Finished && !player.Respawning &&
				player.InputType != InputType.Online && player.Stuck)
			{
				RespawnOnTrack(player);
			}
		}
	}

	private void RespawnOnTrack(LogicPlayer player)
	{
		AITrackLink[] links;
		Vector2[] uvs;
		aiTrack.GetPointsInAITrack(player.ProgressInLap, out links, out uvs);

		if (links.Length == 0)
		{
			return;
		}

		// The link's first node is at or behind the car; from there the walk goes back until a
		// node allows respawning, or falls back to that first node when none does.
		AITrackNode node = links[0].Prev;
		for (int i = 0; i < MaxNodesWalkedBack && !node.canRespawn && node.prev.Count > 0; ++i)
		{
			node = node.prev[0];
		}

		if (!node.canRespawn)
		{
			node = links[0].Prev;
		}

		Vector3 forward = node.NextLinks.Count > 0 ? node.NextLinks[0].DirectionNormalized : node.transform.forward;
		player.RespawnPlayer(node.transform.position, forward, respawnSpeedKmh * Utils.kmhToMs, player.StuckReason);
	}

	public static string GetLocalizedRespawnReasonMsg(RespawnReason reason)
	{
		// One text per reason, keyed by its name: Respawn_UpsideDown, Respawn_OutsideTrack...
		return Localization.instance.Get("Respawn_" + reason);
	}
}
