/*
 * Runs an oil slick placed on the track. It scales up from nothing, holds full size, shrinks away,
 * and destroys itself once its life timer passes timeToDisappear. Each time a car other than the
 * owner enters the trigger, that car gets slippery wheels for timeToAffectPlayers seconds, and a
 * metrics event and a received-power-up count are recorded. Helpers locate the third-person camera
 * following a car and find or create the oil stain shown in front of that camera.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class OilSpill : BasePowerUpObject {
	
	public GameObject oilSpillSplashPrefab;
	
	/// <summary>
	/// Seconds since Start. Both the scale curve and destruction read this value.
	/// </summary>
	float lifeTimer;
	CameraManager camManager;
	
	public float slipperyCoefficient = 0.25f;
	public float timeToAffectPlayers = 3.0f;
	public float timeToDisappear = 10.0f;
	public float growTime = 0.5f;
	public float shrinkTime = 5.0f;
	public float distInFrontOfCameraForSplash = 7.0f;
	
	public override PowerUpType Type
	{
		get { return PowerUpType.OilSpill; }
	}
	
	void Start() {
		lifeTimer = 0.0f;
		camManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
		// The slick begins at zero scale, and UpdateScale grows it over the following frames.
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
		// The Car is looked up on the collider's parent, so a collider with no parent, or a parent
		// without a Car, is ignored.
		Transform objectTransform = other.transform.parent;
		Car car = objectTransform != null ? objectTransform.GetComponent<Car>() : null;
		
		// There is no record of cars already hit, so re-entering the slick applies the
		// slipperiness again.
		if (car != null && car != Owner) {
			car.SetSlipperyWheels(slipperyCoefficient, timeToAffectPlayers);
			MetricsManager.Instance.RecordMetricsEvent(new PowerUpEffectMetrics(car.logicPlayer,Type));
			if (car.logicPlayer.Stats != null) {
				car.logicPlayer.Stats.powerUpsReceived++;
			}
		}
	}
	
	void UpdateScale() {
		float scale = 1.0f;
		
		// With the defaults (0.5, 10, 5), scale is 0.5 at 0.25s and full from 0.5s to 5s. At 7.5s
		// aux is 2.5, giving 0.5, and it shrinks to 0 at 10s.
		if (lifeTimer < growTime) {
			scale = lifeTimer/growTime;
		}
		else if (lifeTimer > (timeToDisappear-shrinkTime)) {
			float aux = lifeTimer - (timeToDisappear - shrinkTime);
			scale = 1.0f - aux/shrinkTime;
		}
		
		// Keeps scale between 0 and 1 if the grow and shrink windows overlap or the timer passes
		// timeToDisappear.
		scale = Mathf.Clamp01(scale);
		transform.localScale = new Vector3(scale, scale, scale);
	}
	
	ThirdPersonCamera GetCameraAssociatedToCar(Car car) {
		ThirdPersonCamera camera = null;
		
		// The first camera targeting this car's transform wins. The result is null when no camera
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
		SpillCameraStains oilStains = null;
		
		// An existing oil stain under the camera is reused. A new one is created only if none
		// exists and a prefab is assigned.
		foreach(SpillCameraStains stain in stains) {
			if (stain.spillType == PowerUpType.OilSpill) {
				oilStains = stain;
				break;
			}
		}
		
		if (oilStains == null && oilSpillSplashPrefab != null) {
			GameObject stainObject = Instantiate(oilSpillSplashPrefab) as GameObject;
			stainObject.transform.parent = cam.transform;
			// Parents the stain distInFrontOfCameraForSplash units ahead of the camera, rotated
			// 180 degrees about Y, at unit local scale.
			stainObject.transform.localPosition = new Vector3(0.0f, 0.0f, distInFrontOfCameraForSplash);
			stainObject.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
			stainObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			oilStains = stainObject.GetComponentInChildren<SpillCameraStains>();
		}
		
		return oilStains;
	}
}
