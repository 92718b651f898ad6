/*
 * Owns every pick-up item on the track and wires each item back to itself. It picks each item's
 * power-up by a weighted random draw from a seeded generator. It hands out and takes back pooled
 * geometry per power-up type, and announces respawns through the PickUpRespawned event. Awake
 * builds the chance, color and pool tables; Start or PrepareForTestDrive then call PrepareForRace
 * to seed the generator and give every item a first power-up. All three tables are indexed by the
 * integer value of PowerUpType, so their order must match the enum.
 */
using UnityEngine;
using System;

// This class manages the spawning and removal of power-ups in the track.
public class PickUpManager : MonoBehaviour {
    public const int DefaultPickUpPoolSize = 8;
    public const int DefaultPickUpPoolInitialSize = 3;

	// How many chances to appear the corresponding power-up will have
	// For example, a power-up with 2 chances will appear twice as often as a power-up of 1 chance
	public int boostFillChances = 1;
	public int oilSpillChances = 1;
    public int glueSpillChances = 1;
	public int mineChances = 1;
	public int trapChances = 1;
    public int missileChances = 1;
    public int ball8Chances = 1;

	// Time to hide the power-up after it has been picked
	public float timeToHidePickUpAfterPicking = 5.0f;

    // Geometry prefabs for the differnet power-ups
    public GameObject boostFillPowerUpPrefab;
    public GameObject oilSpillPowerUpPrefab;
    public GameObject glueSpillPowerUpPrefab;
    public GameObject minePowerUpPrefab;
    public GameObject trapPowerUpPrefab;
    public GameObject missilePowerUpPrefab;
    public GameObject ball8PowerUpPrefab;

    // Materials for geometry in the track
    public Material opaqueGeometryMat;
    public Material transparentGeometryMat;

    // Colors for the different power-ups
    public Color boostColor = new Color(1, 1, 1, 0.5f);
    public Color oilSpillColor = new Color(1, 1, 1, 0.5f);
    public Color glueSpillColor = new Color(1, 1, 1, 0.5f);
    public Color mineColor = new Color(1, 1, 1, 0.5f);
    public Color trapColor = new Color(1, 1, 1, 0.5f);
    public Color missileColor = new Color(1, 1, 1, 0.5f);
    public Color ball8Color = new Color(1, 1, 1, 0.5f);


    private RaceManager raceManager;

    // Random number generator to select which
	// new power-up to show in a pick-up 
	private int[] pickUpChances;
	/// <summary>
	/// This is the sum of all entries of pickUpChances, and it is the exclusive upper bound of each
	/// random draw.
	/// </summary>
	private int totalChances = 0;
	private System.Random random;
	/// <summary>
	/// Taken from Time.renderedFrameCount in Awake. It is exposed so PrepareForRace can be called
	/// again with it to repeat the same sequence of draws, provided the same calls happen in the
	/// same order.
	/// </summary>
	private int initialRandomSeed;

    // All the pick-up items in the track
	private PickUpItem[] pickUps;

    // All the pick-up geometries in the track
    private PickUpGeometry[] pickUpGeom;

    // Object pools for pick-up objects
    private GameObjectPool[] pickUpPools;

    internal Color[] powerUpColors;

    public event PickUpManagerDelegate PickUpRespawned;
		
	public int InitialRandomSeed {
		get { return initialRandomSeed; }
	}

    internal RaceManager RaceManaget {
        get { return raceManager; }
    }

    /// <summary>
    /// True only in an online game where this machine isn't the lobby owner. Such clients don't
    /// respawn pick-ups on their own.
    /// </summary>
    public bool IsOnlineClient {
        get {
            return (GameSetupInfo.Instance.GameType == GameType.Online &&
                     !raceManager.IsLobbyOwner);
        }
    }

    public int NumPickUps {
        get { return pickUps.Length; }
    }
	
	// Use this for initialization
	void Awake () {
		// Look for game objects
        this.raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		// Collects every active PickUpItem in the scene and gives each a reference to this
		// manager, which the items need before their first Update.
		UnityEngine.Object[] objs = FindObjectsOfType(typeof(PickUpItem));
		this.pickUps = new PickUpItem[objs.Length];
		for(int i=0; i<pickUps.Length; ++i) {
			pickUps[i] = objs[i] as PickUpItem;
            pickUps[i].manager = this;
        }
		
		// Store the different random chances, and the total amount of chances
		this.pickUpChances = new int[7];
		this.pickUpChances[0] = this.boostFillChances;
		this.pickUpChances[1] = this.oilSpillChances;
        this.pickUpChances[2] = this.glueSpillChances;
        this.pickUpChances[3] = this.mineChances;
        this.pickUpChances[4] = this.trapChances;
        this.pickUpChances[5] = this.missileChances;
        this.pickUpChances[6] = this.ball8Chances;
		for(int i=0; i < pickUpChances.Length; ++i) {
			this.totalChances += pickUpChances[i];
		}

        this.powerUpColors = new Color[7];
        this.powerUpColors[0] = this.boostColor;
        this.powerUpColors[1] = this.oilSpillColor;
        this.powerUpColors[2] = this.glueSpillColor;
        this.powerUpColors[3] = this.mineColor;
        this.powerUpColors[4] = this.trapColor;
        this.powerUpColors[5] = this.missileColor;
        this.powerUpColors[6] = this.ball8Color;

        // Prepare object pools
        this.pickUpPools = new GameObjectPool[7];
        pickUpPools[0] = new GameObjectPool(this.boostFillPowerUpPrefab,
                                            DefaultPickUpPoolSize,
                                            DefaultPickUpPoolInitialSize);

        pickUpPools[1] = new GameObjectPool(this.oilSpillPowerUpPrefab,
                                    DefaultPickUpPoolSize,
                                    DefaultPickUpPoolInitialSize);

        pickUpPools[2] = new GameObjectPool(this.glueSpillPowerUpPrefab,
                                    DefaultPickUpPoolSize,
                                    DefaultPickUpPoolInitialSize);

        pickUpPools[3] = new GameObjectPool(this.minePowerUpPrefab,
                                    DefaultPickUpPoolSize,
                                    DefaultPickUpPoolInitialSize);

        pickUpPools[4] = new GameObjectPool(this.trapPowerUpPrefab,
                                    DefaultPickUpPoolSize,
                                    DefaultPickUpPoolInitialSize);

        pickUpPools[5] = new GameObjectPool(this.missilePowerUpPrefab,
                                    DefaultPickUpPoolSize,
                                    DefaultPickUpPoolInitialSize);

        pickUpPools[6] = new GameObjectPool(this.ball8PowerUpPrefab,
                                    DefaultPickUpPoolSize,
                                    DefaultPickUpPoolInitialSize);

        this.initialRandomSeed = Time.renderedFrameCount;
    }

    void Start() {
        this.pickUpGeom = GetComponentsInChildren<PickUpGeometry>(true);

        PrepareForRace(this.initialRandomSeed); 
    }

    /// <summary>
    /// Rebuilds the item list from this object's children, inactive ones included, instead of from
    /// the whole scene, and reuses the seed taken in Awake.
    /// </summary>
    public void PrepareForTestDrive() {
        // Look for game objects
        PickUpItem[] items = GetComponentsInChildren<PickUpItem>(true);
        var pickUpList = new System.Collections.Generic.List<PickUpItem>(items.Length);
        for (int i = 0; i < items.Length; ++i) {
            items[i].manager = this;
            pickUpList.Add(items[i]);
        }
        this.pickUps = pickUpList.ToArray();

        PrepareForRace(this.initialRandomSeed);
    }

    /// <summary>
    /// A fresh System.Random with the same seed gives the same power-up to each item in the same
    /// order. Time trial, evade and time attack races then hide all pick-ups by deactivating this
    /// object.
    /// </summary>
    public void PrepareForRace(int seed) {
        this.random = new System.Random(seed);
		
		// Select a blind initial power-up for each pick-up
		for(int i=0; i < pickUps.Length; ++i) {
			SelectNewPowerUpForPickUp(pickUps[i]);
		}

        GameSetupInfo gsi = GameSetupInfo.Instance;

        if (gsi.RaceType == RaceType.TimeTrial ||
            gsi.RaceType == RaceType.Evade ||
            gsi.RaceType == RaceType.TimeAttack) {
            EnablePickUps(false);
        }
    }

    public void SelectNewPowerUpForPickUp(PickUpItem pickUp) {
        PowerUpType powerUp = SelectRandomPowerUp();
        pickUp.SetPowerUp(powerUp);
	}
	
	public void RespawnPickUps() {
		for(int i=0; i < pickUps.Length; ++i) {
			pickUps[i].Reset();
		}
	}

    /// <summary>
    /// Deactivating this GameObject stops its own updates and those of any pick-up items parented
    /// under it.
    /// </summary>
    public void EnablePickUps(bool enable) {
        this.gameObject.SetActive(enable);
    }

	/// <summary>
	/// This is a weighted draw. With all seven chances at 1, the total is 7; a draw of 3 passes
	/// running sums 1, 2 and 3 and stops at 4 on index 3. A draw of 6 never falls below a sum in
	/// the loop, so it keeps the last type. If totalChances is 0, Next returns 0, no sum exceeds
	/// it, and the last type is chosen too.
	/// </summary>
	private PowerUpType SelectRandomPowerUp() {
		int number = random.Next(totalChances);
		PowerUpType newPowerUp = (PowerUpType)(pickUpChances.Length - 1);

		int sumChances = 0;
		// The last entry never needs testing, because any draw not claimed by the earlier ranges
		// belongs to it.
		for(int i=0; i < pickUpChances.Length - 1; ++i) {	// The last power-up is the fallback
			sumChances += pickUpChances[i];
			if(number < sumChances) {
				newPowerUp = (PowerUpType)i;
				break;
			}
		}
		
		return newPowerUp;
	}

    /// <summary>
    /// Out-of-range indices are ignored. Reset runs first and may create geometry for the old type;
    /// SetPowerUp then swaps it if the type differs.
    /// </summary>
    public void ForceRespawnPickUp(int index, Vector3 position, PowerUpType type) {
        if (index < 0 || index >= pickUps.Length) {
            return;
        }

        pickUps[index].Reset();
        pickUps[index].transform.position = position;
        pickUps[index].SetPowerUp(type);
    }

    /// <summary>
    /// Linear search by reference; returns -1 when the item isn't managed here.
    /// </summary>
    public int GetPickUpIndex(PickUpItem pickUp) {
        for (int i = 0; i < pickUps.Length; ++i) {
            if (pickUps[i] == pickUp) {
                return i;
            }
        }
        return -1;
    }

    public PickUpItem GetPickUp(int index) {
        if (index < 0 || index >= pickUps.Length) {
            return null;
        }
        return pickUps[index];
    }

    /// <summary>
    /// The event is raised only when there is at least one subscriber.
    /// </summary>
    internal void PickUpHasBeenRespawned(PickUpItem pickUp) {
        if (this.PickUpRespawned != null) {
            this.PickUpRespawned(this, pickUp);
        }
    }

    /// <summary>
    /// Pops a geometry object from the pool matching the power-up type. PickUpItem then parents and
    /// positions it.
    /// </summary>
    internal GameObject CreatePickUpObject(PowerUpType powerUp) {
        int powerUpInt = (int)powerUp;

        GameObjectPool pool = pickUpPools[powerUpInt];
        GameObject obj = pool.Pop();
        return obj;
    }

    /// <summary>
    /// Geometry goes back to the pool named by its PickUpGeomObject type. Objects without that
    /// component, or with a type outside the pool range, are destroyed instead, and null is
    /// ignored.
    /// </summary>
    internal void DestroyPickUpObject(GameObject obj) {
        if (obj == null) {
            return;
        }

        int powerUpInt = -1;
        PickUpGeomObject geomObj = obj.GetComponent<PickUpGeomObject>();
        if (geomObj != null) {
            powerUpInt = (int)geomObj.powerUpType;
        }

        if (powerUpInt >= 0 && powerUpInt < pickUpPools.Length) {
            pickUpPools[powerUpInt].Push(obj);
        } else {
            Destroy(obj);
        }
    }
}
