using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of the tests that build scene objects: each test starts from an empty scene, with the save folder and the
// Steam stand-in's folder in a temporary folder of its own.
public abstract class SceneTest : IDisposable
{
	public const float FrameTime = 1.0f / 60.0f;

	protected readonly string TempDir;

	[DllImport("libc")]
	private static extern int setenv(string name, string value, int overwrite);

	protected SceneTest()
	{
		TempDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(TempDir);
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", TempDir);
		// The native Steam stand-in reads the process environment, which Environment.SetEnvironmentVariable leaves as it is.
		setenv("STEAM_STANDIN_DIR", Path.Combine(TempDir, "steam"), 1);
		ClearScene();
		Time.timeScale = 1.0f;
		PlayerLoop.LevelBuilder = null;
		PlayerLoop.Assets.Clear();
	}

	public virtual void Dispose()
	{
		// The Steam stand-in keeps its lobbies and queued callbacks until the API shuts down.
		if (SteamSDK.Instance != null)
		{
			SteamSDK.Instance.ShutDown();
		}
		ClearScene();
		Time.timeScale = 1.0f;
		try
		{
			Directory.Delete(TempDir, true);
		}
		catch (IOException)
		{
		}
	}

	// Runs the action on a machine whose numbers read "1.234,5", then puts the culture back.
	protected static void WithCommaDecimals(Action action)
	{
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo commaDecimals = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		commaDecimals.NumberFormat.NumberDecimalSeparator = ",";
		commaDecimals.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = commaDecimals;
		try
		{
			action();
		}
		finally
		{
			CultureInfo.CurrentCulture = before;
		}
	}

	protected static void ClearScene()
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			UnityEngine.Object.DestroyImmediate(go);
		}
	}

	protected static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			PlayerLoop.RunFrame(FrameTime);
		}
	}

	protected static void RunSeconds(float seconds)
	{
		RunFrames(Mathf.CeilToInt(seconds / FrameTime));
	}
}
