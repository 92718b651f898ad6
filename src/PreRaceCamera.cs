using UnityEngine;

/// <summary>
/// While the race waits to start, flies over the track along the AI track's main path, at each
/// node's preRaceCamHeight, looking at the path one link ahead raised by preRaceCamFocusHeight.
/// RaceManager switches it on and ends it with FinishPreRaceCamera.
/// </summary>
public class PreRaceCamera : MonoBehaviour
{
	public float speed = 15.0f;

	private AITrackNode node;
	private float distInLink;

	private void OnEnable()
	{
		node = null;
	}

	private void Update()
	{
		if (node == null)
		{
			AITrack aiTrack = FindObjectOfType(typeof(AITrack)) as AITrack;
			if (aiTrack == null || aiTrack.startNode == null)
			{
				return;
			}

			node = aiTrack.startNode;
			distInLink = 0.0f;
		}

		distInLink += speed * Time.deltaTime;
		float linkLength = Vector3.Distance(node.transform.position, node.next[0].transform.position);
		if (distInLink >= linkLength)
		{
			distInLink -= linkLength;
			node = node.next[0];
			linkLength = Vector3.Distance(node.transform.position, node.next[0].transform.position);
		}

		float t = linkLength > 0.0f ? Mathf.Clamp01(distInLink / linkLength) : 0.0f;
		transform.position = GetPathPoint(node, t, false);
		transform.LookAt(GetPathPoint(node.next[0], t, true));
	}

	private Vector3 GetPathPoint(AITrackNode from, float t, bool focus)
	{
		AITrackNode to = from.next[0];
		float height = Mathf.Lerp(from.preRaceCamHeight, to.preRaceCamHeight, t);
		if (focus)
		{
			height += Mathf.Lerp(from.preRaceCamFocusHeight, to.preRaceCamFocusHeight, t);
		}

		return Vector3.Lerp(from.transform.position, to.transform.position, t) + height * Vector3.up;
	}

	public void FinishPreRaceCamera()
	{
		gameObject.SetActive(false);
	}
}
