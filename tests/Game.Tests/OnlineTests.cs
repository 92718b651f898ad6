/*
 * Covers the online layer over the Steam API: the wire format of every message type, a quick-race
 * lobby moved along by its timers, a member who only watches, and workshop track download and
 * listing. It also covers a failed file-details request and the recording and saving of an
 * elimination race replay. StartSteam creates the SDK and returns the local Steam id. Messages are
 * addressed to that id, so the test reads its own packets back. Time advances only through
 * RunFrames, RunSeconds and PlayerLoop.RunFrame, so each assert reflects the frames run before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class OnlineTests : SceneTest
{
	/// <summary>
	/// Adding the component is what makes SteamSDK.Instance available. Every test here calls this
	/// first.
	/// </summary>
	private static ulong StartSteam()
	{
		new GameObject("SteamSDK").AddComponent<SteamSDK>();
		return SteamSDK.Instance.API.SteamId;
	}

	[Fact]
	public void EveryMessageTypeIsReadBackByItsOwnReader()
	{
		ulong me = StartSteam();
		OnlineLobby lobby = new OnlineLobby(null);
		List<KeyValuePair<byte[], ISerializable>> sent = new List<KeyValuePair<byte[], ISerializable>>();
		// Each message goes out through the route the game uses for its type, and the header that
		// route should put first is recorded. Race and player events get two bytes, the outer
		// OnlineMessageType and then the event's own value, so PlayerUpdate gives { PlayerEvent,
		// PlayerUpdate }. Lobby messages get one byte.
		Action<Enum, ISerializable> send = (type, message) =>
		{
			byte[] header;
			if (type is RaceEventMessageType)
			{
				OnlineRaceController.SendRaceEventToPlayer(me, (RaceEventMessageType)type, message);
				// Convert.ToByte on a boxed enum takes its numeric value and throws
				// OverflowException above 255.
				header = new byte[] { (byte)OnlineMessageType.RaceEvent, Convert.ToByte(type) };
			}
			else if (type is PlayerEventMessageType)
			{
				OnlineRaceController.SendPlayerEventToPlayer(me, (PlayerEventMessageType)type, message);
				header = new byte[] { (byte)OnlineMessageType.PlayerEvent, Convert.ToByte(type) };
			}
			else
			{
				lobby.SendMessage((OnlineMessageType)type, message, me);
				header = new byte[] { Convert.ToByte(type) };
			}
			sent.Add(new KeyValuePair<byte[], ISerializable>(header, message));
		};

		// The fields hold non-default values, so a reader that skips or swaps a field changes the
		// repacked bytes and fails the comparison.
		PlayerInfoMessage player = new PlayerInfoMessage { userId = me, name = "Ann", vehicleIndex = 3, color = Color.red,
			secondaryColor = Color.green, paintjobIndex = 2, isAI = true };
		GameSetupInfoMessage setup = new GameSetupInfoMessage { trackName = "Track02",
			players = new[] { player, new PlayerInfoMessage { name = "Bob", userId = 7 } } };
		// pos holds a value beyond 16 bits and the shorts hold negatives, so they survive the
		// round trip only if packed at full width with their sign.
		PlayerUpdateMessage update = new PlayerUpdateMessage { playerIndex = 1, aiCharacterType = 2, aiUDistToRacingLine = 90,
			throttle = 200, brake = 3, steering = -1200, handBrake = 1, pos = new[] { 100000, -5, 7 },
			orientation = new short[] { 1, -2, 3 }, velocity = new short[] { 4, 5, -6 }, angularVel = new short[] { -7, 8, 9 } };
		send(OnlineMessageType.InitialGameSetupInfo, setup);
		send(OnlineMessageType.ClientCarConfig, player);
		// Messages sent with null carry only their header, which the read loop checks as an empty
		// payload.
		send(OnlineMessageType.ClientCarConfigReceived, null);
		send(OnlineMessageType.FinalGameSetupInfo, setup);
		send(OnlineMessageType.FinishedLoading, null);
		send(OnlineMessageType.PreRaceSynching, new PreRaceSynchingMessage { raceTime = -1.5f });
		send(OnlineMessageType.RaceStart, null);
		send(RaceEventMessageType.PickUpSpawned, new PickUpSpawnedMessage { index = 4, position = new Vector3(1, 2, 3),
			type = PowerUpType.Missile });
		send(RaceEventMessageType.RaceUpdate, new RaceUpdateMessage { time = 12.5f,
			playerUpdates = new[] { update, new PlayerUpdateMessage { playerIndex = 3, throttle = 9 } } });
		send(PlayerEventMessageType.PlayerUpdate, update);
		send(PlayerEventMessageType.PlayerAcquiresPowerUp, new PlayerAcquiresPowerUpMessage { playerIndex = 2,
			pickUpIndex = 5, type = PowerUpType.Missile });
		send(PlayerEventMessageType.PlayerRespawned, new PlayerRespawnedMessage { time = 3.5f, playerIndex = 1,
			position = new Vector3(4, 5, 6), forward = Vector3.forward, speed = 20.0f });
		send(PlayerEventMessageType.PlayerUsedBoost, new PlayerUsedBoostMessage { time = 8.0f, playerIndex = 3 });
		send(PlayerEventMessageType.PlayerUsedPowerUp, new PlayerUsesPowerUpMessage { time = 9.0f, playerIndex = 2,
			position = new Vector3(7, 8, 9), type = PowerUpType.Missile, playerTarget = 1 });
		send(PlayerEventMessageType.PlayerFinishedRace, new PlayerFinishedRaceMessage { playerIndex = 1, time = 61.25f });
		send(PlayerEventMessageType.PlayerFinishedAck, null);
		send(OnlineMessageType.RaceFinished, new RaceFinishedMessage { playerFinalPositions = new[] { 2, 1 },
			playerFinalTimes = new[] { 70.5f, 65.0f } });

		// The packets arrive at the next frame, in the order they were sent.
		RunFrames(1);
		// One buffer of the largest message size is reused for every packet; ReadP2PPacket reports
		// the byte count in size and the sending id in sender.
		byte[] packet = new byte[OnlineManager.MaxMessageSize];
		// Packets are read in the order of the sent list, so a dropped or reordered packet fails
		// at the first header that differs.
		foreach (KeyValuePair<byte[], ISerializable> message in sent)
		{
			uint size = 0;
			ulong sender = 0;
			Assert.True(SteamNetworking.ReadP2PPacket(packet, (uint)packet.Length, ref size, ref sender));
			Assert.Equal(me, sender);
			byte[] header = message.Key;
			// The range creates a new array, which Assert.Equal compares element by element.
			Assert.Equal(header, packet[..header.Length]);
			int offset = header.Length;
			// The payload is everything after the header up to the reported size.
			byte[] payload = packet[offset..(int)size];
			if (message.Value == null)
			{
				Assert.Empty(payload);
			}
			else if (message.Value is RaceUpdateMessage)
			{
				RaceUpdateMessage read = new RaceUpdateMessage();
				Assert.True(read.UnpackMessage(packet, ref offset));
				Assert.Equal(payload, read.PackMessage());
			}
			else if (message.Value is PlayerUpdateMessage)
			{
				PlayerUpdateMessage read = new PlayerUpdateMessage();
				Assert.True(read.UnpackMessage(packet, ref offset));
				Assert.Equal(payload, read.PackMessage());
			}
			else
			{
				// Every other type is created empty by reflection, which needs a parameterless
				// constructor, loaded from the payload slice and serialized again. Matching bytes
				// show that the reader consumes exactly the fields the writer wrote, in the same
				// order.
				ISerializable read = (ISerializable)Activator.CreateInstance(message.Value.GetType());
				Assert.True(BinaryDeserializer.LoadFromMemory(read, packet, offset, payload.Length));
				byte[] written;
				Assert.True(new BinarySerializer().SaveToMemory(read, out written));
				Assert.Equal(payload, written);
			}
		}
	}

	[Fact]
	public void QuickRaceSearchCreatesALobbyWhoseRoundMovesOnWithItsTimers()
	{
		GameSetupInfo.Instance.GenerateDefaultSetupInfo();
		StartSteam();
		SteamNetworking networking = SteamSDK.Instance.API.Networking;
		ulong lobbyId = 0;
		// The id from the creation event lets the lobby's data be read straight from the
		// networking layer.
		networking.LobbyCreatedEvent += (steam, success, id) => lobbyId = id;
		OnlineManager manager = new GameObject("OnlineManager").AddComponent<OnlineManager>();
		manager.StartQuickraceOnlineSearch();
		RunFrames(3);

		OnlineLobby lobby = manager.Lobby;
		Assert.Equal(OnlineState.InsideLobby, manager.State);
		Assert.True(lobby.IsLobbyOwner());
		Assert.Equal(OnlineLobbyState.AcceptingNewPlayers, lobby.State);
		Assert.Contains(lobby.Track, GameDatabase.Instance.Tracks.TrackSceneNames);
		Assert.Equal(lobby.Track, networking.GetLobbyData(lobbyId, "Track"));
		// The lobby publishes its state as a string, "1" while accepting players and "2" in the
		// final countdown, as the asserts show.
		Assert.Equal("1", networking.GetLobbyData(lobbyId, "State"));

		RunSeconds(OnlineLobby.LobbyAcceptNewPlayersTime);
		Assert.Equal(OnlineLobbyState.FinalCountdown, lobby.State);
		Assert.Equal("2", networking.GetLobbyData(lobbyId, "State"));
		RunSeconds(10.5f);
		// After the countdown, the launch writes the online game type and the lobby's track into
		// GameSetupInfo, which the level build below reads.
		Assert.Equal(OnlineLobbyState.LaunchingGame, lobby.State);
		Assert.Equal(GameType.Online, GameSetupInfo.Instance.GameType);
		Assert.Equal(lobby.Track, GameSetupInfo.Instance.LevelName);

		// The race level, as the loading scene builds it; the race starts with everyone loaded.
		RaceManager race = RaceScene.Build();
		RunSeconds(4.0f);
		Assert.Equal(OnlineLobbyState.Playing, lobby.State);
		Assert.Equal(RaceState.Playing, race.State);
		RaceScene.Drive(race, 2.0f, 20);
		// Nobody crosses the line: the lobby ends the race when its time is up, and the race finishes once.
		for (int i = 0; i < 1000 && lobby.State != OnlineLobbyState.Finished; i++)
		{
			PlayerLoop.RunFrame(0.5f);
		}
		RunFrames(2);
		Assert.Equal(RaceState.Finished, race.State);
		// The user's raced time equals this race's time, so the finish was counted once.
		Assert.Equal(GameSetupInfo.Instance.Results.PlayerTime, GameSetupInfo.Instance.User.Stats.timeRaced);

		string levelAsked = null;
		// Capturing the name replaces the level load, so the test can see which scene the lobby
		// asks for.
		PlayerLoop.LevelBuilder = name => levelAsked = name;
		// After the results, the lobby sends everyone back through the loading scene and opens a
		// new round to players.
		RunSeconds(15.0f);
		Assert.Equal("loading", levelAsked);
		Assert.Equal(OnlineLobbyState.AcceptingNewPlayers, lobby.State);
	}

	// A member who did not join the round only watches; the host's race start messages reach it all the same.
	[Fact]
	public void SpectatorTakesTheHostsRaceStartMessagesWithoutARace()
	{
		StartSteam();
		OnlineLobby lobby = new OnlineLobby(null);
		// A lobby the stand-in does not hold: its owner (0) is someone else, so the local user is a client.
		lobby.Init(1);
		lobby.GoToNextState();
		lobby.GoToNextState();
		Assert.Equal(OnlineLobbyState.PlayerNotInRace, lobby.State);
		// The message is built with the converter the manager uses for sending, so the lobby
		// parses real framing. RaceStart is only its one-byte header.
		byte[] sync = OnlineManager.ConvertMessageToByteArray(OnlineMessageType.PreRaceSynching,
			new PreRaceSynchingMessage { raceTime = -1.5f });
		lobby.HandleRecievedMessage(OnlineMessageType.PreRaceSynching, sync, (uint)sync.Length, lobby.GetLobbyOwner());
		lobby.HandleRecievedMessage(OnlineMessageType.RaceStart, new byte[] { (byte)OnlineMessageType.RaceStart }, 1,
			lobby.GetLobbyOwner());
		// The lobby stays in PlayerNotInRace: the host's pre-race sync and start neither throw nor
		// move a non-racing member into a race.
		Assert.Equal(OnlineLobbyState.PlayerNotInRace, lobby.State);
	}

	[Fact]
	public void WorkshopTrackComesDownIntoTheDownloadedTracksAndIsListedOnceAsDownloaded()
	{
		StartSteam();
		SteamCloudStorage cloud = SteamSDK.Instance.API.CloudStorage;
		UGCFilesUpdater updater = UGCFilesUpdater.Instance;
		// Nothing subscribed yet: the update is finished at once, so the next one can start.
		updater.StartUpdatingUGCFiles(true);
		RunFrames(1);
		Assert.True(updater.FinishedUpdatingFiles);

		byte[] track = { 1, 2, 3, 4 };
		// A local track saved through LevelSerializer, listed alongside the download.
		File.WriteAllBytes(LevelSerializer.GetFilePath("Mine"), new byte[] { 5 });
		Assert.True(cloud.WriteFile("Shared.track", track));
		Assert.True(cloud.WriteFile("Shared.png", new byte[] { 6 }));
		Assert.True(cloud.PublishFileToWorkshop(GameConstants.SteamAppId, "Shared.track", "Shared.png", "Shared", "",
			GameConstants.SteamWorkshopTags));
		// With a file now published and subscribed, the update has something to download.
		updater.StartUpdatingUGCFiles();
		RunFrames(5);
		Assert.True(updater.FinishedUpdatingFiles);
		Assert.Equal(track, File.ReadAllBytes(UGCFilesUpdater.GetFilePath("Shared.track")));
		// The download lands in the UGC folder, and nothing is written under the local level path.
		Assert.False(File.Exists(LevelSerializer.GetFilePath("Shared")));

		// The custom track screen lists the local track and the downloaded one, each once.
		GameSetupInfo.Instance.GenerateDefaultSetupInfo();
		MenuManager menus = MenuScene.Build(typeof(NGUILoadCustomTrackScreen));
		NGUILoadCustomTrackScreen screen = menus.GetComponentsInChildren<NGUILoadCustomTrackScreen>(true)[0];
		// Gives the grid one child holding a UIButton before the screen is first shown.
		MenuScene.Add(typeof(UIButton), MenuScene.Add(typeof(Transform), screen.filesListGrid.gameObject).gameObject);
		RunFrames(1);
		menus.ChangeScreen(ScreenType.LoadCustomTrack);
		RunFrames(1);
		List<string> listed = new List<string>();
		// Only enabled buttons count, so rows the screen keeps but disables are not listed.
		foreach (UIButton button in screen.filesListGrid.GetComponentsInChildren<UIButton>())
		{
			if (button.isEnabled)
			{
				listed.Add(button.GetComponentInChildren<UILabel>().text);
			}
		}
		// Local tracks come before downloaded ones.
		Assert.Equal(new[] { "Mine.track", "Shared.track" }, listed);
		GameObject shared = screen.filesListGrid.GetComponentsInChildren<UIButton>()[1].gameObject;
		// Calling onClick directly acts like a click on the downloaded track's row.
		UIEventListener.Get(shared).onClick(shared);
		Assert.Equal("Shared.track", GameSetupInfo.Instance.TrackInfo.filename);
		Assert.True(GameSetupInfo.Instance.TrackInfo.isDownloaded);

		// A track saved since gets a row cloned on the next visit, and a click on it selects it too.
		File.WriteAllBytes(LevelSerializer.GetFilePath("Other"), new byte[] { 7 });
		menus.ChangeScreen(ScreenType.LoadCustomTrack);
		RunSeconds(1);
		// On this visit the rows are Mine, Other, then Shared, so the downloaded track has moved
		// to index 2.
		shared = screen.filesListGrid.GetComponentsInChildren<UIButton>()[2].gameObject;
		// The revisit has cleared the earlier choice, so the click below is what selects
		// Shared.track again.
		Assert.NotEqual("Shared.track", GameSetupInfo.Instance.TrackInfo.filename);
		UIEventListener.Get(shared).onClick(shared);
		Assert.Equal("Shared.track", GameSetupInfo.Instance.TrackInfo.filename);
	}

	// UGCFilesUpdater waits for an answer to every details request it makes, failed ones included.
	[Fact]
	public void FailedWorkshopFileDetailsRequestIsAnswered()
	{
		StartSteam();
		SteamCloudStorage cloud = SteamSDK.Instance.API.CloudStorage;
		// answer stays null if the event never fires, and Assert.False fails on null, so the test
		// needs an answer and a failed one.
		bool? answer = null;
		cloud.GetPublishedFileDetailsFinishedEvent += (success, id, file, preview, name, created, updated, size) =>
			answer = success;
		cloud.GetPublishedFileDetails(12345);
		RunFrames(1);
		Assert.False(answer);
	}

	[Fact]
	public void ReplayPlaysBackTheRaceAndAnEliminationRaceReplayIsSavedAndReadsBack()
	{
		GameObject saveSystem = new GameObject("SaveSystem");
		saveSystem.AddComponent<Camera>();
		saveSystem.AddComponent<SaveSystem>();
		RaceManager race = RaceScene.Build(RaceType.Elimination, 2, 3);
		// The other car never moves, so the first elimination at 8 s takes it out and leaves the
		// user alone, which ends the race.
		race.timeForFirstElimination = 8.0f;
		RaceScene.StartRace(race);

		// The user drives with the throttle held, stands 2 s, and drives on; the other car stands and goes out at 8 s.
		LogicPlayer me = race.GetLocalPlayer();
		PlayerLoop.SetKey(KeyCode.UpArrow, true);
		// The timeline is 5 s with throttle, 2 s standing at stop, then 1.1 s rolling, which is
		// 8.1 s in all, just past the elimination.
		RaceScene.Drive(race, 5.0f, 20);
		PlayerLoop.SetKey(KeyCode.UpArrow, false);
		Vector3 stop = me.transform.position;
		RaceScene.Drive(race, 2.0f);
		RaceScene.Drive(race, 1.1f, 20);
		Assert.Equal(RaceState.Finished, race.State);

		// The replay runs under the results, its cars driven by the recorded inputs and put where they were.
		RaceScene.Drive(race, RaceManager.TimeFadingWhenRaceFinishes);
		Assert.True(race.InReplay);
		// 3 s into the replay falls inside the throttle window. 6 s falls inside the 5 to 7 s
		// standing window, where both the recorded input and the recorded position come back
		// exactly.
		RaceScene.Drive(race, 3.0f);
		Assert.Equal(1.0f, me.CarComponent.inputController.Throttle);
		Assert.NotEqual(stop, me.transform.position);
		RaceScene.Drive(race, 3.0f);
		Assert.Equal(0.0f, me.CarComponent.inputController.Throttle);
		Assert.Equal(stop, me.transform.position);

		// Leaving the race saves its replay, which reads back with its keyframes, inputs and events.
		race.GoBackToMenu(RaceFinishReason.EventFinished);
		RunFrames(1);
		// SaveSystem stays enabled while it writes. Frames keep running until it turns itself off,
		// with no limit on the wait.
		while (SaveSystem.Instance.enabled)
		{
			Thread.Sleep(1);
			RunFrames(1);
		}
		string[] replays = Directory.GetFiles(Path.Combine(GameConstants.SaveDirectory, "Replays"));
		ReplayData replay = new ReplayData();
		// Assert.Single requires exactly one replay file in the folder.
		Assert.True(BinaryDeserializer.LoadFromFile(replay, Assert.Single(replays)));
		Assert.Equal(RaceType.Elimination, replay.EventInfo.raceType);
		// A keyframe at least every 0.1 s, the inputs every frame, of the 8 s raced.
		Assert.InRange(replay.NumKeyframes, 54, 80);
		Assert.InRange(replay.NumStateFrames, 159, 161);
		List<ReplayData.RaceEventData> eliminations = new List<ReplayData.RaceEventData>();
		replay.RaceEvent += raceEvent =>
		{
			if (raceEvent.Type == ReplayData.RaceEventType.Elimination)
			{
				eliminations.Add(raceEvent);
			}
		};
		// Moving the indexer to 10 s, past the race's end, plays the events up to that time
		// through RaceEvent. The one elimination must be player 1.
		new ReplayData.ReplayIndexer(replay).Time = 10.0f;
		Assert.Equal(1, Assert.Single(eliminations).playerIndex);
	}
}
