using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class SteamTests : SceneTest
{
	private static void StartSteamAndSaveSystem()
	{
		new GameObject("SteamSDK").AddComponent<SteamSDK>();
		GameObject saveSystem = new GameObject("SaveSystem");
		saveSystem.AddComponent<Camera>();
		saveSystem.AddComponent<SaveSystem>();
		RunFrames(1);
	}

	/// <summary>
	/// A save is taken as finished once SaveSystem disables itself; the first frame lets it begin,
	/// and the short sleep between frames gives it time to finish.
	/// </summary>
	private static void RunUntilSaved()
	{
		RunFrames(1);
		while (SaveSystem.Instance.enabled)
		{
			Thread.Sleep(1);
			RunFrames(1);
		}
	}

	[Fact]
	public void StatsAndAnAchievementSurviveARestartOfTheApi()
	{
		StartSteamAndSaveSystem();
		AchievementsManager achievements = AchievementsManager.Instance;
		// Steam's stats are the account's: profile 0, saved before them, gets them on load.
		new UserInfo("Tester", 0).Save();
		UserInfo other = new UserInfo("Other", 1);
		other.Stats.coinsCollected = 12;
		other.Stats.longestJump = 2.5f;
		other.Save();
		RunUntilSaved();
		achievements.ScreenshotTaken();

		SteamSDK.Instance.ShutDown();
		ClearScene();
		new GameObject("SteamSDK").AddComponent<SteamSDK>();
		UserInfo loaded = UserInfo.Load(0);
		achievements = AchievementsManager.Instance;
		RunFrames(1);
		Assert.Equal(12, loaded.Stats.coinsCollected);
		Assert.Equal(2.5f, loaded.Stats.longestJump);
		Assert.True(achievements.IsUnlocked(AchievementType.Photographer));
		Assert.False(achievements.IsUnlocked(AchievementType.Tutorial));
	}

	[Fact]
	public void FastestLapOfARaceComesBackAsTheEntryOfItsTracksBoardAndNoLapPutsNone()
	{
		StartSteamAndSaveSystem();
		GameSetupInfo setup = GameSetupInfo.Instance;
		setup.User = new UserInfo("Tester", 0);
		setup.FillRaceInfo(GameDatabase.Instance.Career[0, 0]);
		setup.Results.FinishReason = RaceFinishReason.EventFinished;
		setup.Results.FinishingPositions = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
		// A race won before any lap was done puts nothing on the board.
		setup.User.UpdateInfoAfterRace();
		RunFrames(2);
		SteamLeaderboards boards = SteamSDK.Instance.API.Leaderboards;
		string board = NGUITrackLeaderboardScreen.LeaderboardName(setup.LevelName);
		// The entries arrive over the next frames, so two frames run before NumEntries is read.
		Assert.True(boards.FindLeaderboardEntries(board));
		RunFrames(2);
		Assert.Equal(0, boards.NumEntries);

		setup.Results.RaceStats.fastestLap = 62.3456f;
		setup.User.UpdateInfoAfterRace();
		RunFrames(2);
		Assert.True(boards.FindLeaderboardEntries(board));
		RunFrames(2);
		Assert.Equal(1, boards.NumEntries);
		SteamLeaderboards.LeaderboardEntry entry = boards.GetEntry(0);
		Assert.Equal(SteamSDK.Instance.API.UserName, entry.name);
		// The lap time is stored in milliseconds: 62.3456 s becomes 62345.6, which rounds to
		// 62346.
		Assert.Equal(62346, entry.score);
		Assert.Equal(GameDatabase.Instance.Vehicles.GetVehicleIndex(setup.Results.RaceStats.PlayerVehicle), entry.extraInfo);
	}

	[Fact]
	public void ProfileSavedToRemoteStorageIsLoadedFromThere()
	{
		StartSteamAndSaveSystem();
		UserInfo user = new UserInfo("Tester", 0);
		user.CareerProgress.AddMoney(7000);
		user.Save();
		RunUntilSaved();

		// Only the remote storage copy is left to read.
		File.Delete(Path.Combine(GameConstants.SaveDirectory, "user0.bin"));
		UserInfo loaded = UserInfo.Load(0);
		Assert.Equal(7000, loaded.CareerProgress.MainCurrency);
		Assert.Equal(SteamSDK.Instance.API.UserName, loaded.Name);
	}
}
