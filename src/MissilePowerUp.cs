/*
 * Single-use missile power-up bound to one owner. While unused, Update picks as target the player
 * ranked just ahead of the owner, if that player is within MaxDistanceToShowCrosshair, and for
 * human owners shows a crosshair between that target and the active camera. Triggering spawns the
 * missile from PowerUps/Missile ahead of the player, hands it the target's car and the owner, and
 * hides the crosshair. The crosshair is instantiated once, in the constructor, and reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissilePowerUp : IPowerUp {
	public const float MissileInitialDistanceForward = 4.0f;
	public const float MaxDistanceToShowCrosshair = 100.0f;
	public const float CrosshairDist = 3.0f;
	public const float CrosshairHeight = 1.25f;
	
	bool used;
	
	LogicPlayer owner;
	Object missileObject;
	/// <summary>
	/// The one crosshair instance, created in CreateMissileObject and shown or hidden in each
	/// Update.
	/// </summary>
	GameObject crosshairObject;
	
	LogicPlayer currentTarget;
	
	RaceManager raceMgr;
	CameraManager cameraMgr;
	
	public MissilePowerUp(LogicPlayer owner) {
		this.owner = owner;
		raceMgr = Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;
		cameraMgr = Object.FindObjectOfType(typeof(CameraManager)) as CameraManager;
		CreateMissileObject();
		Reset();
	}
	
	public PowerUpType Type {
		get { return PowerUpType.Missile; }
	}
	
	public bool Used {
		get { return used; }
	}
	
	public LogicPlayer CurrentTarget {
		get { return currentTarget; }
	}
	
	public void Reset() {
		used = false;
	}
	
	public bool TriggerPowerUp(LogicPlayer player) {
		if (used) return true;
		
		// Fires at whatever target the last Update chose. When that is null, the missile flies
		// straight.
		return ForceTriggerPowerUp(player, player.transform.position, currentTarget);
	}
	
	public bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target) {
		Vector3 forward = player.transform.forward;
		// The spawn point is 4 units ahead of and 2 units above the player, with the player's
		// rotation.
		Vector3 pos = player.transform.position + MissilePowerUp.MissileInitialDistanceForward*forward + new Vector3(0.0f, 2.0f, 0.0f);
		
		GameObject missileObj = Object.Instantiate(missileObject, pos, player.transform.rotation) as GameObject;
		
		Missile missile = missileObj.GetComponent<Missile>();
		DebugUtils.Assert(missile != null, "Error! The missile archetype doesn't have a missile component!");
		missile.target = target != null ? target.GetComponent<Car>() : null;
		missile.Owner = player.GetComponent<Car>();
		
		used = true;
		crosshairObject.SetActive(false);
		
		return true;
	}
	
	public void Update() {
		// After firing, or without a race manager, the target and crosshair are left as they are.
		if (used || raceMgr == null) {
			return;
		}
		
		List<LogicPlayer> playersSorted = raceMgr.PlayersSortedByPos;
		int ownerPos = -1;
		// Finds the owner's index in the position-sorted list, leaving -1 if the owner is not in
		// it.
		for (int i=0; i < playersSorted.Count; ++i) {
			if (playersSorted[i] == owner) {
			 	ownerPos = i;
				break;
			}
		}
		
		currentTarget = null;
		
		// An index of 0 or -1 leaves no target. Otherwise the player at the previous index is the
		// candidate, kept only if it is closer than 100 units.
		if (ownerPos > 0) {
			LogicPlayer target = playersSorted[ownerPos-1];
			Vector3 targetPos = target.transform.position;
			Vector3 ownerWorldPos = owner.transform.position;
			
			if (Vector3.Distance(targetPos, ownerWorldPos) < MaxDistanceToShowCrosshair) {
				currentTarget = target;
			}
		}
		
		// AI owners still get a target, which TriggerPowerUp uses, but the crosshair is never
		// shown for them.
		if (currentTarget != null && !owner.IsAIPlayer) {
			crosshairObject.SetActive(true);
			PlaceCrosshair();
		}
		else {
			crosshairObject.SetActive(false);
		}
	}
	
	void CreateMissileObject() {
		missileObject = Resources.Load("PowerUps/Missile");
		
		Object crosshairObj = Resources.Load("PowerUps/Crosshair");
		// Instantiated once per power-up and linked to the owner through AnimatedCrosshair before
		// being hidden.
		crosshairObject = Object.Instantiate(crosshairObj) as GameObject;
		crosshairObject.SetActive(false);
		
		AnimatedCrosshair crosshair = crosshairObject.GetComponent<AnimatedCrosshair>();
		crosshair.Player = owner;
	}
	
	void PlaceCrosshair() {
		if (currentTarget == null) {
			return;
		}
		
		Vector3 position = currentTarget.transform.position + new Vector3(0.0f, CrosshairHeight, 0.0f);
		// Falls back to the world origin when no camera is active.
		Vector3 camPos = cameraMgr.ActiveCamera != null ? cameraMgr.ActiveCamera.transform.position : new Vector3(0.0f, 0.0f, 0.0f);
		Vector3 diff = camPos - position;
		diff.Normalize();
		
		// Places the crosshair CrosshairDist units from the point above the target, toward the
		// camera. For example, a target at the origin with the camera at (0, 1.25, 10) puts it at
		// (0, 1.25, 3), and it is then turned to face the camera.
		Vector3 crosshairPos = position + CrosshairDist*diff;
		crosshairObject.transform.position = crosshairPos;
		crosshairObject.transform.LookAt(camPos);
	}
}
