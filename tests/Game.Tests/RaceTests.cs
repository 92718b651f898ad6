using System.IO;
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

	[Fact]
	public void EvadeDropsMinesAllAroundTheLap()
	{
		RaceManager race = RaceScene.Build(RaceType.Evade, 2, 1, RaceScene.Stadium);
		RunFrames(1);

		// A drop point every 50 m of the stadium's 1328 m lap but near the finish line; each drops a mine unless a car is near.
		Assert.Equal(23, race.EvadeObstaclesMgr.ObstaclePoints.Length);
		Assert.Equal(22, Object.FindObjectsOfType(typeof(Mine)).Length);
	}

	[Fact]
	public void TimeAttackEndsWhenTimeRunsOutUnlessACheckpointAddsTime()
	{
		TimeAttackCheckpoint checkpoint = new GameObject("Checkpoint").AddComponent<TimeAttackCheckpoint>();
		checkpoint.transform.position = RaceScene.TrackPoint(0.25f);
		checkpoint.rewardTime = 10.0f;
		// One 20 m past the finish line is disabled for the race.
		TimeAttackCheckpoint nearStart = new GameObject("NearStart").AddComponent<TimeAttackCheckpoint>();
		nearStart.transform.position = RaceScene.TrackPoint(20.0f / (2.0f * Mathf.PI * RaceScene.TrackRadius));
		nearStart.rewardTime = 30.0f;
		RaceManager race = RaceScene.Build(RaceType.TimeAttack, 1, 2);
		RaceScene.StartRace(race);
		Assert.Equal(25.0f, race.TimeLeft);

		Collider body = RaceScene.Body(race.GetLocalPlayer());
		RaceScene.Drive(race, 1.5f, 20);
		nearStart.gameObject.SendMessage("OnTriggerEnter", body);
		Assert.Equal(23.5f, race.TimeLeft, 1);

		// Its reward is added once.
		RaceScene.Drive(race, 8.5f, 20);
		checkpoint.gameObject.SendMessage("OnTriggerEnter", body);
		checkpoint.gameObject.SendMessage("OnTriggerEnter", body);
		Assert.Equal(25.0f, race.TimeLeft, 1);

		RaceScene.Drive(race, 24.8f, 20);
		Assert.Equal(RaceState.Playing, race.State);
		RaceScene.Drive(race, 0.3f, 20);
		Assert.Equal(RaceState.Finished, race.State);
		Assert.Equal(1, GameSetupInfo.Instance.Results.FinishingPositions[0]);
	}

	[Fact]
	public void LapsAndPositionsFollowTheCars()
	{
		RaceManager race = RaceScene.Build(RaceType.Race, 3, 2);
		RaceScene.StartRace(race);
		LogicPlayer me = race.GetLocalPlayer();
		RaceScene.Drive(race, 5.0f, 20, 25, 15);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { me.LapsFinished, race.GetLogicPlayer(1).LapsFinished, race.GetLogicPlayer(2).LapsFinished });
		Assert.Equal(new[] { 1, 0, 2 }, new[] { me.LeaderboardPos, race.GetLogicPlayer(1).LeaderboardPos, race.GetLogicPlayer(2).LeaderboardPos });

		// Backing over the finish line and driving over it again counts no lap.
		RaceScene.Drive(race, 8.0f, -20, 25, 15);
		RaceScene.Drive(race, 8.0f, 20, 25, 15);
		Assert.Equal(0, me.LapsFinished);

		RaceScene.Drive(race, 15.0f, 60, 25, 15);
		Assert.Equal(1, me.LapsFinished);
		Assert.Equal(0, me.LeaderboardPos);
		RaceScene.Drive(race, 16.0f, 60, 25, 15);
		Assert.Equal(RaceState.Finished, race.State);
		Assert.Equal(new[] { 0, 1, 2 }, GameSetupInfo.Instance.Results.FinishingPositions);
	}

	// A car still on the grid when the race ends is given a time after the winner's.
	[Fact]
	public void ACarThatNeverCrossedTheStartLineFinishesLast()
	{
		RaceManager race = RaceScene.Build(RaceType.Race, 2, 1);
		RaceScene.StartRace(race);
		RaceScene.Drive(race, 17.0f, 60, 0);
		Assert.Equal(RaceState.Finished, race.State);
		Assert.Equal(new[] { 0, 1 }, GameSetupInfo.Instance.Results.FinishingPositions);
		Assert.True(race.GetLogicPlayer(1).FinishTime > race.GetLogicPlayer(0).FinishTime);
	}

	[Fact]
	public void PauseFreezesTimeAndResumeRestoresIt()
	{
		RaceManager race = RaceScene.Build(RaceType.Race, 2, 1);
		RaceScene.StartRace(race);
		RaceScene.Drive(race, 1.0f, 20, 20);

		PressEscape();
		float raceTime = race.RaceTime;
		RunSeconds(2.0f);
		Assert.True(race.pausePanel.gameObject.activeSelf);
		Assert.Equal(0.0f, Time.timeScale);
		Assert.Equal(raceTime, race.RaceTime);
		Assert.Equal(LogicPlayer.PlayerState.Paused, race.GetLogicPlayer(1).State);

		// The pause screen fades out before the race goes on.
		PressEscape();
		RunSeconds(1.0f);
		Assert.False(race.pausePanel.gameObject.activeSelf);
		Assert.Equal(1.0f, Time.timeScale);
		Assert.True(race.RaceTime > raceTime);
		Assert.Equal(LogicPlayer.PlayerState.Playing, race.GetLogicPlayer(1).State);
	}

	private static void PressEscape()
	{
		PlayerLoop.SetKey(KeyCode.Escape, true);
		RunFrames(1);
		PlayerLoop.SetKey(KeyCode.Escape, false);
		RunFrames(1);
	}

	[Fact]
	public void AStuckCarIsRespawnedOnTheTrackBehindIt()
	{
		RaceManager race = RaceScene.Build(RaceType.Race, 2, 1);
		RaceScene.StartRace(race);
		RaceScene.Drive(race, 5.0f, 20, 20);

		// The AI car stands with its foot down: it is put back on the AI track's node behind it, on its way.
		LogicPlayer ai = race.GetLogicPlayer(1);
		Vector3 stuckAt = ai.transform.position;
		RaceScene.Drive(race, 2.5f, 20);
		Vector3 node = RaceScene.TrackPoint(1.0f / RaceScene.NumTrackNodes);
		Assert.True(RaceScene.TrackProgress(stuckAt) > 1.0f / RaceScene.NumTrackNodes);
		Assert.Equal(node.x, ai.transform.position.x, 2);
		Assert.Equal(node.z, ai.transform.position.z, 2);
		Assert.True(ai.rigidbody.velocity.magnitude > 10.0f);
	}

	[Fact]
	public void AnAITrackSplitInThreeGivesOneRespawnLinkPerBranchAndOneAfterTheMerge()
	{
		// Start, a node, three branches, the merge, then two corners back to the start: a lap of about 809 m.
		Vector3[] points = { new Vector3(0, 0, 0), new Vector3(0, 0, 100), new Vector3(-30, 0, 200), new Vector3(0, 0, 200),
			new Vector3(30, 0, 200), new Vector3(0, 0, 300), new Vector3(100, 0, 300), new Vector3(100, 0, 0) };
		GameObject holder = new GameObject("AINodes");
		holder.SetActive(false);
		AITrackNode[] nodes = new AITrackNode[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			GameObject node = new GameObject("AINode " + i);
			node.transform.parent = holder.transform;
			node.transform.position = points[i];
			nodes[i] = node.AddComponent<AITrackNode>();
		}
		int[][] next = { new[] { 1 }, new[] { 2, 3, 4 }, new[] { 5 }, new[] { 5 }, new[] { 5 }, new[] { 6 }, new[] { 7 }, new[] { 0 } };
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i].next = System.Array.ConvertAll(next[i], n => nodes[n]);
		}
		holder.SetActive(true);
		AITrack track = new GameObject("AITrack").AddComponent<AITrack>();
		track.startNode = nodes[0];
		track.Init();

		// 162 m into the lap lies on each of the three branches; 485 m only on the link after the merge's corner.
		AITrackLink[] links;
		Vector2[] uvs;
		track.GetPointsInAITrack(0.2f, out links, out uvs);
		Assert.Equal(new[] { nodes[2], nodes[3], nodes[4] }, System.Array.ConvertAll(links, l => l.Next));
		track.GetPointsInAITrack(0.6f, out links, out uvs);
		Assert.Equal(new[] { nodes[7] }, System.Array.ConvertAll(links, l => l.Next));
	}

	[Fact]
	public void AStatsGatheringRunIsNotEndedByTheCarBeingPlacedOnTheGrid()
	{
		GameSetupInfo info = GameSetupInfo.Instance;
		info.GenerateStatsGatheringSetupInfo();
		info.StatsGatheringSetupInfo.variables = new[] { new StatsGatheringInfo.VariableOptions { name = "EngineTorque", values = new[] { 300.0f, 400.0f } } };
		RaceManager race = RaceScene.Build();
		RunSeconds(3.1f);
		Assert.Equal(RaceState.Playing, race.State);

		RunSeconds(1.0f);
		Assert.Equal(RaceState.Playing, race.State);
		Assert.True(race.RaceTime > 0.9f);
	}

	[Fact]
	public void AStatsGatheringRunTimesTheCarForEachSettingOfStatsTxt()
	{
		GameSetupInfo.Instance.GenerateStatsGatheringSetupInfo();
		RaceManager race = RaceScene.Build();
		// The car's times are taken as the race camera draws its debug view.
		Camera camera = ((ThirdPersonCamera)Object.FindObjectOfType(typeof(ThirdPersonCamera))).camera;
		camera.gameObject.AddComponent<DrawHelper>().debugMat = new Material(Shader.Find("VertexLit"));

		// In each run the car gains 10 m/s a second from the go, up to 60 m/s; after the last run the race goes back to the menu.
		float speed = 0.0f;
		while (race != null)
		{
			LogicPlayer car = race.GetLogicPlayer(0);
			speed = car.State == LogicPlayer.PlayerState.Playing ? Mathf.Min(speed + 10.0f * RaceScene.DriveFrameTime, 60.0f) : 0.0f;
			car.rigidbody.velocity = car.transform.forward * speed;
			RaceScene.Drive(race, RaceScene.DriveFrameTime, speed);
		}

		// The shipped stats.txt: the Beetle, 2 torques by 3 differential ratios, a row each; 100, 150 and 200 km/h come at
		// 2.78, 4.17 and 5.56 s, each time taken to within two frames.
		string[] rows = File.ReadAllLines(Directory.GetFiles(Path.Combine(GameConstants.SaveDirectory, "Stats"))[0]);
		Assert.Equal(7, rows.Length);
		for (int i = 1; i < rows.Length; i++)
		{
			string[] cells = rows[i].Split(',');
			Assert.InRange(float.Parse(cells[2]), 2.78f, 2.88f);
			Assert.InRange(float.Parse(cells[3]), 4.17f, 4.27f);
			Assert.InRange(float.Parse(cells[4]), 5.56f, 5.66f);
		}
	}

	[Fact]
	public void StatsTxtAndTheStatsFileKeepDotDecimalsOnAMachineWithCommaDecimals()
	{
		WithCommaDecimals(() =>
		{
			GameSetupInfo.Instance.GenerateStatsGatheringSetupInfo();
			new StatsGatheringResults(GameSetupInfo.Instance.StatsGatheringSetupInfo).SaveToFile("comma");
			string[] rows = File.ReadAllLines(StatsGatheringResults.GetFilePath("comma"));
			Assert.Equal("300.000,3.000,-1.000,-1.000,-1.000,", rows[1]);
		});
	}

	[Fact]
	public void TheMiniMapRibbonJoinsOnlyTheTrackEdges()
	{
		RaceScene.Build(RaceType.Race, 1, 1);
		MiniMapTrack miniMapTrack = new GameObject("MiniMapTrack").AddComponent<MiniMapTrack>();
		miniMapTrack.PrepareMiniMapTrack();

		// The track's centre line runs through the origin, where no edge point lies.
		Mesh mesh = miniMapTrack.GetComponent<MeshFilter>().mesh;
		foreach (int index in mesh.triangles)
		{
			Assert.NotEqual(miniMapTrack.offset, mesh.vertices[index]);
		}
	}

	[Fact]
	public void TheMiniMapShowsADiscForEachCarStillRacing()
	{
		GameObject map = new GameObject("MiniMap");
		map.SetActive(false);
		map.AddComponent<MiniMap>().miniMapBackground = new GameObject("Background").transform;
		foreach (System.Type part in new[] { typeof(MiniMapTrack), typeof(MiniMapCamera), typeof(MiniMapPlayerManager) })
		{
			new GameObject(part.Name).AddComponent(part).transform.parent = map.transform;
		}
		map.SetActive(true);
		RaceManager race = RaceScene.Build(RaceType.Elimination, 4, 5);
		RaceScene.StartRace(race);
		RaceScene.Drive(race, 30.1f, 30, 29, 28, 27);
		Assert.True(race.GetLogicPlayer(3).IsEliminated);

		Mesh discs = map.GetComponentInChildren<MiniMapPlayerManager>().GetComponent<MeshFilter>().mesh;
		Assert.Equal(3 * MiniMapPlayer.NumIndicesPerPlayer, discs.triangles.Length);
	}

	[Fact]
	public void APowerUpBadgeShowsOverACarAfterAnEliminatedOne()
	{
		RaceManager race = RaceScene.Build(RaceType.Elimination, 3, 5);
		GameSetupInfo.Instance.User.Options.PreferredCameraType = CameraType.Far;
		RaceScene.StartRace(race);
		RaceScene.Drive(race, 30.1f, 30, 20, 25);
		Assert.True(race.GetLogicPlayer(1).IsEliminated);

		race.GetLogicPlayer(2).ForceAcquirePowerUp(PowerUpType.Mine);
		RaceScene.Drive(race, RaceScene.DriveFrameTime, 30, 0, 25);
		PlayerNamesPanel panel = Object.FindObjectOfType(typeof(PlayerNamesPanel)) as PlayerNamesPanel;
		UISprite badge = panel.transform.FindChild("PowerUp Icon 2").GetComponent<UISprite>();
		Assert.True(badge.enabled);
		Assert.Equal("TC_Icon_Mina", badge.spriteName);
	}
}
