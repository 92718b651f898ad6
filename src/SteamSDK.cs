using UnityEngine;

/// <summary>
/// Owns the Steam API for the whole game. It lives in the first scene and survives level loads.
/// API stays null when Steam could not be initialized, and the callers then go without it.
/// </summary>
public class SteamSDK : MonoBehaviour
{
	private static SteamSDK instance;
	public static SteamSDK Instance
	{
		get { return instance; }
	}

	private SteamAPI api;
	public SteamAPI API
	{
		get { return api; }
	}

	private void Awake()
	{
		// Loading the first scene again brings a second one, which removes itself.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);

		SteamAPI steamAPI = new SteamAPI();
		if (steamAPI.Init(GameConstants.SteamAppId))
		{
			api = steamAPI;
		}
	}

	private void Update()
	{
		// No Steam callback fires unless the API runs them every frame.
		if (api != null)
		{
			api.Update();
		}
	}

	public void ShutDown()
	{
		if (api != null)
		{
			api.ShutDown();
			api = null;
		}
	}

	private void OnApplicationQuit()
	{
		ShutDown();
	}
}
