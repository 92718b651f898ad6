using UnityEngine;

/// <summary>
/// Time attack trigger: a racing car passing through adds rewardTime to the time left, and the
/// checkpoint then stays hidden until the local player starts another lap.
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
		// The car's colliders may sit on the car itself or on its children.
		LogicPlayer player = other.GetComponent<LogicPlayer>();
		if (player == null && other.transform.parent != null)
		{
			player = other.transform.parent.GetComponent<LogicPlayer>();
		}

		if (hidden || player == null || player.State != LogicPlayer.PlayerState.Playing || RaceManager == null)
		{
			return;
		}

		RaceManager.TimeLeft += rewardTime;
		HideCheckpoint();
	}

	public void HideCheckpoint()
	{
		hidden = true;
		hiddenInLap = RaceManager.GetLocalPlayer().LapsFinished;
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
