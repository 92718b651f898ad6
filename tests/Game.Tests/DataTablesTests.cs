/*
 * Checks the setup that GameDatabase's tables produce. The default quick race fills every race
 * slot with a class C car, starting with the Beetle. Career entry [1, 1] becomes a lap race with
 * the track's race laps and the entry's player count, and entry [7, 2] becomes a one-player time
 * trial. The upgrades table is also built inside WithCommaDecimals and must still read the
 * Beetle's first turbo drag multiplier as 0.9.
 */
using Xunit;

public class DataTablesTests : SceneTest
{
	[Fact]
	public void TablesBuildTheDefaultQuickRaceAndCareerEvents()
	{
		GameSetupInfo setup = GameSetupInfo.Instance;
		GameDatabase database = GameDatabase.Instance;
		setup.GenerateDefaultSetupInfo();
		Assert.Equal(GameConstants.MaxPlayersPerRace, setup.Players.Count);
		Assert.Equal("Beetle", setup.Players[0].VehicleInfo.VehicleName);
		foreach (PlayerSetupInfo player in setup.Players)
		{
			Assert.Equal(VehicleClass.C, database.Vehicles[player.VehicleInfo.VehicleName].carClass);
		}

		CareerProgressTable.CareerRaceEntry race = database.Career[1, 1];
		setup.FillRaceInfo(race);
		Assert.Equal(race.track, setup.LevelName);
		Assert.Equal(RaceType.Race, setup.RaceType);
		Assert.Equal(database.Tracks[race.track].numLapsRace, setup.NumLaps);
		Assert.Equal(race.numPlayers, setup.Players.Count);

		CareerProgressTable.CareerRaceEntry timeTrial = database.Career[7, 2];
		setup.FillRaceInfo(timeTrial);
		Assert.Equal(RaceType.TimeTrial, setup.RaceType);
		Assert.Equal(timeTrial.track, setup.LevelName);
		Assert.Single(setup.Players);
	}

	[Fact]
	public void TablesReadTheirDotDecimalsOnAMachineWithCommaDecimals()
	{
		WithCommaDecimals(() =>
		{
			UpgradesTable upgrades = new UpgradesTable(GameDatabase.Instance.Vehicles);
			Assert.Equal(0.9f, upgrades.Get("Beetle", UpgradeType.Turbo, 0).dragMultiplier);
		});
	}
}
