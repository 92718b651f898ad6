using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
	public MenuTests()
	{
		// The first scene's Localization, there before the profile sets its language.
		Program.CreateLocalization();
		GameSetupInfo.Instance.GenerateDefaultSetupInfo();
		GameSetupInfo.Instance.Results.FinishReason = RaceFinishReason.Invalid;
	}

	/// <summary>
	/// The Camera makes PlayerLoop.RunFrame send the OnPostRender it gives to scripts on each
	/// enabled camera's object to the SaveSystem as well.
	/// </summary>
	private static void AddSaveSystem()
	{
		GameObject saveSystem = new GameObject("SaveSystem");
		saveSystem.AddComponent<Camera>();
		saveSystem.AddComponent<SaveSystem>();
	}

	// Frames until the save system has written what it was given (the write itself runs on another thread).
	private static void RunUntilSaved()
	{
		// The first frame always runs. After that, SaveSystem.enabled turning false is taken as
		// the end of the write, and the loop sleeps a millisecond between frames so the writer
		// thread gets time. If the component stays enabled, this never returns.
		RunFrames(1);
		while (SaveSystem.Instance.enabled)
		{
			Thread.Sleep(1);
			RunFrames(1);
		}
	}

	/// <summary>
	/// The key is down for one frame and up for the next. Input.EndFrame records the keys after
	/// each frame, so GetKey and anyKeyDown see the key in the first frame and GetKeyUp fires in
	/// the second.
	/// </summary>
	private static void Press(KeyCode key)
	{
		PlayerLoop.SetKey(key, true);
		RunFrames(1);
		PlayerLoop.SetKey(key, false);
		RunFrames(1);
	}

	// What NGUI does on a mouse click.
	private static void Click(Component button)
	{
		// No frame runs. The screen must already have registered a handler, since invoking a null
		// delegate throws.
		UIEventListener.Get(button.gameObject).onClick(button.gameObject);
	}

	[Fact]
	public void ProfileIsSavedToTheSaveFolderAndLoadedBack()
	{
		AddSaveSystem();
		// This frame runs the save system's pending Start before anything is saved.
		RunFrames(1);
		UserInfo user = new UserInfo("Tester", 0);
		user.CareerProgress.AddMoney(7000);
		user.CareerProgress.SetPointsInEvent(0, 1, 8);
		user.Garage.AddVehicle("Beetle");
		user.Garage.SelectOwnedCar("Beetle");
		user.Garage.SetColorIndex(3);
		user.Save();
		RunUntilSaved();

		Assert.True(File.Exists(Path.Combine(GameConstants.SaveDirectory, "user0.bin")));
		// The save folder lies inside the test's temporary folder, so writes never touch another
		// profile.
		Assert.StartsWith(TempDir, GameConstants.SaveDirectory);
		UserInfo loaded = UserInfo.Load(0);
		Assert.Equal("Tester", loaded.Name);
		Assert.Equal(7000, loaded.CareerProgress.MainCurrency);
		Assert.Equal(8, loaded.CareerProgress.GetPointsInEvent(0, 1));
		Assert.Equal(2, loaded.Garage.NumVehiclesOwned);
		Assert.Equal("Beetle", loaded.Garage.SelectedCarName);
		Assert.Equal(3, loaded.Garage.SelectedCarColorIndex);
	}

	[Fact]
	public void FinishedCareerEventUpdatesTheProfileAndItsNotificationsOutliveTheLevelLoad()
	{
		AddSaveSystem();
		RunFrames(1);
		GameSetupInfo setup = GameSetupInfo.Instance;
		setup.User = new UserInfo("Tester", 0);
		// Seven events won before: 70 points.
		CareerInfo career = setup.User.CareerProgress;
		// For i from 0 to 6, i / 6 and i % 6 give events 0 to 5 of episode 0 and then event 0 of
		// episode 1, each at 10 points.
		for (int i = 0; i < 7; i++)
		{
			career.SetPointsInEvent(i / 6, i % 6, 10);
		}

		// The end of the second race of episode 2 as RaceManager writes it: first place, two coins.
		setup.FillRaceInfo(GameDatabase.Instance.Career[1, 1]);
		setup.Results.FinishReason = RaceFinishReason.EventFinished;
		setup.Results.FinishingPositions = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
		setup.Results.PlayerScore = GameConstants.GetPointsForFinishingPos(0, setup.RaceType);
		setup.Results.NumCoinsCollected = 2;
		setup.User.UpdateInfoAfterRace();
		// The load happens at the end of the next frame and destroys every root object that is not
		// kept, so the notifications popped below must have outlived it.
		Application.LoadLevel("loading");
		RunUntilSaved();

		// The 70 earlier points plus the 10 that first place earns give 80, and the money expected
		// is 1500 plus 250 for each of the two coins.
		Assert.Equal(80, career.TotalPoints);
		Assert.Equal(1500 + 2 * 250, career.MainCurrency);
		Assert.Equal(2, career.CurrentEpisode);
		Assert.Equal(VehicleClass.B, setup.User.HighestClassUnlocked);
		// Reading the saved file gives the same total, so the result was written and not only held
		// in memory.
		Assert.Equal(80, UserInfo.Load(0).CareerProgress.TotalPoints);
		Assert.Equal(NotificationType.EpisodeUnlocked, NotificationSystem.Instance.PopNotificationScreen().type);
		Assert.Equal(NotificationType.CarClassUnlocked, NotificationSystem.Instance.PopNotificationScreen().type);
	}

	[Fact]
	public void ConfirmingPurchasesTakesTheMoneyAddsTheCarAndTheUpgradeAndSaves()
	{
		AddSaveSystem();
		// Both confirm screens sit under the menu manager, so ChangeScreen can reach each of them
		// in turn.
		MenuManager menus = MenuScene.Build(typeof(NGUIConfirmPurchaseSaleScreen), typeof(NGUIConfirmPurchaseUpgradeScreen));
		RunFrames(1);
		UserInfo user = GameSetupInfo.Instance.User = new UserInfo("Tester", 0);
		user.CareerProgress.AddMoney(25000);

		// What the car store's Buy and the upgrades store's Buy hand over.
		GameSetupInfo.Instance.Purchase.SetCarPurchase(GameDatabase.Instance.Vehicles["Mustang"]);
		menus.ChangeScreen(ScreenType.ConfirmPurchase);
		RunSeconds(0.6f);
		Assert.Equal("Buy the Mustang for 20000 credits?", menus.GetComponentsInChildren<NGUIConfirmPurchaseSaleScreen>(true)[0].messageLabel.text);
		// Enter confirms the car purchase. The upgrade that follows is the Mustang's first engine
		// level.
		Press(KeyCode.Return);
		UpgradesTable.UpgradeEntry engine = GameDatabase.Instance.Upgrades.Get("Mustang", UpgradeType.Engine, 0);
		GameSetupInfo.Instance.Purchase.SetUpgradePurchase(engine);
		menus.ChangeScreen(ScreenType.ConfirmPurchaseUpgrade);
		RunSeconds(1.1f);
		Press(KeyCode.Return);
		RunUntilSaved();

		UserInfo loaded = UserInfo.Load(0);
		// Both the Mustang's 20000 and the engine upgrade's price come off the 25000, and both
		// count toward totalMoneySpent. The bought car becomes the selected one, with its Engine
		// level at 1.
		Assert.Equal(25000 - 20000 - engine.price, loaded.CareerProgress.MainCurrency);
		Assert.Equal("Mustang", loaded.Garage.SelectedCarName);
		Assert.Equal(1, loaded.Garage.SelectedCarUpgradeLevels[(int)UpgradeType.Engine]);
		Assert.Equal(20000 + engine.price, loaded.Stats.totalMoneySpent);
	}

	[Fact]
	public void CarStoreKeepsTheUsersPaintjobAndRefusesACarOfALockedClass()
	{
		AddSaveSystem();
		MenuManager menus = MenuScene.Build(typeof(NGUICarStore));
		RunFrames(1);
		// A profile with four events won: 40 points reach the Jeep's Pearlescent, not class B.
		UserInfo saved = new UserInfo("Tester", 0);
		for (int i = 0; i < 4; i++)
		{
			saved.CareerProgress.SetPointsInEvent(0, i, 10);
		}
		saved.Save();
		RunUntilSaved();
		// Loaded as the game does, which leaves only the unlocked paintjobs selectable.
		UserInfo user = GameSetupInfo.Instance.User = UserInfo.Load(0);
		user.CareerProgress.AddMoney(100000);
		user.Garage.SetPaintjob("Pearlescent");
		NGUICarStore store = menus.GetComponentsInChildren<NGUICarStore>(true)[0];

		// Enter selects the user's own car.
		menus.ChangeScreen(ScreenType.CarStore);
		RunSeconds(0.6f);
		// Enter on the store's first car, which the user already owns, selects it and keeps the
		// chosen paintjob.
		Press(KeyCode.Return);
		Assert.Equal("Pearlescent", user.Garage.SelectedCarPaintjobName);

		// The next car, the Mustang, is of class B, above the user's C: Enter does not buy it.
		menus.ChangeScreen(ScreenType.CarStore);
		RunSeconds(1.1f);
		Press(KeyCode.RightArrow);
		RunSeconds(0.3f);
		Press(KeyCode.Return);
		RunSeconds(0.6f);
		// The store stays the active screen and the Mustang is not owned, even though the 100000
		// covers its 20000 price.
		Assert.True(store.Active);
		Assert.False(user.Garage.VehicleOwned("Mustang"));
	}

	[Fact]
	public void ChangeScreenShowsAPendingNotificationFirstThenTheScreenAskedFor()
	{
		// There is no save system here, because only screen changes are checked.
		MenuManager menus = MenuScene.Build(typeof(NGUIExitScreen), typeof(NGUINotificationScreen), typeof(NGUIConfirmWipeProgressScreen));
		RunFrames(1);
		NGUIExitScreen exit = menus.GetComponentsInChildren<NGUIExitScreen>(true)[0];
		NGUINotificationScreen notification = menus.GetComponentsInChildren<NGUINotificationScreen>(true)[0];
		NGUIConfirmWipeProgressScreen wipe = menus.GetComponentsInChildren<NGUIConfirmWipeProgressScreen>(true)[0];
		menus.ChangeScreen(ScreenType.ConfirmExit);
		RunSeconds(0.6f);
		Assert.True(exit.gameObject.activeSelf);

		// A pending notification, then a button asks for another screen; Enter leaves the notification.
		NotificationSystem.Instance.PushTrackUnlockedNotification("garden");
		menus.ChangeScreen(ScreenType.ConfirmWipeProgress);
		RunSeconds(1.1f);
		Assert.False(exit.gameObject.activeSelf);
		Assert.True(notification.gameObject.activeSelf);
		// Showing the notification takes it off the pending list, so it is shown once.
		Assert.False(NotificationSystem.Instance.AnyNotificationScreenPending);

		// Enter dismisses the notification, and the wipe screen that was asked for comes up in its
		// place.
		Press(KeyCode.Return);
		RunSeconds(0.6f);
		Assert.False(notification.gameObject.activeSelf);
		Assert.True(wipe.gameObject.activeSelf);
	}

	[Fact]
	public void ChangedOptionsAndKeyBindingsSurviveASaveAndLoad()
	{
		AddSaveSystem();
		MenuManager menus = MenuScene.Build(typeof(NGUIOptionsScreen));
		NGUIOptionsScreen options = menus.GetComponentsInChildren<NGUIOptionsScreen>(true)[0];
		OptionsGameTab gameTab = (OptionsGameTab)MenuScene.Add(typeof(OptionsGameTab), options.gameObject);
		// The music slider is the only iterative widget, so the RightArrow press below acts on it.
		// After that one step the volume is expected to be 0.625.
		gameTab.iterativeWidgets = new GameObject[] { gameTab.musicSlider.gameObject };
		MenuScene.Add(typeof(NGUIGraphicsSettingsScreen), options.gameObject);
		OptionsControlsTab controlsTab = (OptionsControlsTab)MenuScene.Add(typeof(OptionsControlsTab), options.gameObject);
		controlsTab.optionsScreen = options;
		// Each key button gets an object of its own, and MenuScene.Add gives it the UILabel whose
		// text is checked after the click.
		for (int i = 0; i < controlsTab.keyButtons.Length; i++)
		{
			controlsTab.keyButtons[i] = (UIButton)MenuScene.Add(typeof(UIButton), controlsTab.gameObject);
		}
		RunFrames(1);
		GameSetupInfo.Instance.User = new UserInfo("Tester", 0);

		menus.ChangeScreen(ScreenType.Options);
		RunSeconds(0.6f);
		Press(KeyCode.RightArrow);
		// One click on the camera button is expected to move the preferred camera to TopDown.
		Click(gameTab.cameraButton);
		Click(gameTab.languageButton);
		Click(options.controlSettingsButton);
		RunSeconds(0.6f);
		Click(controlsTab.keyButtons[0]);
		Assert.Equal("Press a key", controlsTab.keyButtons[0].GetComponentsInChildren<UILabel>(true)[0].text);
		// W becomes the throttle key, and the brake keeps DownArrow. Escape then leaves the
		// options, and the save awaited next must contain all of these changes.
		Press(KeyCode.W);
		Press(KeyCode.Escape);
		RunUntilSaved();

		OptionsInfo loaded = UserInfo.Load(0).Options;
		Assert.Equal(0.625f, loaded.MusicVolume);
		Assert.Equal(CameraType.TopDown, loaded.PreferredCameraType);
		Assert.Equal(KeyCode.W, loaded.KeyConfig.Throttle);
		Assert.Equal(KeyCode.DownArrow, loaded.KeyConfig.Brake);
	}

	[Fact]
	public void GraphicsScreenTurnsTheReplayOutlinesAndDepthOfFieldAndTheCarsLiveReflectionsOffAndOn()
	{
		GameSetupInfo setup = GameSetupInfo.Instance;
		// First outlines off (depth of field, left ticked, goes off with them) and reflections from Medium on to Low; then
		// outlines and depth of field ticked and reflections on to Medium.
		foreach (bool on in new[] { false, true })
		{
			MenuManager menus = MenuScene.Build(typeof(NGUIGraphicsSettingsScreen), typeof(NGUIExitScreen));
			NGUIGraphicsSettingsScreen graphics = menus.GetComponentsInChildren<NGUIGraphicsSettingsScreen>(true)[0];
			// The outlines checkbox is the only iterative widget, and the depth of field checkbox
			// gets a UIButton, so each can be set on the screen.
			graphics.iterativeWidgets = new[] { graphics.outlinesCheckbox.gameObject };
			graphics.depthOfFieldCheckbox.gameObject.AddComponent<UIButton>();
			RunFrames(1);
			menus.ChangeScreen(ScreenType.GraphicsSettings);
			RunSeconds(0.6f);
			graphics.outlinesCheckbox.isChecked = on;
			graphics.depthOfFieldCheckbox.isChecked = true;
			Click(graphics.reflectionsQualityButton);
			if (!on)
			{
				Click(graphics.reflectionsQualityButton);
			}
			// Leaving for the exit screen closes the graphics screen. The race built below must
			// then see the settings chosen on it.
			menus.ChangeScreen(ScreenType.ConfirmExit);
			RunSeconds(0.6f);

			// The race, its one replay camera shown as the replay reaches a node.
			ClearScene();
			setup.LevelName = "test_track";
			setup.NumPlayers = 1;
			setup.FillQuickRaceInfo();
			RaceManager race = RaceScene.Build();
			ReplayCameraManager replays = (ReplayCameraManager)UnityEngine.Object.FindObjectOfType(typeof(ReplayCameraManager));
			// Every track node uses the one replay camera, so that camera is the one shown
			// whenever the replay reaches any node.
			foreach (TrackNode node in UnityEngine.Object.FindObjectsOfType(typeof(TrackNode)))
			{
				node.replayCamera = replays.ReplayCameras[0];
			}
			RunFrames(1);
			replays.EnableReplayCameras();
			RunFrames(2);
			Assert.Equal(on, replays.ReplayCameras[0].GetComponent<EdgeDetectPostProcess>().enabled);
			Assert.Equal(on, replays.ReplayCameras[0].GetComponent<DepthOfField34>().enabled);
			// A camera under the first player's car is expected only on the pass where the
			// reflections stayed above Low.
			Assert.Equal(on, race.GetLogicPlayer(0).GetComponentInChildren<Camera>() != null);
			ClearScene();
		}
	}

	[Fact]
	public void AchievementEarnedInARaceIsStoredInTheLocalFileAndReadBack()
	{
		AddSaveSystem();
		// The race scene created the achievements manager; the race was in episode 3 of the career.
		new GameObject("Achievements Manager").AddComponent<AchievementsManager>();
		RunFrames(1);
		GameSetupInfo setup = GameSetupInfo.Instance;
		setup.GameType = GameType.Career;
		setup.CareerEpisode = 2;
		// Setting the stats exactly at NumPowerUpsToGrantAchievement is enough for ThisIsWar to
		// unlock.
		setup.User.Stats.powerUpsUsed = ThisIsWarAchievement.NumPowerUpsToGrantAchievement;
		setup.Results.FinishReason = RaceFinishReason.EventFinished;
		// The save folder, made when the profile was first loaded.
		Directory.CreateDirectory(GameConstants.SaveDirectory);

		MenuScene.Build(typeof(NGUIExitScreen));
		// The menus start in this frame, and the manager has unlocked both achievements by its
		// end, before anything is saved.
		RunFrames(1);
		Assert.True(AchievementsManager.Instance.IsUnlocked(AchievementType.Episode3));
		Assert.True(AchievementsManager.Instance.IsUnlocked(AchievementType.ThisIsWar));
		RunUntilSaved();

		// The manager is rebuilt, so the unlocked state below can only come from the local file.
		// Episode5 must still be locked, so the read does not unlock everything.
		UnityEngine.Object.DestroyImmediate(AchievementsManager.Instance.gameObject);
		new GameObject("Achievements Manager").AddComponent<AchievementsManager>();
		RunFrames(1);
		Assert.True(AchievementsManager.Instance.IsUnlocked(AchievementType.Episode3));
		Assert.False(AchievementsManager.Instance.IsUnlocked(AchievementType.Episode5));
	}

	[Fact]
	public void TwoPlayerQuickRaceGivesEachPlayerTheirOwnCar()
	{
		string levelAsked = null;
		// The level name is captured instead of a level being built, so the load that Enter starts
		// leaves the menus objects to be checked.
		PlayerLoop.LevelBuilder = name => levelAsked = name;
		MenuManager menus = MenuScene.Build(typeof(NGUISelectCarScreen));
		NGUISelectCarScreen screen = menus.GetComponentsInChildren<NGUISelectCarScreen>(true)[0];
		screen.carConfigs = new UICarConfigControl[4];
		screen.toSelectCarButtonLabels = new UIKeyButton[4];
		screen.readyLabels = new UILabel[4];
		screen.enterRaceButtons = new UIKeyButton[3];
		// There are four player slots, each with a car config, a select label and a ready label,
		// and three enter-race buttons and fake cars.
		screen.fakeCars = new GameObject[3];
		for (int i = 0; i < 4; i++)
		{
			screen.carConfigs[i] = (UICarConfigControl)MenuScene.Add(typeof(UICarConfigControl), screen.gameObject);
			screen.carConfigs[i].vehicles = new CarInfo[] { new CarInfo { carName = "Beetle" }, new CarInfo { carName = "Jeep" } };
			screen.toSelectCarButtonLabels[i] = (UIKeyButton)MenuScene.Add(typeof(UIKeyButton), screen.gameObject);
			screen.readyLabels[i] = (UILabel)MenuScene.Add(typeof(UILabel), screen.gameObject);
		}
		for (int i = 0; i < 3; i++)
		{
			screen.enterRaceButtons[i] = (UIKeyButton)MenuScene.Add(typeof(UIKeyButton), screen.gameObject);
			screen.fakeCars[i] = MenuScene.Add(typeof(Transform), screen.gameObject).gameObject;
		}
		RunFrames(1);
		GameSetupInfo setup = GameSetupInfo.Instance;
		setup.User = new UserInfo("Tester", 0);
		setup.LevelName = "bedroom";

		menus.ChangeScreen(ScreenType.SelectCar);
		// What the second pad's join leaves (no pad is connected here): its player in slot 2, as the first pad's
		// player joined slot 1 and left it; that pad's A then locks the Jeep, the user's Enter the Beetle.
		screen.carConfigs[2].gameObject.SetActive(true);
		screen.carConfigs[2].FillInitialInfo("Player 3", 1, 0, 2, InputType.Controller2);
		RunSeconds(0.6f);
		screen.carConfigs[2].LockCarSelection(true);
		Press(KeyCode.Return);
		RunFrames(1);

		Assert.Equal("loading", levelAsked);
		// The pad's player, set up in slot 2, is expected as setup.Players[1] after the user's
		// keyboard player. The slots left are AI.
		Assert.Equal("Beetle", setup.Players[0].VehicleInfo.VehicleName);
		Assert.Equal(InputType.Keyboard, setup.Players[0].InputType);
		Assert.Equal("Jeep", setup.Players[1].VehicleInfo.VehicleName);
		Assert.Equal(InputType.Controller2, setup.Players[1].InputType);
		Assert.Equal(InputType.AI, setup.Players[2].InputType);
	}
}
