using UnityEngine;

/// <summary>
/// Full-screen black overlay. A fade runs on real time, so it also ends while the game is paused,
/// and then calls its callback once: true after a fade to black, false after a fade from black.
/// </summary>
public class FadeEffect : MonoBehaviour
{
	private static FadeEffect instance;

	static public FadeEffect Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject singleton = new GameObject("FadeEffect");
				instance = singleton.AddComponent<FadeEffect>();
			}

			return instance;
		}
	}

	private Material material;
	private float alpha = 0.0f;
	private bool fading = false;
	private bool toBlack;
	private float fadeTime;
	private float fadeStartTime;
	private FadeFinishedDelegate fadeFinished;

	private void Awake()
	{
		material = new Material(Shader.Find("GUI/Text Shader"));
	}

	public void StartFadeToBlack(float seconds, FadeFinishedDelegate done)
	{
		StartFade(true, seconds, done);
	}

	public void StartFadeFromBlack(float seconds, FadeFinishedDelegate done)
	{
		StartFade(false, seconds, done);
	}

	private void StartFade(bool fadeToBlack, float seconds, FadeFinishedDelegate done)
	{
		toBlack = fadeToBlack;
		fadeTime = seconds;
		fadeStartTime = Time.realtimeSinceStartup;
		fadeFinished = done;
		fading = true;
		alpha = toBlack ? 0.0f : 1.0f;
	}

	private void Update()
	{
		if (!fading)
		{
			return;
		}

		float t = fadeTime > 0.0f ? Mathf.Clamp01((Time.realtimeSinceStartup - fadeStartTime) / fadeTime) : 1.0f;
		alpha = toBlack ? t : 1.0f - t;

		if (t >= 1.0f)
		{
			fading = false;
			FadeFinishedDelegate done = fadeFinished;
			fadeFinished = null;
			if (done != null)
			{
				done(toBlack);
			}
		}
	}

	private void OnRenderObject()
	{
		if (alpha <= 0.0f)
		{
			return;
		}

		material.SetPass(0);
		GL.PushMatrix();
		GL.LoadOrtho();
		GL.Begin(GL.TRIANGLE_STRIP);
		GL.Color(new Color(0.0f, 0.0f, 0.0f, alpha));
		GL.Vertex(new Vector3(0.0f, 0.0f, 0.0f));
		GL.Vertex(new Vector3(0.0f, 1.0f, 0.0f));
		GL.Vertex(new Vector3(1.0f, 0.0f, 0.0f));
		GL.Vertex(new Vector3(1.0f, 1.0f, 0.0f));
		GL.End();
		GL.PopMatrix();
	}
}
