/*
 * Tests the effect of each power-up, the pick-ups, coins and the 8-ball in a race built
 * in-process. StartRaceWithPowerUps registers prefab objects under the asset paths the game loads
 * power-ups from, then builds and starts a race. Fire gives the user a power-up and holds Space
 * for two frames. Effects are triggered by sending OnTriggerEnter to the spawned object with a
 * car's body collider, then checked through car state such as slipperyWheels, glued, BoostBar or
 * rigidbody spin.
 */
using UnityEngine;
using Xunit;

public class PowerUpTests : SceneTest
{
	// What the power-up prefabs ("PowerUps/...") hold, then a quick race with the user's car (player 0) and AI cars.
	private static RaceManager StartRaceWithPowerUps(int numPlayers)
	{
		// The assets are registered before the race is built, so any power-up spawned during the
		// race finds its prefab.
		PlayerLoop.Assets["PowerUps/OilSpill"] = RaceScene.Prefab("OilSpill", typeof(OilSpill));
		PlayerLoop.Assets["PowerUps/GlueSpill"] = RaceScene.Prefab("GlueSpill", typeof(GlueSpill));
		PlayerLoop.Assets["PowerUps/Mine"] = RaceScene.Prefab("Mine", typeof(MeshRenderer), typeof(Mine));
		PlayerLoop.Assets["PowerUps/SpringTrap"] = RaceScene.Prefab("SpringTrap", typeof(SpringTrap));
		GameObject missile = RaceScene.Prefab("Missile", typeof(MeshRenderer), typeof(Missile));
		// The missile prefab gets an empty explosionParent child under its own transform.
		missile.GetComponent<Missile>().explosionParent = new GameObject("Explosion").transform;
		missile.GetComponent<Missile>().explosionParent.parent = missile.transform;
		PlayerLoop.Assets["PowerUps/Missile"] = missile;
		RaceManager race = RaceScene.Build(RaceType.Race, numPlayers, 3);
		RaceScene.StartRace(race);
		return race;
	}

	// The user drops or fires the power-up it holds.
	private static void Fire(LogicPlayer player, PowerUpType type)
	{
		// ForceAcquirePowerUp skips the pick-up. The final assert shows that the two frames with
		// Space held used the power-up up.
		player.PowerUpMgr.ForceAcquirePowerUp(type);
		PlayerLoop.SetKey(KeyCode.Space, true);
		RunFrames(2);
		PlayerLoop.SetKey(KeyCode.Space, false);
		Assert.Equal(PowerUpType.Invalid, player.CurrentPowerUpType);
	}

	[Fact]
	public void CarEnteringAPickUpGetsItsPowerUpAndTheItemComesBackAfterItsRespawnTime()
	{
		PickUpItem item = new GameObject("PickUp").AddComponent<PickUpItem>();
		item.transform.position = RaceScene.TrackPoint(0.02f);
		RaceManager race = StartRaceWithPowerUps(2);
		LogicPlayer user = race.GetLogicPlayer(0);
		LogicPlayer ai = race.GetLogicPlayer(1);
		PowerUpType offered = item.PowerUp;

		// Both cars enter, but only the first gets the power-up: the pick-up disables its collider
		// once taken.
		user.gameObject.SendMessage("OnTriggerEnter", item.collider);
		ai.gameObject.SendMessage("OnTriggerEnter", item.collider);
		Assert.Equal(offered, user.CurrentPowerUpType);
		Assert.Equal(PowerUpType.Invalid, ai.CurrentPowerUpType);
		Assert.False(item.collider.enabled);
		// The pick-up is still hidden, with no geometry, 0.1 s before
		// timeToHidePickUpAfterPicking. It is back 0.1 s after that, so it reappears within that
		// window.
		RunSeconds(race.PickUpManager.timeToHidePickUpAfterPicking - 0.1f);
		Assert.False(item.Available);
		Assert.Null(item.GetComponentInChildren<PickUpGeomObject>());

		RunSeconds(0.2f);
		Assert.True(item.Available);
		Assert.True(item.collider.enabled);
		Assert.NotNull(item.GetComponentInChildren<PickUpGeomObject>());
	}

	[Fact]
	public void PickUpsRespawnedWhileOneIsBeingPickedShowItWholeWhereItWas()
	{
		PickUpItem item = new GameObject("PickUp").AddComponent<PickUpItem>();
		Vector3 at = RaceScene.TrackPoint(0.02f);
		item.transform.position = at;
		RaceManager race = StartRaceWithPowerUps(2);
		race.GetLogicPlayer(0).gameObject.SendMessage("OnTriggerEnter", item.collider);
		// Five frames in, the pick-up is still in the middle of being picked.
		RunFrames(5);
		Assert.True(item.IsBeingPickedUp);

		// As the tutorial's power-up lesson does each time it starts.
		race.PickUpManager.RespawnPickUps();
		Assert.Equal(Vector3.one, item.transform.localScale);
		Assert.Equal(at, item.transform.position);
	}

	[Fact]
	public void SpillsMakeTheWheelsOfOtherCarsSlipperyOrGlued()
	{
		RaceManager race = StartRaceWithPowerUps(2);
		LogicPlayer user = race.GetLogicPlayer(0);
		Car other = race.GetLogicPlayer(1).CarComponent;
		Collider userBody = RaceScene.Body(user);
		Collider otherBody = RaceScene.Body(race.GetLogicPlayer(1));

		Fire(user, PowerUpType.OilSpill);
		GameObject oil = ((OilSpill)Object.FindObjectOfType(typeof(OilSpill))).gameObject;
		// The car that dropped the spill is not affected by it.
		oil.SendMessage("OnTriggerEnter", userBody);
		Assert.False(user.CarComponent.slipperyWheels);
		oil.SendMessage("OnTriggerEnter", otherBody);
		Assert.True(other.slipperyWheels);

		Fire(user, PowerUpType.GlueSpill);
		GameObject glue = ((GlueSpill)Object.FindObjectOfType(typeof(GlueSpill))).gameObject;
		glue.SendMessage("OnTriggerEnter", userBody);
		Assert.False(user.CarComponent.glued);
		glue.SendMessage("OnTriggerEnter", otherBody);
		Assert.True(other.glued);
	}

	[Fact]
	public void MineBlastsTheCarsNearItWhenAnotherCarTouchesIt()
	{
		RaceManager race = StartRaceWithPowerUps(3);
		LogicPlayer user = race.GetLogicPlayer(0);
		LogicPlayer near = race.GetLogicPlayer(1);
		LogicPlayer far = race.GetLogicPlayer(2);
		Fire(user, PowerUpType.Mine);
		GameObject mine = ((Mine)Object.FindObjectOfType(typeof(Mine))).gameObject;
		// near is 3 m from the mine, and far and the user are each 20 m away on different axes.
		near.transform.position = mine.transform.position + new Vector3(3.0f, 0.0f, 0.0f);
		far.transform.position = mine.transform.position + new Vector3(20.0f, 0.0f, 0.0f);
		user.transform.position = mine.transform.position + new Vector3(0.0f, 0.0f, 20.0f);

		// The owner touching its own mine does not set it off.
		mine.SendMessage("OnTriggerEnter", RaceScene.Body(user));
		Assert.False(user.CarComponent.slipperyWheels);
		mine.SendMessage("OnTriggerEnter", RaceScene.Body(near));
		RunFrames(2);
		// The blast reaches the car 3 m away, making it slippery and spinning it, but not the cars
		// 20 m away.
		Assert.True(near.CarComponent.slipperyWheels);
		Assert.True(near.rigidbody.angularVelocity.magnitude > 0.0f);
		Assert.False(far.CarComponent.slipperyWheels);
		Assert.Equal(0.0f, far.rigidbody.angularVelocity.magnitude);
		Assert.False(user.CarComponent.slipperyWheels);
	}

	[Fact]
	public void TrapFlipsTheCarThatSpringsIt()
	{
		RaceManager race = StartRaceWithPowerUps(2);
		LogicPlayer user = race.GetLogicPlayer(0);
		LogicPlayer other = race.GetLogicPlayer(1);
		Fire(user, PowerUpType.Trap);
		GameObject trap = ((SpringTrap)Object.FindObjectOfType(typeof(SpringTrap))).gameObject;

		trap.SendMessage("OnTriggerEnter", RaceScene.Body(user));
		trap.SendMessage("OnTriggerEnter", RaceScene.Body(other));
		RunFrames(2);
		Assert.Equal(0.0f, user.rigidbody.angularVelocity.magnitude);
		// Nose over tail: a spin about the axis to the car's left.
		Assert.True(Vector3.Dot(other.rigidbody.angularVelocity.normalized, -other.transform.right) > 0.99f);
	}

	[Fact]
	public void MissileIsAimedAtTheCarOnePlaceAheadAndHitsIt()
	{
		RaceManager race = StartRaceWithPowerUps(3);
		LogicPlayer user = race.GetLogicPlayer(0);
		LogicPlayer ahead = race.GetLogicPlayer(1);
		LogicPlayer leader = race.GetLogicPlayer(2);
		// The cars are spaced along the track, so the user is last, ahead is one place in front
		// and leader is first.
		RaceScene.PlaceCar(user, 0.02f);
		RaceScene.PlaceCar(ahead, 0.05f);
		RaceScene.PlaceCar(leader, 0.08f);
		RunFrames(5);
		user.PowerUpMgr.ForceAcquirePowerUp(PowerUpType.Missile);
		RunFrames(1);
		// The target is the car directly ahead, not the leader.
		Assert.Same(ahead, ((MissilePowerUp)user.PowerUpMgr.CurrentPowerUp).CurrentTarget);

		Fire(user, PowerUpType.Missile);
		Missile missile = (Missile)Object.FindObjectOfType(typeof(Missile));
		Assert.Same(ahead.CarComponent, missile.target);
		RunSeconds(0.5f);
		// Half a second after launch the missile is within 5 m of its target.
		Assert.True(Vector3.Distance(missile.transform.position, ahead.transform.position) < 5.0f);
		missile.gameObject.SendMessage("OnTriggerEnter", RaceScene.Body(ahead));
		Assert.True(ahead.CarComponent.slipperyWheels);
		Assert.False(leader.CarComponent.slipperyWheels);
	}

	[Fact]
	public void BoostFillFillsTheBoostBar()
	{
		LogicPlayer user = StartRaceWithPowerUps(2).GetLogicPlayer(0);
		user.CarComponent.BoostBar = 0.2f;
		Fire(user, PowerUpType.BoostFill);
		Assert.Equal(1.0f, user.CarComponent.BoostBar);
	}

	[Fact]
	public void AIPlayerFiresAnAttackPowerUpAsItsChancesSay()
	{
		LogicPlayer ai = StartRaceWithPowerUps(2).GetLogicPlayer(1);
		AIPlayer.SkillBasedParams skill = ai.GetComponent<AIPlayer>().skillParams;
		// Chances of 1.0 at both skill levels make the AI fire as soon as it decides, which it
		// does within 1.1 s.
		skill.chancesTriggerAttackPowerUpSkill0 = 1.0f;
		skill.chancesTriggerAttackPowerUpSkill1 = 1.0f;
		ai.PowerUpMgr.ForceAcquirePowerUp(PowerUpType.Mine);

		RunSeconds(1.1f);
		Assert.Equal(PowerUpType.Invalid, ai.CurrentPowerUpType);
		// The dropped mine's Owner is the AI's car.
		Assert.Same(ai.CarComponent, ((Mine)Object.FindObjectOfType(typeof(Mine))).Owner);
	}

	[Fact]
	public void HumanCarCollectsCoinsInACareerRaceButNotInItsReplay()
	{
		GameSetupInfo info = GameSetupInfo.Instance;
		info.GenerateDefaultSetupInfo();
		// Fills the race info from the first career event, so coins count toward the results and
		// the user's stats.
		info.FillRaceInfo(GameDatabase.Instance.Career[0, 0]);
		GameObject coinObj = new GameObject("Coin");
		new GameObject("CoinMesh").AddComponent<MeshRenderer>().transform.parent = coinObj.transform;
		coinObj.AddComponent<Coin>();
		CoinManager coins = new GameObject("CoinManager").AddComponent<CoinManager>();
		coins.timeToRespawnCoins = 1.0f;
		RaceManager race = RaceScene.Build();
		RaceScene.StartRace(race);
		Collider human = RaceScene.Body(race.GetLogicPlayer(0));
		Collider ai = RaceScene.Body(race.GetLogicPlayer(1));

		coinObj.SendMessage("OnTriggerEnter", ai);
		// The AI touch counts nothing, and the human's second touch finds the coin already taken,
		// so exactly one coin is counted.
		coinObj.SendMessage("OnTriggerEnter", human);
		coinObj.SendMessage("OnTriggerEnter", human);
		Assert.Equal(1, info.Results.NumCoinsCollected);
		Assert.Equal(1, info.User.Stats.coinsCollected);

		// The race's replay loops under the results screen with the cars in replay.
		race.GetLogicPlayer(0).PrepareForReplay();
		// 1.5 s exceeds the 1 s respawn time, so the coin is back. The car in replay still does
		// not collect it.
		RunSeconds(1.5f);
		coinObj.SendMessage("OnTriggerEnter", human);
		Assert.Equal(1, info.Results.NumCoinsCollected);
		Assert.Equal(1, info.User.Stats.coinsCollected);
	}

	[Fact]
	public void Ball8ExplodesAtTheEndOfItsLifeAndLastsUntilItsSoundIsOver()
	{
		// A thrown 8-ball, as its prefab holds it.
		GameObject ballObj = new GameObject("Ball8");
		ballObj.AddComponent<Rigidbody>();
		ballObj.AddComponent<MeshRenderer>();
		ballObj.AddComponent<SphereCollider>();
		Ball8 ball = ballObj.AddComponent<Ball8>();
		// A 1 s lifetime, so after 1.1 s the ball has exploded: its sound plays and its mesh is
		// hidden.
		ball.maxLifetime = 1.0f;
		ball.explosionSound = new AudioClip();

		RunSeconds(1.1f);
		Assert.True(ball.audio.isPlaying);
		Assert.False(ballObj.GetComponent<MeshRenderer>().enabled);

		// The object still exists 0.2 s before timeToDestroyAfterExplosion and is gone 0.1 s
		// after. Unity's == reports a destroyed object as null.
		RunSeconds(ball.timeToDestroyAfterExplosion - 0.2f);
		Assert.True(ballObj != null);
		RunSeconds(0.3f);
		Assert.True(ballObj == null);
	}
}
