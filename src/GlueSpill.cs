/*
 * Runs a glue puddle placed on the track. It grows from zero scale, holds full size, then shrinks,
 * and destroys itself once its life timer passes timeToDisappear. Any car other than the owner
 * whose collider enters the trigger gets glued wheels, and a metrics event and a received-power-up
 * count are recorded for it. Two helpers find the third-person camera that follows a given car,
 * and find or spawn a glue stain object under that camera.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class GlueSpill : BasePowerUpObject {
	
	public GameObject glueSpillSplashPrefab;
	
	/// <summary>
	/// Seconds since Start. Both the scale curve and self-destruction are driven from this value.
	/// </summary>
	float lifeTimer;
	CameraManager camManager;
	
	public Vector3 minDrag = new Vector3(1, 2.5f, 0.5f);
	public float dragCoefficient = 3.0f;
	public float timeToAffectPlayers = 2.5f;
	public float timeToDisappear = 10.0f;
	public float growTime = 0.5f;
	public float shrinkTime = 5.0f;
	public float distInFrontOfCameraForSplash = 7.0f;
	
	public override PowerUpType Type
	{
		get { return PowerUpType.GlueSpill; }
	}
	
	void Start() {
		lifeTimer = 0.0f;
		camManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
		// The puddle starts invisible at scale zero, and UpdateScale grows it over the following
		// frames.
		transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
	}

	void Update () {
		lifeTimer += Time.deltaTime;
		UpdateScale();
		
		if (lifeTimer > timeToDisappear) {
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
	
	void OnTriggerEnter(Collider other) {
		// The Car component is looked up on the collider's parent, so a collider with no parent,
		// or one whose parent has no Car, produces no effect.
		Transform objectTransform = other.transform.parent;
		Car car = objectTransform != null ? objectTransform.GetComponent<Car>() : null;
		
		// There is no once-per-car guard, so each new entry by a non-owner car applies the glue
		// again.
		if (car != null && car != Owner) {
			car.SetGluedWheels(dragCoefficient, minDrag, timeToAffectPlayers);
			MetricsManager.Instance.RecordMetricsEvent(new PowerUpEffectMetrics(car.logicPlayer, Type));
			
			if (car.logicPlayer.Stats != null) {
				car.logicPlayer.Stats.powerUpsReceived++;
			}
		}
	}
	
	void UpdateScale() {
		float scale = 1.0f;
		
		// With the defaults (grow 0.5, disappear 10, shrink 5), scale is 0.5 at 0.25s and 1 from
		// 0.5s to 5s. At 7.5s aux is 2.5, so scale is 0.5, and it reaches 0 at 10s.
		if (lifeTimer < growTime) {
			scale = lifeTimer/growTime;
		}
		else if (lifeTimer > (timeToDisappear-shrinkTime)) {
			float aux = lifeTimer - (timeToDisappear - shrinkTime);
			scale = 1.0f - aux/shrinkTime;
		}
		
		// Keeps scale between 0 and 1, for example when the grow and shrink windows overlap or the
		// timer runs past timeToDisappear.
		scale = Mathf.Clamp01(scale);
		transform.localScale = new Vector3(scale, scale, scale);
	}
	
	ThirdPersonCamera GetCameraAssociatedToCar(Car car) {
		ThirdPersonCamera camera = null;
		
		// Returns the first camera whose target is this car's transform, or null if no camera
		// follows it.
		foreach(ThirdPersonCamera cam in camManager.ThirdPersonCameras) {
			if (cam.target == car.transform) {
				camera = cam;
				break;
			}
		}
		
		return camera;
	}
	
	SpillCameraStains FindOrCreateSpillCameraStains(ThirdPersonCamera cam) {
		SpillCameraStains[] stains = cam.GetComponentsInChildren<SpillCameraStains>();
		SpillCameraStains glueStains = null;
		
		// An existing glue stain under the camera is reused. A new one is spawned only when none
		// exists and a prefab is assigned.
		foreach(SpillCameraStains stain in stains) {
			if (stain.spillType == PowerUpType.GlueSpill) {
				glueStains = stain;
				break;
			}
		}
		
		if (glueStains == null && glueSpillSplashPrefab != null) {
			GameObject stainObject = Instantiate(glueSpillSplashPrefab) as GameObject;
			stainObject.transform.parent = cam.transform;
			// Parents the stain distInFrontOfCameraForSplash units ahead of the camera, turned 180
			// degrees about Y, at unit local scale.
			stainObject.transform.localPosition = new Vector3(0.0f, 0.0f, distInFrontOfCameraForSplash);
			stainObject.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
			stainObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			glueStains = stainObject.GetComponentInChildren<SpillCameraStains>();
		}
		
		return glueStains;
	}
		
}
