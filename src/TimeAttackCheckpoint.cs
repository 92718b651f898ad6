using UnityEngine;

/// <summary>
/// Time attack trigger: a racing car passing through adds rewardTime to the time left, and the
/// checkpoint then stays hidden until the local player starts another lap. One the race hides at
/// setup (HideCheckpoint) stays hidden and pays nothing for the whole race.
/// </summary>
public class TimeAttackCheckpoint : MonoBehaviour
{
	public float rewardTime = 5.0f;

	private RaceManager raceManager;
	private bool hidden = false;
	private int hiddenInLap;

	private RaceManager RaceManager
	{
		get
		{
			if (raceManager == null)
			{
				raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
			}

			return raceManager;
		}
	}

	private void Update()
	{
		if (hidden && RaceManager.GetLocalPlayer().LapsFinished != hiddenInLap)
		{
			hidden = false;
			ShowRenderers(true);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// The car's colliders sit on its children, so the car is looked up on the collider's parent.
		LogicPlayer player = null;
		if (other.transform.parent != null)
		{
			player = other.transform.parent.GetComponent<LogicPlayer>();
		}

		if (hidden || player == null || player.State != LogicPlayer.PlayerState.Playing || RaceManager == null)
		{
			return;
		}

		RaceManager.TimeLeft += rewardTime;
		hidden = true;
		hiddenInLap = RaceManager.GetLocalPlayer().LapsFinished;
		ShowRenderers(false);
	}

	public void HideCheckpoint()
	{
		hidden = true;
		// Without Update it is never shown again.
		enabled = false;
		ShowRenderers(false);
	}

	private void ShowRenderers(bool show)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = show;
		}
	}
}
