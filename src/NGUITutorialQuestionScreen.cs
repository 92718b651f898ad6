/*
 * Asks whether to play the tutorial: playing builds a tutorial race setup and starts the race,
 * while skipping marks the tutorial as played, saves the user and opens NextScreen. NextScreen
 * must be set before the screen is used, since skipping goes wherever it points.
 */
using System;
using UnityEngine;

/// <summary>
/// This screens asks the user to play the tutorial.
/// </summary>
public class NGUITutorialQuestionScreen : NGUIBaseScreen
{
	public UILabel messageLabel;
	
	public UIButton playButton;
	
	public UIButton skipButton;
	
	private ScreenType nextScreen;
	
	void Start()
	{
		UIEventListener.Get(skipButton.gameObject).onClick += OnSkipTutorial;
		UIEventListener.Get(playButton.gameObject).onClick += OnPlayTutorial;
	}
	
	public override ScreenType Type
	{
		get 
		{
			return ScreenType.PlayTutorial;
		}
	}
	
	public ScreenType NextScreen
	{
		get { return nextScreen; }
		set { nextScreen = value; }
	}
	
	protected override void UpdateScreenInputs()
	{
		if(timeSinceLastPress < 0.2f) 
			return;
		
		if(aPressed || startPressed)
		{
			OnPlayTutorial(null);
			timeSinceLastPress = 0.0f;
		}
		// Checked separately from A and Start, so both actions can run in the same frame.
		if(bPressed || backPressed)
		{
			OnSkipTutorial(null);
			timeSinceLastPress = 0.0f;
		}
	}
	
	public void OnSkipTutorial(GameObject go)
	{
		// Mark the in-game tutorial played
		UserInfo user = GameSetupInfo.Instance.User;
		user.CareerProgress.InGameTutorialPlayed = true;
		// Saved before the screen changes, so a skip is remembered.
		user.Save();
		
		menuManager.ChangeScreen(nextScreen);
	}
	
	public void OnPlayTutorial(GameObject go)
	{
		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		gameInfo.GenerateTutorialSetupInfo();
		
		menuManager.StartRace();
	}
}
