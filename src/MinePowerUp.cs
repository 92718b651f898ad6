/*
 * Single-use power-up that drops a mine, loaded from PowerUps/Mine, on the ground under a given
 * point. The mine lies flat on the surface and faces the player's heading. The constructor finds
 * the race manager, loads the resource and clears the used flag. Triggering spawns the mine, makes
 * the player's car its owner, focuses it for local players and marks the power-up used.
 */
using UnityEngine;

public class MinePowerUp : IPowerUp {
	public const float DistanceBehindToDropMine = 5.0f;
	
	private bool used;
	private Object mineObject;
	
	private RaceManager raceManager;
	
	public MinePowerUp() {
		raceManager = Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;
		CreateMineObject();
		Reset();
	}
	
	public PowerUpType Type {
		get { return PowerUpType.Mine; }
	}
	
	public bool Used {
		get { return used; }
	}
	
	public void Reset() {
		used = false;
	}
	
	public bool TriggerPowerUp(LogicPlayer player) {
		// Once used, this reports success and drops nothing.
		if (used) return true;
		
		return ForceTriggerPowerUp(player, player.transform.position, null);
	}
	
	public bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target) {
	    Vector3 groundPos = position + new Vector3(0, 0.1f, 0);
		Vector3 n = new Vector3(0,1,0);
	    // Starts 0.1 units above the point with an upward normal, and FindGroundPos may adjust
	    // both. If no ground is found, the mine is still placed after the warning.
	    bool found = BasePowerUpObject.FindGroundPos(ref groundPos, ref n);
	    if (!found) {
	        Debug.LogWarning("Trying to place power-up but couldn't find a suitable point for it!");
	    }
	    
	    //we want the mine to be parallel to the ground
	    Vector3 right = Vector3.Cross(player.transform.forward, n);
	    // Crossing the heading with the normal and back again yields a forward lying on the ground
	    // plane, which LookRotation pairs with the normal as up.
	    Vector3 projectedForward = Vector3.Cross(n, right).normalized;
	    
	    Quaternion rotation = Quaternion.LookRotation(projectedForward, n);
	    
	    GameObject mineObj = Object.Instantiate(mineObject, groundPos, rotation) as GameObject;
	    
	    Mine mine = mineObj.GetComponent<Mine>();
	    // The owner is set without a null check, so this relies on the loaded prefab carrying a
	    // Mine component.
	    DebugUtils.Assert(mine != null, "Error! The mine archetype doesn't have a Mine component!");
	    mine.Owner = player.GetComponent<Car>();
	    
	    if (player.IsLocalPlayer && raceManager != null) {
	    	raceManager.FocusPowerUp(mine);
	    }
	    
		used = true;
		
		return true;
	}
	
	void CreateMineObject() {
		mineObject = Resources.Load("PowerUps/Mine");
	}
	
	public void Update() {}
}
