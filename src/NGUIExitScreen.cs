/*
 * Exit confirmation: yes asks the menu manager to quit the game, no returns to the main menu, and
 * the pad's A/B buttons call the same handlers.
 */
using System;

using UnityEngine;

public class NGUIExitScreen : NGUIBaseScreen
{
	public GameObject	yesButton;
	public GameObject	noButton;
	
	public override ScreenType Type { get { return ScreenType.ConfirmExit; } }
	
	void Start ()
	{
		Init();
		
		// unity-esque UI where the actions are set from the base UI
		
		UIEventListener.Get(yesButton).onClick += yesButtonClick;
		UIEventListener.Get(noButton).onClick += noButtonClick;
	}
	
	public override void PostActivation()
	{
		SetCareerBackground(false);
	}
	
	protected override void UpdateScreenInputs()
	{
		if (timeSinceLastPress < 0.2f)
			return;
		
		// B is checked before A, so if both register in one frame the quit request follows the
		// return to the main menu.
		if (bPressed)
		{
			noButtonClick(null);
		}
		
		if (aPressed)
		{
			yesButtonClick(null);
		}
	}
	
	void yesButtonClick(GameObject go)
	{
		menuManager.ExitGame();
	}
	
	void noButtonClick(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.MainMenu);
	}
}
