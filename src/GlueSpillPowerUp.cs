/*
 * Single-use power-up that drops a glue spill, loaded from PowerUps/GlueSpill, on the ground under
 * a given point. The spill lies flat on that ground and faces the player's heading. The
 * constructor finds the race manager, loads the resource and clears the used flag. Triggering
 * spawns the spill, makes the player's car its owner and marks the power-up used.
 */
using UnityEngine;

public class GlueSpillPowerUp : IPowerUp {
	public const float DistanceBehindToDropSpill = 7.0f;
	
	private bool used;
	private Object glueSpillObject;
	
	private RaceManager raceManager;
	
	public GlueSpillPowerUp() {
		raceManager = Object.FindObjectOfType(typeof(RaceManager)) as RaceManager;
		CreateGlueSpillObject();
		Reset();
	}
	
	public PowerUpType Type {
		get { return PowerUpType.GlueSpill; }
	}
	
	public bool Used {
		get { return used; }
	}
	
	public void Reset() {
		used = false;
	}
	
	public bool TriggerPowerUp(LogicPlayer player) {
		// Once used, this reports success without spawning another spill.
		if (used) return true;
		
		return ForceTriggerPowerUp(player, player.transform.position, null);
	}
	
	public bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target) {
	    // Starts 0.1 units above the given point with a straight-up normal, and FindGroundPos may
	    // replace both by reference. If it fails, the spill is still placed after the warning.
	    Vector3 groundPos = position + new Vector3(0, 0.1f, 0);
		Vector3 n = new Vector3(0,1,0);
	    bool found = BasePowerUpObject.FindGroundPos(ref groundPos, ref n);
	    if (!found) {
	        Debug.LogWarning("Trying to place power-up but couldn't find a suitable point for it!");
	    }
	    
	    //we want the gluespill to be parallel to the ground
	    Vector3 right = Vector3.Cross(player.transform.forward, n);
	    // The two cross products remove the part of the heading that lies along the normal,
	    // leaving a forward on the ground plane. LookRotation then aligns the spill's up axis with
	    // the normal.
	    Vector3 projectedForward = Vector3.Cross(n, right).normalized;
	
	    Quaternion rotation = Quaternion.LookRotation(projectedForward, n);
	    GameObject glueObj = Object.Instantiate(glueSpillObject, groundPos, rotation) as GameObject;
	    
	    GlueSpill glueSpill = glueObj.GetComponent<GlueSpill>();
	    
	    if (glueSpill != null) {
	        // The owner is recorded so that GlueSpill skips the car that dropped it.
	        glueSpill.Owner = player.GetComponent<Car>();
	    }
	    
	    if (player.IsLocalPlayer && raceManager != null) {
	    	raceManager.FocusPowerUp(glueSpill);
	    }
	
		used = true;
		
		return true;
	}
	
	void CreateGlueSpillObject() {	
		glueSpillObject = Resources.Load("PowerUps/GlueSpill");
	}
	
	public void Update() {}	
}
