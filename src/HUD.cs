/*
 * Draws one player's in-race heads-up display. Each frame it reads that player's LogicPlayer and
 * the scene's RaceManager to refresh the boost bar, the held power-up icon, the lap and position
 * widgets, the clock, a timed text message and a countdown sprite. PlayerCar must be assigned
 * before the first Update, because the update steps dereference the cached player. On Android and
 * iPhone, on-screen boost, power-up and pause buttons raise the two events or pause the race; on
 * other platforms the speedometer is shown instead. ImpactSprite runs a scale-and-fade animation
 * that starts when ShowSprite is called.
 */
using UnityEngine;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Raised without arguments when the on-screen boost button is clicked. Nothing happens when
    /// there are no subscribers.
    /// </summary>
    public event HUDButtonDelegate BoostTriggered;
    public event HUDButtonDelegate PowerUpTriggered;

    public Transform uiCamera;

    public UIButton boostButton;
    public UIButton powerUpButton;
    public UIButton pauseButton;
    public Transform boostBarObj;
    public UILabel messageLabel;
    public UILabel timeLabel;
    public Speedometer speedometer;
    public XOutOfYWidget posWidget;
    public XOutOfYWidget lapWidget;
    public UISprite boostGlow;
	public UISlider tutorialCompletionBar;
	public UILabel tutorialCompletionLabel;

    public UISprite countdownSprite;

    public ImpactSprite yeahSprite;
    
    // How to use PowerUp icons: set every single icon to false, change PowerUpsOnHud and call Clear after updating the PowerUpType
    // This should work this way because we hide the icon of the power up that is being shown when it is hidden, and if we choose to
    // hide every single PowerUp shown as a result of increasing the counter of the PowerUps, then this will definitely hide them all
    public UISprite powerUpCamOverlaySprite;
    public UISlicedSprite boostFillPowerUpIcon;
    public UISlicedSprite oilSpillPowerUpIcon;
    public UISlicedSprite glueSpillPowerUpIcon;
    public UISlicedSprite minePowerUpIcon;
    public UISlicedSprite trapPowerUpIcon;
    public UISlicedSprite missilePowerUpIcon;
    public UISlicedSprite ball8PowerUpIcon;

    public float messageFadingTime = 0.5f;

    public float boostGlowPeriod = 2.0f;

    public Color boostIniColor = new Color( 0.5f, 1.0f, 0.5f );
    public Color boostEndColor = new Color( 0.5f, 0.5f, 1.0f );

    public float lapMessageTime = 3.0f;

    //Only for debug
    public UILabel fpsLabel;

    protected Car playerCar;

    protected LogicPlayer player;
    protected RaceManager raceManager;
    internal UIRoot uiRoot;

    /// <summary>
    /// Both are resolved in Start from boostBarObj; UpdateBoostBar writes the fill amount and the
    /// fill colour through them.
    /// </summary>
    protected UISlider boostBar;
    protected UIFilledSprite boostBarForeground;

    /// <summary>
    /// Seconds into the current glow cycle. It is kept below boostGlowPeriod and reset to zero
    /// whenever the bar is not full.
    /// </summary>
    protected float glowTimer = 0.0f;

    /// <summary>
    /// Start sets currentLap and currentPos to -1. The first UpdateLaps and UpdatePos calls then
    /// see a change and refresh their widgets.
    /// </summary>
    protected int currentLap = 1;
    protected int numLaps = 1;
    protected int currentPos = 1;
    protected int numPlayers = 1;

    protected float messageTimer = 0.0f;

    /// <summary>
    /// These are overwritten by ShowCountdownSprite. The defaults only matter if the countdown
    /// timer runs before that call.
    /// </summary>
    protected float countdownDuration = 1.0f;
    protected float countdownTimer = 0.0f;
    protected float countdownFadeTime = 0.5f;
    protected float countdownInitialScale = 1.1f;
    protected float countdownFinalScale = 0.9f;
    protected Vector3 countdownSpriteSize = new Vector3( 1.0f, 1.0f, 1.0f );

    /// <summary>
    /// The power-up whose icon is currently assigned. Invalid means no icon is assigned.
    /// </summary>
    protected PowerUpType visiblePowerUp = PowerUpType.Invalid;

    /// <summary>
    /// Controls whether an assigned icon is enabled. An icon can be assigned but kept hidden while
    /// this is false.
    /// </summary>
    protected bool powerUpsOnHUD = false;

    protected FPSCalculator fpsCalc;

    /// <summary>
    /// The setter also hands the car to the speedometer and caches the car's LogicPlayer. Assigning
    /// null keeps the previously cached player.
    /// </summary>
    public Car PlayerCar
    {
        get { return playerCar; }
        set
        {
            playerCar = value;
            if ( speedometer != null )
            {
                speedometer.playerCar = value;
            }
            if ( playerCar != null )
            {
                player = playerCar.GetComponent<LogicPlayer>();
            }
        }
    }

    /// <summary>
    /// Returns null when no power-up is assigned, so callers must check visiblePowerUp or the
    /// result before using it.
    /// </summary>
    protected UISlicedSprite VisiblePowerUpIcon
    {
        get
        {
            UISlicedSprite choppedSprite = visiblePowerUp != PowerUpType.Invalid ? GetPowerUpSprite( visiblePowerUp ) : null;

            return choppedSprite;
        }
    }

    public bool ShowFPS
    {
        // Reports false when no FPS label is wired up.
        get { return ( fpsLabel != null ) ? fpsLabel.enabled : false; }
        set
        {
            if ( ( fpsLabel != null ) && ( fpsLabel.enabled != value ) )
            {
                fpsLabel.enabled = value;
            }
        }
    }

    /// <summary>
    /// The setter applies the flag at once to the icon already assigned. Icons assigned later pick
    /// it up in UpdatePowerUpIcon.
    /// </summary>
    public bool PowerUpsOnHUD
    {
        get { return powerUpsOnHUD; }
        set
        {
            powerUpsOnHUD = value;

            //While the game has not started, so a new visiblePowerUp has not been fetched, the powerUp already shown would need to be shown/hidden here:
            if ( VisiblePowerUpIcon != null )
            {
                VisiblePowerUpIcon.enabled = value;
            }
        }
    }
    
    void Start()
    {
        if ( uiCamera != null )
        {
            uiRoot = uiCamera.GetComponent<UIRoot>();
        }
        
        DebugUtils.Assert( boostButton != null && powerUpButton != null, "Something's wrong with the given controls!" );
        
        // boostBarObj must carry a UISlider, and the slider's foreground must have a
        // UIFilledSprite in its children.
        boostBar = boostBarObj.GetComponent<UISlider>();
        boostBarForeground = boostBar.foreground.GetComponentInChildren<UIFilledSprite>();

        DebugUtils.Assert( boostBar != null, "Some parameters haven't been initialized correctly in the HUD!" );
        
        raceManager = GameObject.FindObjectOfType( typeof( RaceManager ) ) as RaceManager;
        GameSetupInfo setup = GameSetupInfo.Instance;
        // -1 makes the first UpdateLaps see LapsFinished 0 as progress. This must be set before
        // ShowPlatformSpecificHUD, which uses it to draw the initial lap text.
        currentLap = -1;
        currentPos = -1;
        numLaps = setup.NumLaps;
        numPlayers = setup.NumPlayers;

        countdownSprite.enabled = false;
        
        ShowPlatformSpecificHUD();
        
        RegisterCallbacks( true );

		if ( setup.GameType == GameType.Tutorial )
		{
			tutorialCompletionBar.gameObject.SetActive( true );
			tutorialCompletionLabel.gameObject.SetActive( true );

			// The localized text is used as a format string, with the completion percentage as its
			// first argument; it starts at 0.
			string tempText = Localization.instance.Get( "Perc_Objectives_Completed" );
			string challengeText = string.Format( tempText, 0 );

			tutorialCompletionLabel.text = challengeText;
			tutorialCompletionBar.sliderValue = 0.0f;
		}
		else
		{
			tutorialCompletionBar.gameObject.SetActive( false );
			tutorialCompletionLabel.gameObject.SetActive( false );
		}

        if ( powerUpCamOverlaySprite != null )
        {
            powerUpCamOverlaySprite.enabled = false;
        }

        if ( fpsLabel != null )
        {
            fpsLabel.enabled = false;
        }
    }

    void Update()
    {
        UpdateBoostBar();
        UpdatePowerUpIcon();
        UpdateMessage();
        UpdateLaps();
        UpdatePos();
        UpdateTime();
    }

    void OnDisable()
    {
    }
    
    // Register/Unregister the control buttons events
    protected void RegisterCallbacks( bool register )
    {
        if ( register )
        {
            UIEventListener.Get( boostButton.gameObject ).onClick += OnBoostButton;
            UIEventListener.Get( powerUpButton.gameObject ).onClick += OnPowerUpButton;
            UIEventListener.Get( pauseButton.gameObject ).onClick += OnPauseButton;
        }
        else
        {
            UIEventListener.Get( boostButton.gameObject ).onClick -= OnBoostButton;
            UIEventListener.Get( powerUpButton.gameObject ).onClick -= OnPowerUpButton;
            UIEventListener.Get( pauseButton.gameObject ).onClick -= OnPauseButton;
        }
    }

    /// <summary>
    /// Shows the touch buttons on Android and iPhone and the speedometer elsewhere. It then hides
    /// all seven power-up icons, clears visiblePowerUp so the next UpdatePowerUpIcon starts from
    /// nothing, and redraws the lap widget.
    /// </summary>
    public void ShowPlatformSpecificHUD()
    {
        bool hasTouchController = ( Application.platform == RuntimePlatform.Android || 
                                    Application.platform ==RuntimePlatform.IPhonePlayer );

        if ( !hasTouchController )
        {
            boostButton.gameObject.SetActive( false );
            powerUpButton.gameObject.SetActive( false );
            pauseButton.gameObject.SetActive( false );

            if ( speedometer != null )
            {
                speedometer.gameObject.SetActive( true );
            }
        }
        else
        {
			Debug.Log( "Boost button " + boostButton);
            boostButton.gameObject.SetActive( true );

            Debug.Log( "powerUp button " + powerUpButton);
            powerUpButton.gameObject.SetActive( true );
            
            pauseButton.gameObject.SetActive( true );

            if ( speedometer != null )
            {
                speedometer.gameObject.SetActive( false );
            }
        }

        //We will only have one powerUp icon shown or no powerUp icon
        GetPowerUpSprite( PowerUpType.BoostFill ).enabled = false;
        GetPowerUpSprite( PowerUpType.OilSpill ).enabled = false;
        GetPowerUpSprite( PowerUpType.GlueSpill ).enabled = false;
        GetPowerUpSprite( PowerUpType.Mine ).enabled = false;
        GetPowerUpSprite( PowerUpType.Trap ).enabled = false;
        GetPowerUpSprite( PowerUpType.Missile ).enabled = false;
        GetPowerUpSprite( PowerUpType.Ball8 ).enabled = false;
        visiblePowerUp = PowerUpType.Invalid;
        
        Debug.Log( "Power-up icons hidden away successfully" );

        // With currentLap at -1 this clamps 0 up to 1; for example, with 3 laps the widget reads 1
        // of 3.
        int currentLapToShow = Mathf.Clamp( ( currentLap + 1 ), 1, numLaps );
        lapWidget.UpdateText( currentLapToShow, numLaps );

        Debug.Log( "Finished initializing HUD for platform" );
    }

    public void UpdateBoostBar()
    {
        if ( playerCar != null )
        {
            //Update the fill amount
            float barLength = playerCar.BoostBar;
            
            boostBar.sliderValue = barLength;

            // A full bar (1 or more) pulses the glow and uses the end colour. Below full, the glow
            // is off and the colour is blended.
            if ( barLength >= 1.0f )
            {
                boostGlow.enabled = true;
                glowTimer += Time.deltaTime;

                //Avoid huge increments of the timer
                while ( glowTimer > boostGlowPeriod )
                {
                    glowTimer -= boostGlowPeriod;
                }

                float glowValue = 0.0f;

                //Follow a triangular envelope to mantain in the same color the glow sprite while changing its alpha from 0.0 to 1.0 and back to 0.0
                if ( glowTimer <= 0.5f * boostGlowPeriod )
                {
                    glowValue = ( 2.0f * glowTimer ) / boostGlowPeriod;
                }
                else
                {
                    glowValue = 1.0f - ( glowTimer - 0.5f * boostGlowPeriod ) / ( 0.5f * boostGlowPeriod );
                }

                boostGlow.alpha = glowValue;

                boostBarForeground.color = boostEndColor;
            }
            else
            {
                boostGlow.enabled = false;
                boostGlow.alpha = 0.0f;
                glowTimer = 0.0f;
                
                //Interpolate the color while there is not glowing
                Color currentFillColor = Color.Lerp( boostIniColor, boostEndColor, boostBar.sliderValue );

                boostBarForeground.color = currentFillColor;
            }
        }
    }

	public void ShowTutorialProgressBar( bool show )
	{
		tutorialCompletionBar.gameObject.SetActive( show );
		tutorialCompletionLabel.gameObject.SetActive( show );
	}

	/// <summary>
	/// Only the label text is clamped and rounded, so 0.456 shows 46. The slider receives the raw
	/// value.
	/// </summary>
	public void UpdateTutorialProgress( float newProgress )
	{
		int rounded = Mathf.RoundToInt( 100.0f * Mathf.Clamp01( newProgress ) );

		string tempText = Localization.instance.Get( "Perc_Objectives_Completed" );
		string challengeText = string.Format( tempText, rounded );

		tutorialCompletionLabel.text = challengeText;
		tutorialCompletionBar.sliderValue = newProgress;
	}

    protected void UpdateMessage()
    {
        float dt = Time.deltaTime;

        //Count
        if ( messageTimer > 0.0f )
        {
            messageTimer -= dt;

            //Time visible
            messageLabel.enabled = true;

            //Out of time
            if ( messageTimer <= 0.0f )
            {
                // When time runs out the text is cleared. The label is disabled on the next frame,
                // through the else branch.
                messageLabel.text = string.Empty;
                messageTimer = 0.0f;
            }
            //Fading time
            else if ( messageTimer < messageFadingTime )
            {
                float messageRatio = messageTimer / messageFadingTime;

                messageLabel.alpha = messageRatio;
            }
        }
        //Message completed
        else
        {
            messageLabel.enabled = false;
        }

        // The countdown sprite fades the same way over its last countdownFadeTime seconds and
        // shrinks over its whole life.
        if ( countdownTimer > 0.0f )
        {
            countdownTimer -= dt;
            countdownSprite.enabled = true;

            //Check if we're in the fading time
            if ( countdownTimer < countdownFadeTime )
            {
                float countdownRatio = Mathf.Clamp01( countdownTimer / countdownFadeTime );
                countdownSprite.alpha = countdownRatio;
            }
            //Should be full alpha
            else
            {
                countdownSprite.alpha = 1.0f;
            }

            //Scale it according to its lifetime, regardless of the fading out too
            float countdownAge = 1.0f - ( countdownTimer / countdownDuration );
            float scaleMultiplier = Mathf.Lerp( countdownInitialScale, countdownFinalScale, countdownAge );

            countdownSprite.transform.localScale = scaleMultiplier * countdownSpriteSize;
        }
        //Countdown completed
        else
        {
            countdownSprite.enabled = false;
        }
    }

    /// <summary>
    /// Replaces any current message and restarts its timer at full alpha. A duration of zero or
    /// less leaves the label hidden.
    /// </summary>
    public void ShowMessage( string text, float duration )
    {
        messageTimer = duration;
        messageLabel.text = text;
        messageLabel.alpha = 1.0f;
    }

    /// <summary>
    /// The scales are factors of the sprite's pixel size. spriteName is set before the sprite is
    /// read, so the size measured is that of the new sprite.
    /// </summary>
    public void ShowCountdownSprite( string spriteName, float duration, float timeLeftForFade, float initialScale, float finalScale )
    {
        countdownDuration = duration;
        countdownTimer = duration;
        countdownFadeTime = timeLeftForFade;
        countdownInitialScale = initialScale;
        countdownFinalScale = finalScale;

        countdownSprite.spriteName = spriteName;
        UIAtlas.Sprite uiSprite = countdownSprite.sprite;
        countdownSpriteSize = new Vector3( (float)uiSprite.outer.width, (float)uiSprite.outer.height, 1.0f );

        countdownSprite.transform.localScale = initialScale * countdownSpriteSize;
    }

    public void ShowYeahSprite()
    {
        // Shown only when there is exactly one local human player.
        if ( GameSetupInfo.Instance.NumLocalHumanPlayers == 1 )
        {
            yeahSprite.ShowSprite();
        }
    }
    
    protected void UpdateLaps()
    {
        // Acts only when LapsFinished increases. For example, with 3 laps: LapsFinished 1 shows
        // the Lap_Num message with lap 2, LapsFinished 2 shows Final_Lap, and LapsFinished 3 shows
        // no message while the widget stays clamped at 3.
        if ( player.LapsFinished > currentLap ) // While > 0, lapLabel will only feature one lap
        {
            currentLap = player.LapsFinished;

            int currentLapToShow = Mathf.Clamp( ( currentLap + 1 ), 1, numLaps );
            lapWidget.UpdateText( currentLapToShow, numLaps );

            if ( ( currentLap > 0 ) && ( currentLap < numLaps ) )
            {
                string informationMessage;
                Localization localization = Localization.instance;

                if ( currentLapToShow < numLaps )
                {
                	string tempText = localization.Get( "Lap_Num" );
                	informationMessage = string.Format( tempText, currentLap + 1 );
				}
				else
				{
					informationMessage = localization.Get( "Final_Lap" );
				}

                ShowMessage( informationMessage, lapMessageTime );
            }
        }
    }

    protected void UpdatePos()
    {
        // LeaderboardPos is zero-based, so 1 is added. The player count excludes eliminated
        // players, and the widget is redrawn only when either number changes.
        int playerPos = player.LeaderboardPos + 1;
        int numCurrentPlayers = GameSetupInfo.Instance.NumPlayers - raceManager.NumPlayersEliminated;

        if ( playerPos != currentPos || numCurrentPlayers != numPlayers )
        {
            currentPos = playerPos;
            numPlayers = numCurrentPlayers;
            posWidget.UpdateText( playerPos, numCurrentPlayers );
        }
    }

    protected void UpdateTime()
    {
        RaceType raceType = GameSetupInfo.Instance.RaceType;
        float time;

        // Time Attack races show the time left from the RaceManager. Every other race type shows
        // the player's total time.
        if ( raceType != RaceType.TimeAttack )
        {
            time = player.TotalTime;
        }
        else
        {
            time = raceManager.TimeLeft;
        }

        timeLabel.text = Utils.TimeToString( time );
    }

    protected void UpdatePowerUpIcon()
    {
        PowerUpType powerUp = player.CurrentPowerUpType;
        
        // Three cases change the display: the power-up is gone (hide the icon), a new power-up
        // arrives with none assigned (show it), or the power-up changed (swap icons). The same
        // power-up two frames in a row changes nothing.
        if ( ( powerUp == PowerUpType.Invalid ) && ( visiblePowerUp != PowerUpType.Invalid ) ) 
        {
            //Hide the current icon since it doesn't feature a powerup anymore
            VisiblePowerUpIcon.enabled = false;
            visiblePowerUp = PowerUpType.Invalid;
        }
        else if ( powerUp != PowerUpType.Invalid )
        {
            if ( visiblePowerUp == PowerUpType.Invalid )
            {
                visiblePowerUp = powerUp;

                //Show the new icon
                VisiblePowerUpIcon.enabled = powerUpsOnHUD;
            }
            else if ( visiblePowerUp != powerUp ) 
            {
                //Hide the current icon since it doesn't feature the new powerup
                VisiblePowerUpIcon.enabled = false;

                //Change mission sprite to the different one we're having
                visiblePowerUp = powerUp;

                //Show the new icon
                VisiblePowerUpIcon.enabled = powerUpsOnHUD;
            }
        }
    }

    /// <summary>
    /// Maps each of the seven power-up types to its icon. Invalid and any other value assert and
    /// return null.
    /// </summary>
    protected UISlicedSprite GetPowerUpSprite( PowerUpType powerUp )
    {
        switch ( powerUp )
        {
            case PowerUpType.BoostFill:
            {
                return boostFillPowerUpIcon;
            }
            case PowerUpType.OilSpill:
            {
                return oilSpillPowerUpIcon;
            }
            case PowerUpType.GlueSpill:
            {
                return glueSpillPowerUpIcon;
            }
            case PowerUpType.Mine:
            {
                return minePowerUpIcon;
            }
            case PowerUpType.Trap:
            {
                return trapPowerUpIcon;
            }
            case PowerUpType.Missile:
            {
                return missilePowerUpIcon;
            }
            case PowerUpType.Ball8:
            {
                return ball8PowerUpIcon;
            }
        }

        DebugUtils.Assert( false, "Invalid power-up: " + powerUp );

        return null;
    }

    public void OnBoostButton( GameObject obj )
    {
        if ( BoostTriggered != null )
        {
            BoostTriggered();
        }
    }

    public void OnPowerUpButton( GameObject obj )
    {
        if ( PowerUpTriggered != null )
        {
            PowerUpTriggered();
        }    
    }

    /// <summary>
    /// Pauses through the RaceManager; this HUD does not resume the race.
    /// </summary>
    public void OnPauseButton( GameObject obj )
    {
        raceManager.Paused = true;
    }
}

/// <summary>
/// Plays a pop-up animation on its UISprite. ShowSprite grows the sprite from zero to
/// scaleTargetFadeIn, then grows it to scaleTargetFullAlpha at full alpha, then grows it to
/// scaleTargetFadeOut while fading to transparent, and finally hides it. All scales are multiples
/// of the transform's scale at Start.
/// </summary>
[RequireComponent( typeof( UISprite ) )]
public class ImpactSprite : MonoBehaviour
{
    private enum State
    {
        Hidden = 0,
        FadingIn,
        FullAlpha,
        FadingOut,

        Count
    };

    State state = State.Hidden;

    UISprite sprite;
    Vector3 initialScale;

    public float timeToFadeIn = 0.25f;
    public float timeFullAlpha = 1.0f;
    public float timeToFadeOut = 1.0f;

    public float scaleTargetFadeIn = 1.0f;
    public float scaleTargetFullAlpha = 1.1f;
    public float scaleTargetFadeOut = 1.2f;
    
    TimedFloatInterpolator scaleInterpolator = new TimedFloatInterpolator( InterpolationType.Linear );
    TimedFloatInterpolator alphaInterpolator = new TimedFloatInterpolator( InterpolationType.Linear );

    void Start()
    {
        sprite = GetComponent<UISprite>();
        // The authored scale is kept as the reference for the multipliers, then the transform is
        // collapsed so nothing shows before ShowSprite.
        initialScale = transform.localScale;

        transform.localScale = new Vector3( 0.0f , 0.0f, 0.0f );
    }

    void Update( )
    {
        float dt = Time.deltaTime;

        switch ( state )
        {
            case State.Hidden:
            {
                UpdateHidden( dt );
                break;
            }
            case State.FadingIn:
            {
                UpdateFadingIn( dt );
                break;
            }
            case State.FullAlpha:
            {
                UpdateFullAlpha( dt );
                break;
            }
            case State.FadingOut:
            {
                UpdateFadingOut( dt );
                break;
            }
        }
    }

    /// <summary>
    /// Restarts from zero scale even if an animation is already running. The alpha interpolator is
    /// set up later, when full alpha ends.
    /// </summary>
    public void ShowSprite()
    {
        state = State.FadingIn;
        scaleInterpolator.Init( 0.0f, scaleTargetFadeIn, timeToFadeIn );
    }
    
    /// <summary>
    /// Runs every frame while hidden: it keeps the scale at zero and the sprite disabled, and sets
    /// alpha back to 1 for the next showing.
    /// </summary>
    private void UpdateHidden( float dt )
    {
        transform.localScale = new Vector3( 0.0f, 0.0f, 0.0f );
        sprite.alpha = 1.0f;
        sprite.enabled = false;
    }

    private void UpdateFadingIn( float dt )
    {
        float scale = scaleInterpolator.Update( dt );
        
        // Snaps to the exact target when the stage ends, then chains the next stage starting from
        // that value.
        if ( scaleInterpolator.Finished )
        {
            scale = scaleTargetFadeIn;

            state = State.FullAlpha;
            scaleInterpolator.Init( scaleTargetFadeIn, scaleTargetFullAlpha, timeFullAlpha );
        }
        
        Vector3 newScale = scale * initialScale;
        transform.localScale = newScale;
        sprite.alpha = 1.0f;
        sprite.enabled = true;
    }
    
    private void UpdateFullAlpha( float dt )
    {
        float scale = scaleInterpolator.Update( dt );

        if ( scaleInterpolator.Finished )
        {
            scale = scaleTargetFullAlpha;

            state = State.FadingOut;
            // Scale and alpha share the fade-out duration, so they finish on the same frame.
            scaleInterpolator.Init( scaleTargetFullAlpha, scaleTargetFadeOut, timeToFadeOut );
            alphaInterpolator.Init( 1.0f, 0.0f, timeToFadeOut );
        }
        
        Vector3 newScale = scale * initialScale;
        transform.localScale = newScale;        
    }
    
    private void UpdateFadingOut( float dt )
    {
        float scale = scaleInterpolator.Update( dt );
        float alpha = alphaInterpolator.Update( dt );

        if ( scaleInterpolator.Finished )
        {
            // Collapses the sprite on the last frame. UpdateHidden disables it on the next frame.
            scale = 0.0f;

            state = State.Hidden;
        }
        
        Vector3 newScale = scale * initialScale;
        transform.localScale = newScale;
        sprite.alpha = alpha;
    }
}
