using UnityEngine;

/// <summary>
/// Exhaust flame: its renderers show, flickering in length, while it plays.
/// </summary>
public class ExhaustFireFX : MonoBehaviour
{
	public float minFlameLength = 0.6f;

	private Renderer[] flameRenderers;
	private bool playing = false;
	private float timer;	// Time left of a single flame; below zero the flame plays until Stop.

	public Color TintColor
	{
		set
		{
			foreach (Renderer r in flameRenderers)
			{
				r.material.SetColor("_TintColor", value);
			}
		}
	}

	void Awake()
	{
		flameRenderers = GetComponentsInChildren<Renderer>(true);
		Stop();
	}

	void Update()
	{
		if (!playing)
			return;

		if (timer >= 0.0f)
		{
			timer -= Time.deltaTime;
			if (timer <= 0.0f)
			{
				Stop();
				return;
			}
		}
		transform.localScale = new Vector3(1.0f, 1.0f, Random.Range(minFlameLength, 1.0f));
	}

	public void Play(Color color)
	{
		TintColor = color;
		Play(-1.0f);
	}

	public void Play(float seconds)
	{
		timer = seconds;
		SetPlaying(true);
	}

	public void Stop()
	{
		SetPlaying(false);
	}

	private void SetPlaying(bool on)
	{
		playing = on;
		foreach (Renderer r in flameRenderers)
		{
			r.enabled = on;
		}
	}
}
