using UnityEngine;

/// <summary>
/// With a single local player, a power-up the player drops is shown for a few seconds in a small
/// extra view in a corner of the screen. Every race scene holds one; RaceManager initializes it.
/// </summary>
public class PowerUpFocusCamManager : MonoBehaviour
{
	public float focusTime = 3.0f;
	/// <summary>
	/// In the power-up's own frame, which faces the way the car was going: ahead of it and above,
	/// looking back at the cars coming.
	/// </summary>
	public Vector3 cameraOffset = new Vector3(0.0f, 4.0f, 8.0f);
	public Rect viewRect = new Rect(0.7f, 0.05f, 0.25f, 0.25f);

	private Camera focusCam;
	private BasePowerUpObject target;
	private float timer;

	private bool focusCamEnabled = false;
	public bool FocusCamEnabled
	{
		get { return focusCamEnabled; }
		set
		{
			focusCamEnabled = value;
			if (!focusCamEnabled)
			{
				StopFocus();
			}
		}
	}

	public void Initialize(bool singlePlayer)
	{
		if (singlePlayer && focusCam == null)
		{
			GameObject camObj = new GameObject("PowerUp Focus Camera");
			camObj.transform.parent = transform;
			focusCam = camObj.AddComponent<Camera>();
			focusCam.rect = viewRect;
			camObj.SetActive(false);
		}

		focusCamEnabled = singlePlayer;
	}

	public void FocusOnPowerUp(BasePowerUpObject powerUp)
	{
		if (!focusCamEnabled || focusCam == null)
		{
			return;
		}

		target = powerUp;
		timer = focusTime;
		focusCam.gameObject.SetActive(true);
		UpdateCamera();
	}

	private void LateUpdate()
	{
		if (focusCam == null || !focusCam.gameObject.activeSelf)
		{
			return;
		}

		timer -= Time.deltaTime;

		// The power-up may be gone before the time is up, like a mine that went off.
		if (timer <= 0.0f || target == null)
		{
			StopFocus();
		}
		else
		{
			UpdateCamera();
		}
	}

	private void UpdateCamera()
	{
		Transform targetTransf = target.transform;
		focusCam.transform.position = targetTransf.position + targetTransf.TransformDirection(cameraOffset);
		focusCam.transform.LookAt(targetTransf.position);
	}

	private void StopFocus()
	{
		target = null;
		if (focusCam != null)
		{
			focusCam.gameObject.SetActive(false);
		}
	}
}
