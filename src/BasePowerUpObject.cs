/*
 * Base for power-up objects placed on the track. It holds the car that owns the object and
 * requires each subclass to report its power-up type. It also offers a static probe that snaps a
 * position onto the Ground layer.
 */
using UnityEngine;
using System;

// Based class for power-up "objects" used in the racetrack
public abstract class BasePowerUpObject : MonoBehaviour {
    protected const float ExtraHeightForGroundCheck = 0.5f;
    protected const float MaxDistForGroundCheck = 100f;
    protected const float ExtraHeightFromGround = 0.1f;

    protected Car owner;
	
	public static int LayerMaskGroundRaycast
	{
		get
		{
			int groundLayer = 1 << LayerMask.NameToLayer("Ground");
			return groundLayer;
		}
	}
	


    public Car Owner {
        get { return owner; }
        internal set { owner = value; }
    }

    public abstract PowerUpType Type { get; }

    /// <summary>
    /// Casts straight down from 0.5 above pos for up to 100 units. On a hit, pos becomes 0.1 above
    /// the hit point and normal is set; on a miss, both stay unchanged and false is returned.
    /// </summary>
    public static bool FindGroundPos(ref Vector3 pos, ref Vector3 normal) 
	{		
        Vector3 originPos = new Vector3(pos.x, pos.y + ExtraHeightForGroundCheck, pos.z);
        Ray ray = new Ray(originPos, new Vector3(0, -1, 0));
        RaycastHit info;
        bool result = Physics.Raycast(ray, out info, MaxDistForGroundCheck, LayerMaskGroundRaycast);
		
		if (result) {
            pos = info.point + new Vector3(0, ExtraHeightFromGround, 0);
            normal = info.normal;
        }

        return result;
    }
}
