/*
 * Moves the object along a direction picked once at start, with optional gravity drift.
 */
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour {
	
	Vector3 dir;
	public float speed = 30;
	public bool gravity;
	public Vector3 baseDir = Vector3.zero;
	public Vector3 axis = Vector3.forward;

	void Start () {
		dir = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)).normalized;
		// All components are non-negative; axis zeroes or scales them before baseDir is added.
		dir.Scale(axis);
		dir += baseDir;
	}
	
	void Update () {
		transform.Translate(dir * speed * Time.deltaTime);
		if (gravity) transform.Translate(Physics.gravity * Time.deltaTime);
	}
}
