/*
 * Shows a name label for every racer and a power-up icon behind each car, placed for whichever of
 * the first third-person or top-down camera is active. Setup waits for the first Update, where
 * Init counts human players and builds one label and one hidden icon per setup slot. Each frame,
 * labels are placed and faded, or all disabled when neither camera is active. Power-up icons then
 * follow each player's current power-up, growing or shrinking in height through a per-player sine
 * interpolator. All the per-player arrays share the player index used by
 * raceManager.GetLogicPlayer.
 */
using UnityEngine;

public class PlayerNamesPanel : MonoBehaviour 
{
	public float defaultLabelScale = 1000.0f;
	public float defaultDistance = 5.5f;
	public float defaultIconScale = 50.0f;
	public float topDownScaleFactor = 0.1f;
	public float topDownDist = 4.0f;
	public float humanNamesStartDisappearTime = 1.0f;		// Time at which the alpha will start decreasing.
	public float humanNamesFullyDisappearTime = 4.0f;		// Time at which the alpha will be 0.
	public float aiNamesStartDisappearTime = 0.0f;			// Time at which the alpha will start decreasing.
	public float aiNamesFullyDisappearTime = 2.0f;			// Time at which the alpha will be 0.

	public float defaultPowerUpScale = 100.0f;
	public float topDownPowerUpScaleFactor = 2.5f;
	public float topDownPowerUpOffsetFactor = 2.0f;
	/// <summary>
	/// These are the lengths of the grow and shrink animations that UpdatePowerUpIcon starts,
	/// advanced by Time.deltaTime.
	/// </summary>
	public float timeToShowPowerUp = 0.5f;
	public float timeToHidePowerUp = 0.25f;

	public UIFont font;
	public UIAtlas atlas;

	private bool initialized = false;
	private UILabel[] playerNames;

	private RaceManager raceManager;
	private UISprite[] powerUpIcons;
	/// <summary>
	/// Holds the power-up type whose sprite is currently shown for each player, where Invalid means
	/// none. A mismatch with the player's current type triggers an update.
	/// </summary>
	private PowerUpType[] displayedPowerUps;
	private TimedVector3Interpolator[] powerUpSizeInterpolator;

	private CameraManager cameraManager;
	private ThirdPersonCamera thirdPCam;
	private TopDownCamera topDownCam;
	
	private int numHumanPlayers = 1;
	private bool alwaysShowHumanNames = false;		// When there are multiple human players.
	private float[] namesAlpha;						// When there's only one human player, the alpha of the name will change over time.
	private bool displayPowerUpIcons = true;
	
	
	public bool DisplayPowerUpIcons
	{
		get { return displayPowerUpIcons; }
		set
        {
			// Turning icons off hides each one and resets its displayed type to Invalid. When they
			// are turned back on, the next UpdatePowerUpIcons sees a mismatch and replays the grow
			// animation. Before Init has built the arrays, only the flag changes.
			if (value != displayPowerUpIcons)
            {
				displayPowerUpIcons = value;
				if (!value && powerUpIcons != null)
                {
					for (int i = 0; i < powerUpIcons.Length; i++)
                    {
                        powerUpIcons[i].enabled = false;
                        displayedPowerUps[i] = PowerUpType.Invalid;
					}
				}
			}
		}
	}
	
	
	void Start ()
    {
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;		
		cameraManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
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
		bool inTopDown = topDownCam.gameObject.activeInHierarchy;
		if (isActive)
        {
			Camera activeCam = thirdPCam.gameObject.activeInHierarchy ? thirdPCam.camera : topDownCam.camera;
			for (int i = 0; i < playerNames.Length; i++)
            {
				LogicPlayer player = raceManager.GetLogicPlayer(i);
                UpdatePlayerNameTransform(i, inTopDown, activeCam);
                UpdatePlayerNameAlpha(i, !player.IsAIPlayer);
			}
		}
		else 
        {
			// With no race camera active every label is disabled, but the power-up icons below are
			// still updated.
			for (int i = 0; i < playerNames.Length; i++)
            {
                playerNames[i].enabled = false;
			}	
		}

		// Update powerup icons
		UpdatePowerUpIcons(inTopDown);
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
		GeneratePlayerNameLabels();
		GeneratePowerUpIcons();

		// With more than one human, human names keep the full alpha set when they were created.
		// Otherwise they fade on their own timing.
		alwaysShowHumanNames = numHumanPlayers > 1;
		initialized = true;
	}

	/// <summary>
	/// Hides every power-up icon the same way as turning DisplayPowerUpIcons off, but leaves the
	/// flag unchanged. Init must have built the arrays first.
	/// </summary>
	public void Reset()
    {
        for (int i = 0; i < powerUpIcons.Length; i++)
        {
            powerUpIcons[i].enabled = false;
            displayedPowerUps[i] = PowerUpType.Invalid;
        }
   	}

	private void GeneratePlayerNameLabels()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		int numPlayers = setupInfo.NumPlayers;
		playerNames = new UILabel[numPlayers];
		namesAlpha = new float[numPlayers];

		for (int i = 0; i < numPlayers; i++)
        {
			GameObject go = new GameObject("Player Name " + i);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(0, 0, 0);
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = new Vector3(defaultLabelScale, defaultLabelScale, 1);
			
			UILabel label = go.AddComponent<UILabel>();
			label.font = font;
			// A label is created for every slot, AI included, with its text taken from the setup's
			// player list at the same index.
			label.text = setupInfo.Players[i].Name;
			playerNames[i] = label;
			namesAlpha[i] = 1.0f;
		}
	}

    private void UpdatePlayerNameTransform(int i, bool inTopDown, Camera activeCam)
    {
        // A label whose alpha has reached 0 is disabled, and its placement is skipped until the
        // alpha rises again.
        playerNames[i].enabled = namesAlpha[i] > 0.0f; // do it again to show it

        if (!playerNames[i].enabled)
			return;
		
		LogicPlayer player = raceManager.GetLogicPlayer(i);
		Vector3 relativeTranslation = Vector3.zero;
		
		// Position
        if (!inTopDown)
        {
            float backwardsDist = 0.5f * player.CarComponent.carSize.z + 0.3f;	// from the car
            float forwardsDist = 0.5f * player.CarComponent.carSize.y;		// elevated from the car

            // In third person the name sits behind the car by half the car's length plus 0.3, is
            // raised by half its height, and turns with the car.
            relativeTranslation = -backwardsDist * player.transform.forward + new Vector3(0, forwardsDist, 0);
            playerNames[i].transform.rotation = player.transform.rotation;
        }
        else 
        {
            // In top-down view it is shifted topDownDist along the camera's up axis plus 1 unit of
            // world height, and faces the same way as the camera.
            relativeTranslation = topDownDist * topDownCam.transform.up + new Vector3(0, 1.0f, 0);
            playerNames[i].transform.rotation = topDownCam.transform.rotation;
		}
		
		Vector3 position = player.transform.position + relativeTranslation;
		playerNames[i].transform.position = position;
		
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
		
		// Scale comes from a fixed reference distance. With distancesPerSpeed[0] at 5.5 the label
		// keeps the default 1000; at 11 it doubles to 2000.
		float scale = defaultLabelScale * (distance / defaultDistance);
		playerNames[i].transform.localScale = new Vector3(scale, scale, 1);
	}
	
	private void UpdatePlayerNameAlpha(int i, bool isHumanPlayer)
    {
        if (isHumanPlayer && alwaysShowHumanNames)
            return;

        float raceTime = raceManager.RaceTime;
        float alpha;

        // AI players' names disappear sooner, humans later.
        if (isHumanPlayer)
        {
            // This is a linear ramp from 1 at the start time to 0 at the full time, then clamped.
            // With the defaults 1 and 4, race time 2.5 gives (2.5 - 4) / (1 - 4) = 0.5, time 0
            // gives 1.33 clamped to 1, and time 5 gives -0.33 clamped to 0.
            alpha = (raceTime - humanNamesFullyDisappearTime) / (humanNamesStartDisappearTime - humanNamesFullyDisappearTime);
        }
        else
        {
            // With the AI defaults 0 and 2, race time 1 gives (1 - 2) / (0 - 2) = 0.5.
            alpha = (raceTime - aiNamesFullyDisappearTime) / (aiNamesStartDisappearTime - aiNamesFullyDisappearTime);
        }

        namesAlpha[i] = Mathf.Clamp01(alpha);
        Color color = playerNames[i].color;
        color.a = namesAlpha[i];
        playerNames[i].color = color;
	}

	private void GeneratePowerUpIcons()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		int numPlayers = setupInfo.NumPlayers;
		powerUpIcons = new UISprite[numPlayers];
		displayedPowerUps = new PowerUpType[numPlayers];
		powerUpSizeInterpolator = new TimedVector3Interpolator[numPlayers];

        for (int i = 0; i < numPlayers; i++)
        {
			GameObject go = new GameObject("PowerUp Icon " + i);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(0, 0, 0);
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = new Vector3(defaultPowerUpScale, defaultPowerUpScale, 1);
			
			UISprite icon = go.AddComponent<UISprite>();
			icon.atlas = atlas;
			powerUpIcons[i] = icon;
			icon.enabled = false;
			displayedPowerUps[i] = PowerUpType.Invalid;
			powerUpSizeInterpolator[i] = new TimedVector3Interpolator(InterpolationType.Sine);
		}
	}

	private void UpdatePowerUpIcons(bool inTopDown)
	{
		if (!displayPowerUpIcons)
			return;

		for (int i = 0; i < powerUpIcons.Length; i++)
		{
			LogicPlayer player = raceManager.GetLogicPlayer(i);
			// An eliminated player's icon is hidden at once and its displayed type is reset to
			// Invalid.
			if (player.IsEliminated)
			{
				UpdatePowerUpIcon(i, PowerUpType.Invalid);
				powerUpIcons[i].enabled = false;
				continue;
			}
			// If this player has a different powerup than the one being displayed right now, update it.
			if (player.CurrentPowerUpType != displayedPowerUps[i])
			{
				// This runs only when the type changes, so each animation starts once per change
				// rather than every frame.
				UpdatePowerUpIcon(i, player.CurrentPowerUpType);
			}

			// Update transform
			float backwardsDist = 0.5f * player.CarComponent.carSize.z + 0.5f;	// from the car
			float forwardsDist = 0.4f * player.CarComponent.carSize.y;		// elevated from the car
			
			// The icon sits behind the car by half its length plus 0.5 and is raised by 0.4 of its
			// height. In top-down view this whole offset is doubled by topDownPowerUpOffsetFactor.
			Vector3 relativeTranslation = -backwardsDist * player.transform.forward + new Vector3(0, forwardsDist, 0);

			float scale = defaultPowerUpScale;
			if (!inTopDown)
			{
				powerUpIcons[i].transform.rotation = player.transform.rotation;
			}
			else 
			{
				// The powerup offset and scale need to be changed for topdown cam
				powerUpIcons[i].transform.rotation = topDownCam.transform.rotation;
				// With the defaults, the icon grows from 100 to 250 in top-down view.
				scale *= topDownPowerUpScaleFactor;
				relativeTranslation *= topDownPowerUpOffsetFactor;
			}
			
			Vector3 position = player.transform.position + relativeTranslation;
			powerUpIcons[i].transform.position = position;
			
			// Scale
			Vector3 localScale;
			if (powerUpSizeInterpolator[i].Active)
			{
				float dt = Time.deltaTime;
				Vector3 scaleFactor = powerUpSizeInterpolator[i].Update(dt);
				// While animating, the interpolator's vector multiplies the scale, so only the
				// icon's height moves between 0 and full.
				localScale = scale * scaleFactor;

				// A finished shrink leaves the height at 0, and only then is the icon disabled. A
				// finished grow ends at full height and stays visible.
				if (powerUpSizeInterpolator[i].Finished && localScale.y == 0)
				{
					powerUpIcons[i].enabled = false;
				}
			}
			else
			{
				// Without an active animation the scale is uniform on all three axes.
				localScale = new Vector3(scale, scale, scale);	
			}
            powerUpIcons[i].transform.localScale = localScale;
		}
	}
	
	public void UpdatePowerUpIcon(int playerIndex, PowerUpType powerUp)
	{
		// Invalid starts shrinking the height from 1 to 0 over timeToHidePowerUp. The sprite stays
		// enabled so the shrink can be seen.
		if (powerUp == PowerUpType.Invalid)
		{
			// Hide current powerup
			powerUpSizeInterpolator[playerIndex].Init(new Vector3(1,1,1), new Vector3(1,0,1), timeToHidePowerUp);
		}
		else
		{
			// Show new powerup
			powerUpIcons[playerIndex].enabled = true;
			// Any other type swaps the sprite, including a direct switch between two power-ups,
			// and restarts the grow from zero height. The scale is set to zero height at once so
			// the new sprite does not flash at full size.
			powerUpIcons[playerIndex].spriteName = GetPowerUpSpriteName(powerUp);
	        powerUpSizeInterpolator[playerIndex].Init(new Vector3(1, 0, 1), new Vector3(1, 1, 1), timeToShowPowerUp);
			powerUpIcons[playerIndex].transform.localScale = new Vector3(defaultPowerUpScale, 0, defaultPowerUpScale);
		}
		// Recording the type here is what stops UpdatePowerUpIcons from calling this again on the
		// next frame.
		displayedPowerUps[playerIndex] = powerUp;
	}
	
	public static string GetPowerUpSpriteName(PowerUpType powerUp)
	{
		// Types without a case, Invalid included, map to an empty sprite name.
		string spriteName = string.Empty;
		switch (powerUp)
		{
			case PowerUpType.BoostFill:
                spriteName = "TC_Icon_Boost";
				break;
			case PowerUpType.OilSpill:
                spriteName = "TC_Icon_Oil";
				break;
			case PowerUpType.GlueSpill:
                spriteName = "TC_Icon_Gum";
				break;
			case PowerUpType.Mine:
                spriteName = "TC_Icon_Mina";
				break;
			case PowerUpType.Trap:
                spriteName = "TC_Icon_Trampa";
				break;
			case PowerUpType.Missile:
                spriteName = "TC_Icon_Cohete";
				break;
			case PowerUpType.Ball8:
				spriteName = "TC_Icon_Bola8";
				break;
		}
		return spriteName;
	}
}
