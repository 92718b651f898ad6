using UnityEngine;
using Xunit;

public class VehicleTests : SceneTest
{
	public override void Dispose()
	{
		KeyControlsConfig keys = GameSetupInfo.Instance.User.Options.KeyConfig;
		foreach (KeyCode key in keys.actions)
		{
			PlayerLoop.SetKey(key, false);
		}
		keys.GenerateDefaultConfig();
		base.Dispose();
	}

	// What the car prefab holds (a rigidbody, four wheel meshes, the engine, the logic player and the sounds) on a
	// ring of three track nodes, driven by the keyboard and set playing, as the race does. The stand-in has no ground:
	// the car is in the air.
	private static Car StartCar()
	{
		GameObject crosshair = new GameObject("Crosshair");
		crosshair.SetActive(false);
		crosshair.AddComponent<AnimatedCrosshair>();
		PlayerLoop.Assets["PowerUps/Crosshair"] = crosshair;

		GameObject carObj = new GameObject("Car");
		carObj.SetActive(false);
		carObj.AddComponent<Rigidbody>();
		Car car = carObj.AddComponent<Car>();
		car.engine = new Engine();
		car.frontWheels = new[] { AddWheel(carObj, -1, 1), AddWheel(carObj, 1, 1) };
		car.rearWheels = new[] { AddWheel(carObj, -1, -1), AddWheel(carObj, 1, -1) };
		CarSoundController sound = carObj.AddComponent<CarSoundController>();
		sound.engineSounds = new[] { new CarSoundController.EngineSound() };
		LogicPlayer player = carObj.AddComponent<LogicPlayer>();
		player.track = new GameObject("Track").AddComponent<Track>();
		TrackNode[] nodes = new TrackNode[3];
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i] = new GameObject("Node").AddComponent<TrackNode>();
			nodes[i].transform.position = new Vector3(50 * i, 0, 50 * (i % 2));
		}
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i].next = nodes[(i + 1) % nodes.Length];
		}
		player.track.finishLine = nodes[0];
		carObj.SetActive(true);

		car.SetupInputs(new PlayerSetupInfo { InputType = InputType.Keyboard });
		RunFrames(1);
		player.State = LogicPlayer.PlayerState.Playing;
		return car;
	}

	private static Transform AddWheel(GameObject carObj, float x, float z)
	{
		GameObject wheel = new GameObject("Wheel");
		wheel.transform.parent = carObj.transform;
		wheel.transform.localPosition = new Vector3(x, 0.4f, 1.5f * z);
		wheel.AddComponent<MeshRenderer>().bounds = new Bounds { size = new Vector3(0.3f, 0.8f, 0.8f) };
		return wheel.transform;
	}

	private static void SetKeys(bool down, params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			PlayerLoop.SetKey(key, down);
		}
	}

	[Fact]
	public void KeyboardTurnsTheConfiguredKeysIntoTheCarsInputsAndRespawnsOnRelease()
	{
		KeyControlsConfig keys = GameSetupInfo.Instance.User.Options.KeyConfig;
		keys.Throttle = KeyCode.W;
		Car car = StartCar();
		object[] Inputs() => new object[] { car.Throttle, car.Brake, car.Steer, car.Handbrake, car.TriggerBoost,
			car.TriggerPowerUp, car.inputController.ForceRespawn };

		SetKeys(true, keys.Throttle, keys.Left, keys.HandBrake, keys.Boost, keys.TriggerPowerUp, keys.Respawn);
		RunFrames(1);
		Assert.Equal(new object[] { 1f, 0f, -1f, true, true, true, false }, Inputs());

		SetKeys(false, keys.Throttle, keys.Left, keys.HandBrake, keys.Boost, keys.TriggerPowerUp, keys.Respawn);
		SetKeys(true, keys.Brake, keys.Right);
		RunFrames(1);
		Assert.Equal(new object[] { 0f, 1f, 1f, false, false, false, true }, Inputs());
		RunFrames(1);
		Assert.False(car.inputController.ForceRespawn);
	}

	// The key held for the inputs, then the gearbox's steps for that time with the engine at those revs (they follow
	// the wheels on the ground, which the stand-in does not have).
	private static int Drive(Car car, KeyCode key, float rpm, float seconds)
	{
		PlayerLoop.SetKey(key, true);
		car.inputController.UpdateInputs();
		PlayerLoop.SetKey(key, false);
		car.engine.rpm = rpm;
		for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
		{
			car.gearbox.Update(Time.fixedDeltaTime);
		}
		return car.gearbox.currentGear;
	}

	[Fact]
	public void GearboxShiftsByItsAutomaticRules()
	{
		Car car = StartCar();

		// Neutral to first at once on the throttle; first holds at low revs while the throttle is down.
		Assert.Equal(1, Drive(car, KeyCode.UpArrow, 1000, 0.01f));
		Assert.Equal(1, Drive(car, KeyCode.UpArrow, 1000, 0.5f));
		// Off the throttle, down to neutral at the shift-down point (4000 rpm by default), not above it.
		Assert.Equal(1, Drive(car, KeyCode.None, 4001, 0.1f));
		Assert.Equal(0, Drive(car, KeyCode.None, 4000, 0.01f));

		// Braking engages reverse only at a standstill.
		car.relativeVelocity = new Vector3(0, 0, 5);
		Assert.Equal(0, Drive(car, KeyCode.DownArrow, 1000, 0.3f));
		car.relativeVelocity = Vector3.zero;
		Assert.Equal(-1, Drive(car, KeyCode.DownArrow, 1000, 0.01f));

		// Off the brake reverse goes back to neutral, once the time between gear changes is over.
		Assert.Equal(-1, Drive(car, KeyCode.None, 1000, 0.2f));
		Assert.Equal(0, Drive(car, KeyCode.None, 1000, 0.2f));
	}

	[Fact]
	public void DriftDragsTheSameToEitherSideAndEndsWithTheNormalAngularDrag()
	{
		Car car = StartCar();
		// Sliding at 45 degrees and 100 km/h, to the right, then to the left; then stopping.
		float[] lateralDrag = new float[2];
		for (int side = 0; side < 2; side++)
		{
			car.rigidbody.velocity = new Vector3(side == 0 ? 20 : -20, 0, 20);
			RunFrames(3);
			Assert.True(car.drifting);
			lateralDrag[side] = car.dragForce.x;
		}
		Assert.Equal(lateralDrag[0], -lateralDrag[1], 3);

		car.rigidbody.velocity = Vector3.zero;
		RunFrames(3);
		Assert.Equal(car.normalAngularDrag, car.rigidbody.angularDrag);
	}

	// The prefab's centre of mass marker is optional: a wall hit without it still pushes the car.
	[Fact]
	public void ASideWallHitsACarWithoutACentreOfMassMarker()
	{
		Car car = StartCar();
		ContactPoint contact = new ContactPoint { point = new Vector3(1, 0.3f, 0), normal = new Vector3(-1, 0, 0) };
		car.gameObject.SendMessage("OnCollisionEnter", new Collision { contacts = new[] { contact } });
	}

	[Fact]
	public void JumpBoostIsEarntBySecondsInTheAir()
	{
		Car car = StartCar();
		// At 20 frames a second the car has been in the air long enough (0.1 s) from the second frame on.
		for (int i = 0; i < 10; i++)
		{
			PlayerLoop.RunFrame(0.05f);
		}
		Assert.Equal(9 * 0.05f * car.boostEarntPerSecJumping, car.BoostBar, 4);
	}

	[Fact]
	public void ReverbZoneFadesInToFullAndOutToNone()
	{
		Car car = StartCar();
		GameObject tunnel = new GameObject("Tunnel");
		tunnel.AddComponent<BoxCollider>().isTrigger = true;
		tunnel.AddComponent<ReverbZone>();
		AudioReverbFilter reverb = car.GetComponentInChildren<AudioReverbFilter>();

		car.gameObject.SendMessage("OnTriggerEnter", tunnel.collider);
		RunSeconds(0.4f);
		Assert.True(reverb.enabled);
		Assert.Equal(100f, reverb.density);

		car.gameObject.SendMessage("OnTriggerExit", tunnel.collider);
		RunSeconds(0.6f);
		Assert.False(reverb.enabled);
		Assert.Equal(0f, reverb.density);
	}

	[Fact]
	public void EngineVolumeRisesWithTheRevsFromItsMinimumToItsMaximum()
	{
		Car car = StartCar();
		AudioSource engine = car.GetComponent<CarSoundController>().engineSounds[0].audioSource;
		Assert.Equal(0.4f, engine.volume, 3);
		// Full throttle in the air revs the engine up to its maximum.
		PlayerLoop.SetKey(KeyCode.UpArrow, true);
		RunSeconds(1);
		Assert.Equal(1f, engine.volume, 3);
	}

	[Fact]
	public void EveryInterpolationTypeEndsAtItsEndValue()
	{
		for (InterpolationType type = InterpolationType.Linear; type < InterpolationType.Count; type++)
		{
			TimedFloatInterpolator interpolator = new TimedFloatInterpolator(type);
			interpolator.Init(2.0f, 6.0f, 1.0f);
			interpolator.Update(0.5f);
			float end = interpolator.Update(0.5f);
			Assert.True(Mathf.Abs(end - 6.0f) < 0.001f, type + " ends at " + end);
		}
	}
}
