using UnityEngine;
using Xunit;

public class RaceTests : SceneTest
{
	// Car i drives at 30 - i m/s, so the order on the track is the player order.
	private static readonly float[] Speeds = { 30, 29, 28, 27, 26, 25, 24, 23 };

	[Fact]
	public void EliminationEndsByEliminationsAndPaysTheWinnersCareerReward()
	{
		GameSetupInfo info = GameSetupInfo.Instance;
		info.GenerateDefaultSetupInfo();
		info.FillRaceInfo(GameDatabase.Instance.Career[0, 3]);
		RaceManager race = RaceScene.Build();
		RaceScene.StartRace(race);

		// The last car goes at 30 s, then one every 15 s.
		RaceScene.Drive(race, 29.9f, Speeds);
		Assert.Equal(0, race.NumPlayersEliminated);
		RaceScene.Drive(race, 0.2f, Speeds);
		Assert.True(race.GetLogicPlayer(7).IsEliminated);
		RaceScene.Drive(race, 14.8f, Speeds);
		Assert.Equal(1, race.NumPlayersEliminated);
		RaceScene.Drive(race, 0.2f, Speeds);
		Assert.True(race.GetLogicPlayer(6).IsEliminated);

		RaceScene.Drive(race, 75.0f, Speeds);
		Assert.Equal(RaceState.Finished, race.State);
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, info.Results.FinishingPositions);
		Assert.Equal(1000, info.User.CareerProgress.MainCurrency);

		// The results show once the fade to black is done.
		Assert.False(race.finishedPanel.gameObject.activeSelf);
		RaceScene.Drive(race, RaceManager.TimeFadingWhenRaceFinishes);
		Assert.True(race.finishedPanel.gameObject.activeSelf);
	}
}
