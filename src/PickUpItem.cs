/*
 * Drives one track pick-up through three phases. While available, it spins with its collider on.
 * While being picked, its geometry shrinks and flies toward the collecting player over
 * pickUpAnimTime, then goes back to the manager's pool. It then stays hidden until the manager's
 * hide time runs out. PickUpManager must assign manager first, and supplies the random power-up
 * choice, pooled geometry and the respawn notification. On an online client the item doesn't
 * respawn itself; only Reset brings it back.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PickUpItem : MonoBehaviour {
	public float rotationSpeedDegsPerSec = 90;
	public float pickUpAnimTime = 0.25f;
    public Vector3 playerOffsetToGoTo = new Vector3(0, 1, 0);
	
	private bool available = true;
	private Vector3 origLocalPos = new Vector3(0, 0, 0);
	private Vector3 origLocalScale = new Vector3(1, 1, 1);

    internal PickUpManager manager;
    private GameObject geometry;
    private PowerUpType powerUp;
    private bool beingPicked;
    private float hiddenTimer;
    private float animTimer;
    private LogicPlayer pickUpPlayer;
    private TimedFloatInterpolator scaleInterpolator = new TimedFloatInterpolator(InterpolationType.Quadratic);
    private TimedFloatInterpolator posInterpolator = new TimedFloatInterpolator(InterpolationType.Linear);
	
	public bool Available {
		get { return available; }
	}
	
	public bool IsBeingPickedUp {
		get { return beingPicked; }
	}

    public PowerUpType PowerUp {
        get { return powerUp; }
    }
	
	// Use this for initialization
	void Start () {
		// These values are stored so the pick-up animation, which moves and shrinks the transform,
		// can be undone afterwards.
		this.origLocalPos = this.transform.localPosition;
		this.origLocalScale = this.transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		if(available) {
			// In the available state, we need to rotate the object slowly 
			this.transform.localEulerAngles = 
				this.transform.localEulerAngles + new Vector3(0, this.rotationSpeedDegsPerSec*Time.deltaTime, 0);

		} else {
            float dt = Time.deltaTime;

			// This object is being picked
			if(beingPicked) {
				animTimer += dt;

				// Check if the animation has finished
                if (animTimer >= pickUpAnimTime || pickUpPlayer == null) {
					beingPicked = false;
					this.transform.localPosition = this.origLocalPos;
					this.transform.localScale = this.origLocalScale;
					this.pickUpPlayer = null;

                    manager.DestroyPickUpObject(geometry);
                    geometry = null;
                } else {
                    float scale = scaleInterpolator.Update(dt);
                    float pos = posInterpolator.Update(dt);

                    this.transform.localScale = scale * this.origLocalScale;
                    // Lerping from the current position each frame, by a fraction that rises from
                    // 0 to 1, makes the item follow a moving player rather than a fixed path.
                    this.transform.position = Vector3.Lerp(this.transform.position,
                        this.pickUpPlayer.transform.position + this.playerOffsetToGoTo, pos);
				}
			}

			// The hide countdown also runs during the pick-up animation, so the total hidden time
			// includes pickUpAnimTime.
			hiddenTimer -= dt;

			// Only the lobby owner or an offline game respawns here. On an online client,
			// hiddenTimer keeps falling, and respawn comes from Reset, for example through
			// PickUpManager.ForceRespawnPickUp.
			if(hiddenTimer <= 0 && !manager.IsOnlineClient) {
				this.manager.SelectNewPowerUpForPickUp(this);
				available = true;
				hiddenTimer = 0;
				this.collider.enabled = true;
				
				CreatePickUpObject();
				this.manager.PickUpHasBeenRespawned(this);
			}
		}
	}
	
    void OnDrawGizmos() {
        Vector3 size = new Vector3(2, 2, 2);
        BoxCollider boxCollider = this.collider as BoxCollider;
        if (boxCollider != null) {
            size = boxCollider.size;
        }

        Gizmos.color = new Color(0.8f, 0.4f, 0.75f);
        Gizmos.DrawCube(this.transform.position, size);
    }


    /// <summary>
    /// Keeps the current geometry when it already shows the requested type. Otherwise the geometry
    /// goes back to the pool and a matching one is fetched.
    /// </summary>
    public void SetPowerUp(PowerUpType powerUpType) {
        this.powerUp = powerUpType;

        if (geometry != null) {
            PickUpGeomObject geomObj = geometry.GetComponent<PickUpGeomObject>();
            if (geomObj.powerUpType != powerUp) {
                // Need to update the geometry due to new power-up
                // type
                manager.DestroyPickUpObject(geometry);
                geometry = null;
            }
        }

        if (geometry == null) {
            CreatePickUpObject();
        }
    }

	
	/// <summary>
	/// Called when a player collects the item. It disables the collider so the item can't be
	/// collected twice, starts the hide countdown and the shrink (1 to 0) and move (0 to 1)
	/// interpolators, and turns off the geometry effects.
	/// </summary>
	public void PickUpAcquired(LogicPlayer player) {
		this.available = false;
		this.hiddenTimer = manager.timeToHidePickUpAfterPicking;
		this.collider.enabled = false;
		this.beingPicked = true;
		this.animTimer = 0;
		this.pickUpPlayer = player;

        this.scaleInterpolator.Init(1, 0, this.pickUpAnimTime);
        this.posInterpolator.Init(0, 1, this.pickUpAnimTime);

        PickUpGeomObject geomObj = this.geometry.GetComponent<PickUpGeomObject>();
        geomObj.ShowEffects(false);
	}
	
	/// <summary>
	/// Returns the item to the available state. The transform is restored only if the pick-up
	/// animation was cut short. SetPowerUp with the unchanged type recreates geometry that was
	/// released after a completed animation.
	/// </summary>
	public void Reset() {
		this.available = true;
		this.hiddenTimer = 0.0f;
		if (this.beingPicked) {
			this.transform.localPosition = this.origLocalPos;
			this.transform.localScale = this.origLocalScale;
			this.pickUpPlayer = null;
		}
		this.beingPicked = false;
		this.animTimer = 0.0f;
		this.collider.enabled = true;

        SetPowerUp(this.powerUp);
	}

    /// <summary>
    /// Any existing geometry is released first, so the item never holds two. The new one is
    /// parented with an identity local transform and has its effects switched on.
    /// </summary>
    private void CreatePickUpObject() {
        if (geometry != null) {
            manager.DestroyPickUpObject(geometry);
        }

        geometry = manager.CreatePickUpObject(powerUp);
        geometry.transform.parent = this.transform;
        geometry.transform.localPosition = new Vector3(0, 0, 0);
        geometry.transform.localRotation = Quaternion.identity;
        geometry.transform.localScale = new Vector3(1, 1, 1);

        PickUpGeomObject geomObj = geometry.GetComponent<PickUpGeomObject>();
        geomObj.ShowEffects(true);
    }
}
