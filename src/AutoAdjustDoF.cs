using UnityEngine;

/// <summary>
/// Keeps the camera's depth of field focused on the local player's car, and on only while the user
/// has depth of field on.
/// </summary>
[RequireComponent(typeof(Camera))]
public class AutoAdjustDoF : MonoBehaviour
{
	private DepthOfField34 dof;
	private RaceManager raceManager;

	void Start()
	{
		dof = GetComponent<DepthOfField34>();
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
	}

	void LateUpdate()
	{
		if (dof == null || raceManager == null)
			return;

		UserInfo user = GameSetupInfo.Instance.User;
		dof.enabled = user == null || user.Options.CustomQualitySettings.DepthOfFieldEnabled;

		// Focuses at the car's depth along the view direction.
		Vector3 toTarget = raceManager.GetLocalPlayer().transform.position - transform.position;
		dof.focalPoint = Vector3.Dot(toTarget, transform.forward);
	}
}
