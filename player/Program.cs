// The start: plays the engine player's part for the game's first scene, on the engine stand-in.
using System;
using UnityEngine;

public static class Program
{
	public const float FrameTime = 1.0f / 60.0f;

	public static int Main()
	{
		string levelAsked = null;
		PlayerLoop.LevelBuilder = name => levelAsked = name;
		CreateFirstScene();
		while (levelAsked == null && !PlayerLoop.QuitRequested)
		{
			PlayerLoop.RunFrame(FrameTime);
		}
		// Every scene but the first is engine data, not in the repository.
		Console.WriteLine(levelAsked != null ? "Level \"" + levelAsked + "\" asked for: it is engine data, not in the repository." : "Application.Quit");
		return 0;
	}

	// The objects the engine would load from the first scene.
	public static void CreateFirstScene()
	{
		CreateLocalization();

		GameObject logo = new GameObject("Logo");
		logo.AddComponent<MeshRenderer>();
		LogoController logoController = logo.AddComponent<LogoController>();

		GameObject warning = new GameObject("AutoSaveWarning");
		AutoSaveWarningScreen warningScreen = warning.AddComponent<AutoSaveWarningScreen>();
		warningScreen.warningLabel = new GameObject("WarningLabel").AddComponent<UILabel>();
		warningScreen.warningTitleLabel = new GameObject("WarningTitleLabel").AddComponent<UILabel>();
		warningScreen.background = new GameObject("Background").AddComponent<MeshRenderer>();
		warningScreen.warningLabel.transform.parent = warning.transform;
		warningScreen.warningTitleLabel.transform.parent = warning.transform;
		warningScreen.background.transform.parent = warning.transform;

		IntroductionController intro = new GameObject("Introduction").AddComponent<IntroductionController>();
		intro.logoController = logoController;
		intro.autoSaveWarningScreen = warningScreen;

		new GameObject("SteamSDK").AddComponent<SteamSDK>();
		GameObject saveSystem = new GameObject("SaveSystem");
		saveSystem.AddComponent<Camera>();
		saveSystem.AddComponent<SaveSystem>();
		new GameObject("OnlineManager").AddComponent<OnlineManager>();
		GameObject music = new GameObject("MusicManager");
		music.AddComponent<AudioSource>();
		MusicManager musicManager = music.AddComponent<MusicManager>();
		// The songs are engine data: blank placeholders.
		musicManager.menuSongs = new AudioClip[] { new AudioClip() };
		musicManager.raceSongs = new AudioClip[] { new AudioClip() };
	}

	// The first scene's Localization with the language files, before anything asks it for a text; it lives through
	// the level loads.
	public static void CreateLocalization()
	{
		Localization localization = new GameObject("Localization").AddComponent<Localization>();
		localization.languages = new TextAsset[] { (TextAsset)Resources.Load("English", typeof(TextAsset)) };
	}
}
