/*
 * Asks the player to confirm wiping career progress. Yes wipes and saves the user, reloads the
 * user's car in the menu scene and returns to Extras; no just returns to Extras. Buttons and the
 * pad's A/B map to the same handlers.
 */
using System;

using UnityEngine;

public class NGUIConfirmWipeProgressScreen : NGUIBaseScreen
{
	public GameObject	yesButton;
	public GameObject	noButton;

	public override ScreenType Type { get { return ScreenType.ConfirmWipeProgress; } }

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
		
		if (bPressed)
		{
			noButtonClick(null);
		}
		
		// B is checked before A, so if both register in the same frame the no handler runs first
		// and the wipe still follows; timeSinceLastPress is not reset here.
		if (aPressed)
		{
			yesButtonClick(null);
		}
	}
	
	void yesButtonClick(GameObject go)
	{
		UserInfo user = GameSetupInfo.Instance.User;
		
		user.WipeCareerProgress();
		
		user.Save();
		
		// The preview car is reloaded after the wipe and save, so the menu scene is redrawn from
		// the saved user state.
		menuManager.SceneController.LoadUserCar();
		
		menuManager.ChangeScreen(ScreenType.Extras);
	}

	void noButtonClick(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.Extras);
	}
}
