/*
 * Runs the post-race results screen. It fills rows of name, time, extras and car labels and moves
 * a highlight band onto one row. Continue, restart and replay requests go to the RaceManager found
 * in the scene at Start. Those requests come from NGUI button clicks registered in Start, or from
 * a gamepad or keyboard polled each frame once a short delay has passed, and never in online
 * games. Start measures the band spacing from the first two name labels, so SetBandIndex places
 * the band correctly only after Start has run.
 */
using UnityEngine;

public class FinishedScreen : MonoBehaviour
{
    public UIButton continueButton;
    public UIButton restartButton;
    public UIButton showReplayButton;

    public UILabel[] nameLabels;
    public UILabel[] timeLabels;
    public UILabel[] infoLabels;
	public UILabel[] carLabels;

	public UISprite highlightBand;

    RaceManager raceManager;

	float timer;

	/// <summary>
	/// Seconds counted up by the timer field before polled input is read. The timer starts at zero
	/// and is never reset here, so the delay applies once per component lifetime.
	/// </summary>
	public float timeToAllowGamepadInputs = 0.5f;

    GamepadInputs gamepadInputs = new GamepadInputs();
	
    /// <summary>
    /// These defaults apply only until Start replaces them with values measured from the labels.
    /// </summary>
    float topBandY = 180.0f;
    float bandSeparation = -40.0f;
	
	void Start()
	{
		raceManager = GameObject.FindObjectOfType( typeof( RaceManager ) ) as RaceManager;
		
		DebugUtils.Assert( raceManager != null, "There must be a race manager for this screen to work!" );
		
		// For example, if label 0 is at y 180 and label 1 at y 140, the separation is -40 and row
		// 3 puts the band at 180 + (-40 × 3) = 60. At least two name labels are needed.
		topBandY       = nameLabels[ 0 ].transform.localPosition.y;
		bandSeparation = nameLabels[ 1 ].transform.localPosition.y - nameLabels[ 0 ].transform.localPosition.y;
		
		// The click handlers ignore their GameObject argument, which is why the polled-input path
		// can call them with null.
		UIEventListener.Get( continueButton.gameObject ).onClick    += OnContinue;
		UIEventListener.Get( restartButton.gameObject ).onClick     += OnRestart;
		UIEventListener.Get( showReplayButton.gameObject ).onClick  += OnShowReplay;
	}
	
	void Update()
	{
        UpdateInputs();
	}
	
	public void ResetPlayerLines()
	{
        // The loop uses nameLabels.Length to index all four arrays, so each of the other arrays
        // must be at least that long.
        DebugUtils.Assert( nameLabels.Length == timeLabels.Length && timeLabels.Length == infoLabels.Length, "There are a wrong number of labels of some kind in the finish screen!" );

		for ( int index = 0; index < nameLabels.Length; index++ )
		{
			nameLabels[ index ].text = string.Empty;
			timeLabels[ index ].text = string.Empty;
			infoLabels[ index ].text = string.Empty;
			carLabels[ index ].text = string.Empty;
		}
	}
	
	public void SetPlayerLine( int lineIndex, string name, string time, string extras, string carName )
	{
        // Each column is bounds-checked on its own, so an index past one array's end just leaves
        // that column unwritten.
        if ( lineIndex < nameLabels.Length )
        {
            nameLabels[ lineIndex ].text = name;
        }

        if ( lineIndex < timeLabels.Length )
        {
            timeLabels[ lineIndex ].text = time;
        }

        if ( lineIndex < infoLabels.Length )
        {
            infoLabels[ lineIndex ].text = extras;
        }

        if ( lineIndex < carLabels.Length )
        {
            carLabels[ lineIndex ].text = carName;
        }
	}
	
	public void SetBandIndex( int lineIndex )
	{
		// The index is not range-checked; any value extrapolates linearly from the first row.
		float posY = topBandY + bandSeparation * lineIndex;
		Vector3 pos = highlightBand.transform.localPosition;
		pos.y = posY;
		highlightBand.transform.localPosition = pos;
	}
	
	public void HideButtons()
	{
        continueButton.gameObject.SetActive( false );
        restartButton.gameObject.SetActive( false );
        showReplayButton.gameObject.SetActive( false );
	}

    void UpdateInputs()
    {
        timer += Time.deltaTime;

        if ( timer < timeToAllowGamepadInputs )
        {
            return;
        }

        // Online games skip the polled shortcuts, but button clicks still work.
        if ( GameSetupInfo.Instance.GameType == GameType.Online )
        {
            return;
        }

        InputType inputType = GameSetupInfo.Instance.User.InputType;

        // Update clears every flag and then reads whether each key or button is held this frame,
        // so a held button reports true on each frame it stays down.
        gamepadInputs.Update( inputType );

        // Only one action runs per frame, in priority order: A or Start first, then Y, then X.
        if ( gamepadInputs.aPressed || gamepadInputs.startPressed )
        {
            OnContinue( null );
        }
        else if ( gamepadInputs.yPressed )
        {
            OnRestart( null );
        }
        else if ( gamepadInputs.xPressed )
        {
            OnShowReplay( null );
        }
    }

    public void OnContinue( GameObject obj )
    {
        GameSetupInfo setup = GameSetupInfo.Instance;
        
		// Career games show the career results. Every other game type returns to the menu with the
		// EventFinished reason.
		if ( setup.GameType == GameType.Career )
		{
			raceManager.ShowCareerResultsScreen();
		}
		else
		{
        	raceManager.GoBackToMenu( RaceFinishReason.EventFinished );
		}
    }

    public void OnRestart( GameObject obj )
    {
        raceManager.RestartRace();
    }

    public void OnShowReplay( GameObject obj )
    {
        raceManager.ShowReplayScreen();
    }
}
