/*
 * Floats a semi-transparent player-number sprite over each human-driven car when more than one
 * human is racing. Setup waits for the first Update, where Init counts human players and
 * GeneratePlayerIcons creates a sprite under this panel for each non-AI slot, leaving AI slots
 * null. After that, each frame either hides every icon or repositions and rescales each one. Icons
 * are hidden when they are turned off or when neither the third-person nor the top-down camera is
 * active; otherwise they follow whichever of those cameras is active.
 */
using UnityEngine;

public class PlayerIconsPanel : MonoBehaviour 
{
	public float defaultDistance = 5.0f;
	public float defaultIconScale = 50.0f;	
	public float topDownScaleFactor = 0.1f;
	public float topDownDist = 4.0f;

	public UIAtlas atlas;
	
	private bool initialized = false;
	private UISprite[] playerIcons;
	private RaceManager raceManager;
	private CameraManager cameraManager;
	private ThirdPersonCamera thirdPCam;
	private TopDownCamera topDownCam;
	
	private int numHumanPlayers = 1;
	private bool showPlayerIcons = true;

	
	void Start () 
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		cameraManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
		// Only the first third-person and top-down cameras are used. Their active state decides
		// both visibility and placement.
		thirdPCam = cameraManager.ThirdPersonCameras[0];
		topDownCam = cameraManager.TopDownCameras[0];
		initialized = false;
	}
	
	void Update () 
	{
		if (!initialized)
		{
			Init();
		}

		bool isActive = thirdPCam.gameObject.activeInHierarchy || topDownCam.gameObject.activeInHierarchy;
		if (!showPlayerIcons || !isActive)
        {
			// Null entries belong to AI players and are skipped.
			for (int i = 0; i < playerIcons.Length; i++)
			{
				if (playerIcons[i] != null)
					playerIcons[i].enabled = false;
			}
		}
		else
		{
			Camera activeCam = thirdPCam.gameObject.activeInHierarchy ? thirdPCam.camera : topDownCam.camera;
			bool inTopDown = topDownCam.gameObject.activeInHierarchy;

			for (int i = 0; i < playerIcons.Length; i++)
			{
				LogicPlayer player = raceManager.GetLogicPlayer(i);
				UpdatePlayerIconTransform(i, inTopDown, activeCam);
			}
		}
	}
	
	private void Init()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		if (setupInfo.GameType != GameType.Online)
		{
			numHumanPlayers = setupInfo.NumLocalHumanPlayers;
		}
		else
        {
            for (int i = 0; i < raceManager.NumPlayers; i++)
            {
                bool isAIPlayer = raceManager.GetLogicPlayer(i).IsAIPlayer;
                if (!isAIPlayer)
                {
                    numHumanPlayers++;
                }
            }
		}

		GeneratePlayerIcons();
		// With a single human the icons stay hidden, because showPlayerIcons gates them every
		// frame in Update.
		showPlayerIcons = numHumanPlayers > 1;
		initialized = true;
	}

	private void GeneratePlayerIcons()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		// The array is sized by the setup's player count and indexed by the same player index
		// passed to raceManager.GetLogicPlayer.
		playerIcons = new UISprite[setupInfo.NumPlayers];
		for (int i = 0; i < setupInfo.NumPlayers; i++)
		{
			LogicPlayer player = raceManager.GetLogicPlayer(i);
			if (!player.IsAIPlayer)
			{
				GameObject go = new GameObject("Player Icon " + i);
				go.transform.parent = transform;
				go.transform.localPosition = new Vector3(0, 0, 0);
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = new Vector3(defaultIconScale, defaultIconScale, 1);

                UISprite sprite = go.AddComponent<UISprite>();
				sprite.atlas = atlas;
                int playerNum = i + 1;
                // The sprite name uses the one-based player number, so slot 0 gets the P1 sprite.
                sprite.spriteName = "Iconos_Multi_P" + playerNum.ToString();
                sprite.alpha = 0.5f;
                playerIcons[i] = sprite;
			}
		}	
	}

    private void UpdatePlayerIconTransform(int i, bool inTopDown, Camera activeCam)
    {
        if (playerIcons[i] == null)
            return;

        // The sprite is re-enabled every frame because Update disables all icons whenever they are
        // hidden or no race camera is active.
        playerIcons[i].enabled = true; // do it again to show it

        LogicPlayer player = raceManager.GetLogicPlayer(i);
        Vector3 relativeTranslation = Vector3.zero;

        // Position
        if (!inTopDown)
        {
            // In third person the icon sits straight above the car at 1.5 times the car's height
            // and turns with the car.
            float forwardDist = 1.5f * player.CarComponent.carSize.y;		// elevated from the car

            relativeTranslation = new Vector3(0, forwardDist, 0);
            playerIcons[i].transform.rotation = player.transform.rotation;
        }
        else
        {
            // In top-down view it is shifted 1.5 × topDownDist along the camera's up axis (6 units
            // with the default 4), plus 1 unit of world height, and faces the same way as the
            // camera.
            relativeTranslation = 1.5f * topDownDist * topDownCam.transform.up + new Vector3(0, 1.0f, 0);
            playerIcons[i].transform.rotation = topDownCam.transform.rotation;
        }

        Vector3 position = player.transform.position + relativeTranslation;
        playerIcons[i].transform.position = position;

        // Scale
        float distance;
        if (inTopDown)
        {
            distance = topDownScaleFactor * topDownCam.initialPos.y;
        }
        else
        {
            distance = thirdPCam.ConfigParams.distancesPerSpeed[0];
        }

        // Scale comes from a fixed reference distance, not the live camera distance. A top-down
        // camera starting at height 40 gives 0.1 × 40 = 4, so the scale is 50 × 4 / 5 = 40.
        float scale = defaultIconScale * (distance / defaultDistance);
		playerIcons[i].transform.localScale = new Vector3(scale, scale, 1);
	}
}
