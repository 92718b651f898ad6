using System;
using System.Reflection;
using UnityEngine;

// The objects a race scene holds (what the engine would load from a track's level), built on the engine stand-in.
// The track is a ring of TrackNodes (or the nodes a test gives), the finish line at the origin heading +Z and turning
// right; the start grid sits just behind the finish line, so the first crossing starts lap 0. Cars stand where they
// are put (no physics): move them with PlaceCar or Drive.
public static class RaceScene
{
	public const int NumTrackNodes = 16;
	public const float TrackRadius = 150.0f;
	public const float TrackWidth = 20.0f;
	public const float DriveFrameTime = 0.05f;

	private static GameObject prefabs;
	private static GameObject carPrefab;

	// A stadium of 18 uneven links (not a ring): the finish line at the origin on a straight heading +Z, turning right.
	public static readonly Vector3[] Stadium =
	{
		new Vector3(0, 0, 0), new Vector3(0, 0, 70), new Vector3(0, 0, 150), new Vector3(0, 0, 196), new Vector3(0, 0, 250),
		new Vector3(29, 0, 321), new Vector3(100, 0, 350), new Vector3(171, 0, 321), new Vector3(200, 0, 250),
		new Vector3(200, 0, 150), new Vector3(200, 0, 40), new Vector3(200, 0, -40), new Vector3(200, 0, -100),
		new Vector3(171, 0, -171), new Vector3(100, 0, -200), new Vector3(29, 0, -171), new Vector3(0, 0, -100), new Vector3(0, 0, -45),
	};

	// GameSetupInfo as the quick race menus set it (the user's car and AI opponents), then the scene (on the ring, or
	// on those track nodes).
	public static RaceManager Build(RaceType raceType, int numPlayers, int numLaps, params Vector3[] trackNodes)
	{
		GameSetupInfo info = GameSetupInfo.Instance;
		info.GenerateDefaultSetupInfo();
		info.LevelName = "test_track";
		info.RaceType = raceType;
		info.NumLaps = numLaps;
		info.NumPlayers = numPlayers;
		info.Players.RemoveRange(1, info.Players.Count - 1);
		info.FillQuickRaceInfo();
		return Build(trackNodes);
	}

	// The scene for GameSetupInfo as it is set; the race manager comes last, as it looks up the others when it wakes.
	public static RaceManager Build(params Vector3[] trackNodes)
	{
		new GameObject("Localization").AddComponent<Localization>();
		Track track = BuildTrack(trackNodes);
		new GameObject("AITrack").AddComponent<AITrack>().BuildFromLogicTrack(track);

		StartGrid grid = new GameObject("StartGrid").AddComponent<StartGrid>();
		grid.transform.position = TrackPoint(1.0f - 25.0f / (2.0f * Mathf.PI * TrackRadius));
		grid.finishRaceEffects = new ParticleSystem[0];
		GameObject pickUps = new GameObject("PickUpManager");
		pickUps.SetActive(false);
		PickUpManager pickUpManager = pickUps.AddComponent<PickUpManager>();
		foreach (FieldInfo field in typeof(PickUpManager).GetFields())
		{
			if (field.FieldType == typeof(GameObject))
			{
				field.SetValue(pickUpManager, Prefab(field.Name, typeof(PickUpGeomObject)));
			}
		}
		pickUps.SetActive(true);
		new GameObject("PowerUpFocusCamManager").AddComponent<PowerUpFocusCamManager>();

		// A replay camera, found by the camera manager while it is still on.
		GameObject replayCameras = new GameObject("ReplayCameraManager");
		Add(replayCameras, "ReplayCamera", typeof(Camera), typeof(DepthOfField34), typeof(ReplayCamera));
		GameObject cameras = new GameObject("Cameras");
		cameras.SetActive(false);
		foreach (Type camera in new[] { typeof(ThirdPersonCamera), typeof(TopDownCamera) })
		{
			GameObject cameraObj = new GameObject(camera.Name);
			cameraObj.transform.parent = cameras.transform;
			cameraObj.AddComponent<Camera>();
			cameraObj.AddComponent(camera);
		}
		cameras.AddComponent<CameraManager>();
		cameras.SetActive(true);

		GameObject ui = new GameObject("InGameUI");
		ui.AddComponent<UIRoot>();
		HUD hud = Add(ui, "HUD", typeof(HUD)).GetComponent<HUD>();
		UISlider boostBar = hud.boostBarObj.gameObject.AddComponent<UISlider>();
		boostBar.foreground = Add(hud.boostBarObj.gameObject, "Foreground", typeof(UIFilledSprite)).transform;
		hud.countdownSprite.atlas = Add(ui, "Atlas", typeof(UIAtlas)).GetComponent<UIAtlas>();
		foreach (string sprite in new[] { "TC_Cuenta_1", "TC_Cuenta_2", "TC_Cuenta_3", "TC_Cuenta_GO" })
		{
			hud.countdownSprite.atlas.spriteList.Add(new UIAtlas.Sprite { name = sprite });
		}
		Add(ui, "PlayerNamesPanel", typeof(PlayerNamesPanel));

		RegisterCarPrefab();
		RaceManager race = new GameObject("RaceManager").AddComponent<RaceManager>();
		race.waitingToStartPanel = Panel(ui, "WaitingToStart");
		race.finishedPanel = Panel(ui, "Finished", typeof(FinishedScreen));
		race.pausePanel = Panel(ui, "Pause", typeof(PauseScreen));
		race.replayPanel = Panel(ui, "Replay", typeof(ReplayScreen));
		race.tutorialPanel = Panel(ui, "Tutorial", typeof(InGameTutorialScreen));
		race.photoScreenPanel = Panel(ui, "Photo");
		Add(race.photoScreenPanel.gameObject, "PhotoScreen", typeof(PhotoScreen));
		race.tutorialHintPanel = Panel(ui, "TutorialHint");
		race.careerResultsPanel = Panel(ui, "CareerResults", typeof(CareerResultsScreen));
		replayCameras.AddComponent<ReplayCameraManager>();
		if (GameSetupInfo.Instance.GameType == GameType.Tutorial)
		{
			foreach (Type screen in new[] { typeof(TutorialHintScreen), typeof(TutorialDriftTypeSelectionScreen), typeof(TutorialPowerUpTypesScreen) })
			{
				Add(race.gameObject, screen.Name, screen);
			}
		}
		return race;
	}

	// A point on the track's centre line at that fraction of the lap (0 is the finish line).
	public static Vector3 TrackPoint(float progress)
	{
		float angle = 2.0f * Mathf.PI * progress;
		return new Vector3(TrackRadius - TrackRadius * Mathf.Cos(angle), 0.0f, TrackRadius * Mathf.Sin(angle));
	}

	// The fraction of the lap at the point of the ring nearest to that position.
	public static float TrackProgress(Vector3 position)
	{
		float angle = Mathf.Atan2(position.z, TrackRadius - position.x) / (2.0f * Mathf.PI);
		return angle < 0.0f ? angle + 1.0f : angle;
	}

	// Runs the race for that long in frames of DriveFrameTime, each car driven along the track at its speed (m/s, by
	// player index; negative backs it up, missing ones stand still), as a car that is not stuck would be.
	public static void Drive(RaceManager race, float seconds, params float[] speeds)
	{
		for (float time = 0.0f; time < seconds; time += DriveFrameTime)
		{
			for (int i = 0; i < speeds.Length; i++)
			{
				LogicPlayer player = race.GetLogicPlayer(i);
				PlaceCar(player, TrackProgress(player.transform.position) + speeds[i] * DriveFrameTime / (2.0f * Mathf.PI * TrackRadius));
			}
			PlayerLoop.RunFrame(DriveFrameTime);
		}
	}

	// The body collider a car prefab holds, on a child of the car as the triggers expect.
	public static Collider Body(LogicPlayer player)
	{
		GameObject body = new GameObject("Body");
		body.transform.parent = player.transform;
		body.transform.localPosition = Vector3.zero;
		return body.AddComponent<BoxCollider>();
	}

	// Puts the car at that fraction of the lap, facing along the track.
	public static void PlaceCar(LogicPlayer player, float progress)
	{
		player.transform.position = TrackPoint(progress);
		player.transform.rotation = Quaternion.LookRotation(TrackPoint(progress + 0.001f) - TrackPoint(progress), Vector3.up);
	}

	// A key pressed while the race waits to start, then the countdown: the race is on.
	public static void StartRace(RaceManager race)
	{
		PlayerLoop.RunFrame(1.0f / 60.0f);
		PlayerLoop.SetKey(KeyCode.Return, true);
		PlayerLoop.RunFrame(1.0f / 60.0f);
		PlayerLoop.SetKey(KeyCode.Return, false);
		while (race.State == RaceState.CountDown)
		{
			PlayerLoop.RunFrame(1.0f / 60.0f);
		}
	}

	private static Track BuildTrack(Vector3[] points)
	{
		Track track = new GameObject("Track").AddComponent<Track>();
		TrackNode[] nodes = new TrackNode[points.Length > 0 ? points.Length : NumTrackNodes];
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i] = new GameObject("Node " + i).AddComponent<TrackNode>();
			nodes[i].transform.parent = track.transform;
			nodes[i].transform.position = points.Length > 0 ? points[i] : TrackPoint((float)i / NumTrackNodes);
			nodes[i].width = TrackWidth;
		}
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i].next = nodes[(i + 1) % nodes.Length];
		}
		track.finishLine = nodes[0];
		track.Init();
		return track;
	}

	// The car prefab under every vehicle's model path: a body with a rigidbody and a collider, four wheels with their meshes, the
	// engine, sound, the logic player, the AI driver and the reflections updater.
	private static void RegisterCarPrefab()
	{
		if (carPrefab == null)
		{
			carPrefab = Prefab("Car", typeof(Rigidbody), typeof(BoxCollider));
			carPrefab.GetComponent<BoxCollider>().size = new Vector3(2.0f, 1.5f, 4.0f);
			Car car = carPrefab.AddComponent<Car>();
			car.engine = new Engine();
			car.frontWheels = new[] { Wheel(-1, 1), Wheel(1, 1) };
			car.rearWheels = new[] { Wheel(-1, -1), Wheel(1, -1) };
			carPrefab.AddComponent<CarSoundController>().engineSounds = new[] { new CarSoundController.EngineSound() };
			carPrefab.AddComponent<LogicPlayer>();
			carPrefab.AddComponent<AIPlayer>();
			carPrefab.AddComponent<ReflectionsUpdater>();
			AnimatedCrosshair crosshair = Prefab("Crosshair", typeof(AnimatedCrosshair)).GetComponent<AnimatedCrosshair>();
			crosshair.arrows = new GameObject("Arrows").transform;
			crosshair.arrows.parent = crosshair.transform;
		}
		PlayerLoop.Assets["Cars/RespawnMat"] = new Material(Shader.Find("Transparent/Diffuse"));
		PlayerLoop.Assets["Cars/EliminationMat"] = new Material(Shader.Find("Transparent/Diffuse"));
		PlayerLoop.Assets["PowerUps/Crosshair"] = prefabs.transform.FindChild("Crosshair").gameObject;
		if (GameSetupInfo.Instance.RaceType == RaceType.Evade)
		{
			PlayerLoop.Assets["PowerUps/Mine"] = Prefab("Mine", typeof(MeshRenderer), typeof(Mine));
		}
		VehiclesTable vehicles = GameDatabase.Instance.Vehicles;
		foreach (string name in vehicles.VehicleNames)
		{
			PlayerLoop.Assets["Cars/" + vehicles[name].model] = carPrefab;
		}
	}

	// A prefab: it waits under an inactive holder, as a prefab is not in the scene; its clones are.
	public static GameObject Prefab(string name, params Type[] components)
	{
		if (prefabs == null)
		{
			prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
		}
		GameObject prefab = new GameObject(name);
		prefab.transform.parent = prefabs.transform;
		foreach (Type type in components)
		{
			prefab.AddComponent(type);
		}
		return prefab;
	}

	private static Transform Wheel(float x, float z)
	{
		GameObject wheel = new GameObject("Wheel");
		wheel.transform.parent = carPrefab.transform;
		wheel.transform.localPosition = new Vector3(x, 0.4f, 1.5f * z);
		wheel.AddComponent<MeshRenderer>().bounds = new Bounds { size = new Vector3(0.3f, 0.8f, 0.8f) };
		return wheel.transform;
	}

	private static UIPanel Panel(GameObject ui, string name, params Type[] screen)
	{
		Type[] components = new Type[screen.Length + 1];
		components[0] = typeof(UIPanel);
		screen.CopyTo(components, 1);
		return Add(ui, name, components).GetComponent<UIPanel>();
	}

	// An object of the scene under parent with those components, its scripts' widget fields set (each an object of
	// its own under it) before it wakes, as a scene sets them.
	private static GameObject Add(GameObject parent, string name, params Type[] components)
	{
		return Add(parent, name, 0, components);
	}

	private static GameObject Add(GameObject parent, string name, int depth, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.parent = parent.transform;
		foreach (Type type in components)
		{
			Component component = go.AddComponent(type);
			if (component is MonoBehaviour && depth < 2)
			{
				Wire(component, depth + 1);
			}
		}
		go.SetActive(true);
		return go;
	}

	private static void Wire(Component script, int depth)
	{
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
			if (field.GetValue(script) != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract)
			{
				continue;
			}
			Array widgets = Array.CreateInstance(type, field.FieldType.IsArray ? GameConstants.MaxPlayersPerRace : 1);
			for (int i = 0; i < widgets.Length; i++)
			{
				GameObject widget = Add(script.gameObject, field.Name + i, depth, type == typeof(GameObject) || type == typeof(Transform) ? new Type[0] : new[] { type });
				widgets.SetValue(type == typeof(GameObject) ? widget : widget.transform.GetComponent(type), i);
			}
			field.SetValue(script, field.FieldType.IsArray ? widgets : widgets.GetValue(0));
		}
	}
}
