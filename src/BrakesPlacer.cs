/*
 * Spawns one brake prefab per listed wheel, placing it beside that wheel under the same parent, so
 * it does not inherit the wheel transform's own rotation.
 */
using UnityEngine;

public class BrakesPlacer : MonoBehaviour {

	public GameObject brakePrefab;
	public Transform[] wheels = new Transform[4];

	// Use this for initialization
	void Start () {
		if (brakePrefab != null) {
			for (int i = 0; i < wheels.Length; i++) {
				var brake = Instantiate(brakePrefab) as GameObject;
				brake.transform.parent = wheels[i].parent;
				brake.transform.localPosition = wheels[i].localPosition;
				// Fixed tilt of -120 degrees about X in the parent's space.
				brake.transform.localEulerAngles = new Vector3(-120.0f, 0.0f, 0.0f);
				brake.transform.localScale = new Vector3 (1, 1, 1);
			}
		}
	}
	
}
