/*
 * Runs the career episode-selection screen on top of the shared episodes view. That view is shown
 * on activation if it is hidden or hiding, and hidden on deactivation. Left and right input, or
 * the prev and next buttons, step through episodes and refresh a label. The label shows either the
 * points still needed to unlock the episode or the points earned in it. Selecting an unlocked
 * episode records it in GameSetupInfo and opens the career race screen.
 */
using UnityEngine;

public class NGUISelectEpisodeScreen : NGUIBaseScreen
{
	public UIButton backButton;
	public UIButton nextButton;
	public UIButton prevButton;
	public UIButton episodeButton;
	
	public UILabel infoLabel;
	public UILabel pointsLabel;
	
	public AudioClip changeEpisodeSound;
	public float changeEpisodeSoundVolume = 1.0f;

    public override ScreenType Type
	{
		get
		{
			return ScreenType.SelectEpisode;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		UIEventListener.Get( backButton.gameObject ).onClick += OnGoBack;
		UIEventListener.Get( nextButton.gameObject ).onClick += OnNext;
		UIEventListener.Get( prevButton.gameObject ).onClick += OnPrev;
		UIEventListener.Get( episodeButton.gameObject ).onClick += OnEpisodeSelected;
	}
	
	public override void ActivateScreen()
	{
		base.ActivateScreen();
		
		if ( !Initialized )
		{
			Init();
		}
		
		menuManager.EpisodesManager.UpdateEpisodesLockStatus();
		
		// The view is moved only when it is hidden or on its way out, so a view that is already
		// visible or appearing is left alone.
		if ( menuManager.EpisodesManager.State == EpisodesEventsManager.HidingState.Hidden ||
		     menuManager.EpisodesManager.State == EpisodesEventsManager.HidingState.Hiding )
		{
			menuManager.EpisodesManager.MoveToVisiblePosition();
		}
	}

	public override void PostActivation()
	{
		SetCareerBackground( true );
		UpdateInfo();
	}
	
	public override void DeactivateScreen()
	{
		base.DeactivateScreen();
		menuManager.EpisodesManager.MoveToHiddenPosition();
	}

	protected override void UpdateScreenInputs()
	{
		// We want it to be a bit bigger than 0.1.
		if ( timeSinceLastPress < 0.2f )
		{
			return;
		}
		
		if ( aPressed )
		{
			OnEpisodeSelected( null );
			timeSinceLastPress = 0.0F;
			
			// We have to play/activate the button.
			UIButtonSound sound = episodeButton.GetComponent<UIButtonSound>();
			if ( sound != null && sound.audioClip != null )
			{
				NGUITools.PlaySound( sound.audioClip, sound.volume );
			}
		}
		
		if ( bPressed )
		{
			OnGoBack( null );
			timeSinceLastPress = 0.0f;
		}
		
		if ( timeSinceLastMove < timeToChangeControl )
		{
			return;
		}
		
		if ( horizontalAxis < -0.5f )
		{
			OnPrev( null );
			timeSinceLastMove = 0.0f;
			
			if ( changeEpisodeSound != null )
			{
				NGUITools.PlaySound( changeEpisodeSound, changeEpisodeSoundVolume );
			}
		}
		
		else if ( horizontalAxis > 0.5f )
		{
			OnNext( null );
			timeSinceLastMove = 0.0f;
			
			if ( changeEpisodeSound != null )
			{
				NGUITools.PlaySound( changeEpisodeSound, changeEpisodeSoundVolume );
			}
		}
	}
	
	void UpdateInfo()
	{
		// Update the text for the episode info.
		Localization localization = Localization.instance;
		int currentEpisode = menuManager.EpisodesManager.CurrentEpisode;
		CareerInfo careerInfo = GameSetupInfo.Instance.User.CareerProgress;
				
		// An episode beyond the career's current one is locked. The points needed are the episode
		// index times the per-episode threshold minus all points earned; with a threshold of 30,
		// episode 2 with 45 points needs 60 - 45 = 15.
		if ( currentEpisode > careerInfo.CurrentEpisode )
		{
			int total = currentEpisode * GameConstants.NumPointsToUnlockEpisode;
			int obtained = careerInfo.TotalPoints;
			int needed = total - obtained;
			
			string neededText = localization.Get( "Points_Needed_To_Unlock" );
			infoLabel.text = neededText;
			pointsLabel.text = needed.ToString();
		}
		else
		{
			int total = CareerProgressTable.MaxPointsPerEpisode;
			int obtained = careerInfo.GetTotalPointsInEpisode( currentEpisode );
			
			string obtainedText = localization.Get( "Points_Obtained" );
			infoLabel.text = obtainedText;
			pointsLabel.text = obtained.ToString() + "/" + total.ToString();
		}
	}
	
	public void OnEpisodeSelected( GameObject obj )
	{
		int currentEpisode = menuManager.EpisodesManager.CurrentEpisode;
		CareerInfo careerInfo = GameSetupInfo.Instance.User.CareerProgress;
		
		// Locked episodes are ignored. The episode is stored before the screen change, because the
		// career race screen reads CareerEpisode from there.
		if ( currentEpisode > careerInfo.CurrentEpisode )
		{
			return;
		}
		
		GameSetupInfo.Instance.CareerEpisode = currentEpisode;
		menuManager.ChangeScreen( ScreenType.SelectCareerRace );
		menuManager.EpisodesManager.OpenCurrentEpisode();
	}
	
	public void OnGoBack( GameObject go )
	{
		menuManager.ChangeScreen( ScreenType.CareerMain );
	}
	
	public void OnNext( GameObject go )
	{
		// The info label is refreshed after each step so it matches the newly selected episode.
		menuManager.EpisodesManager.SelectNextEpisode();
		UpdateInfo();
	}
	
	public void OnPrev( GameObject go )
	{
		menuManager.EpisodesManager.SelectPrevEpisode();
		UpdateInfo();
	}
}
