/*
 * Single-use power-up that drops an oil slick, loaded from PowerUps/OilSpill, on the ground under
 * a given point. The slick lies flat on the surface and faces the player's heading. The
 * constructor finds the race manager, loads the resource and clears the used flag. Triggering
 * spawns the slick, assigns the player's car as its owner, focuses it for local players and marks
 * the power-up used.
 */
using UnityEngine;

public class OilSpillPowerUp : IPowerUp {
	public const float DistanceBehindToDropOil = 7.0f;
	
	private bool used;
	
	private Object oilSpillObject;
	
	private RaceManager raceManager;
	
	public OilSpillPowerUp() {
		raceManager = Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;
		CreateOilSpillObject();
		Reset();
	}
	
	public PowerUpType Type {
		get { return PowerUpType.OilSpill; }
	}
	
	public bool Used {
		get { return used; }
	}
	
	public void Reset() {
		used = false;
	}
	
	public bool TriggerPowerUp(LogicPlayer player) {
		// Once used, this reports success without dropping another slick.
		if (used) return true;
		
		return ForceTriggerPowerUp(player, player.transform.position, null);
	}
	
	public bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target) {
	    // Starts 0.1 units above the point with an upward normal, and FindGroundPos may replace
	    // both by reference. On failure, the slick is still spawned after the warning.
	    Vector3 groundPos = position + new Vector3(0, 0.1f, 0);
		Vector3 n = new Vector3(0,1,0);
	    bool found = BasePowerUpObject.FindGroundPos(ref groundPos, ref n);
	    if (!found) {
	        Debug.LogWarning("Trying to place power-up but couldn't find a suitable point for it!");
	    }
	    
	    //we want the oilspill to be parallel to the ground
	    Vector3 right = Vector3.Cross(player.transform.forward, n);
	    // The double cross product projects the heading onto the ground plane. LookRotation then
	    // sets the slick's up axis to the surface normal.
	    Vector3 projectedForward = Vector3.Cross(n, right).normalized;
	
	    Quaternion rotation = Quaternion.LookRotation(projectedForward, n);
	    GameObject oilObj = Object.Instantiate(oilSpillObject, groundPos, rotation) as GameObject;
	    
	    OilSpill oilSpill = oilObj.GetComponent<OilSpill>();
	    
	    if (oilSpill != null) {
	        // Recording the owner lets OilSpill leave the dropping car unaffected.
	        oilSpill.Owner = player.GetComponent<Car>();
	    }
	    
	    if (player.IsLocalPlayer && raceManager != null) {
	    	raceManager.FocusPowerUp(oilSpill);
	    }
	
		used = true;
		
		return true;
	}
	
	void CreateOilSpillObject() {	
		oilSpillObject = Resources.Load("PowerUps/OilSpill");
	}
	
	public void Update() {}	
}
