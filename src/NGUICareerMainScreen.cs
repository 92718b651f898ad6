/*
 * Career hub menu that routes the selected option to the race, car store or upgrades screen, and
 * goes back to the main menu on back. On activation it shows the career background and reloads the
 * preview car. It also makes the menu system use scene index 1 while this screen is active.
 */
using System;

using UnityEngine;

public class NGUICareerMainScreen : NGUIBaseScreen
{
	public const int SceneIndexForCareer = 1;

	public UISelectMainMenuOption	optionControl;
	public UIButton	backButton;

	public override ScreenType Type { get { return ScreenType.CareerMain; } }

	void Start ()
	{
		Init();
				
		optionControl.onElementSelected += OnOptionSelected;
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
	}

	public override void PostActivation()
	{
		SetCareerBackground(true);
		menuManager.SceneController.LoadCar();
	}

	/// <summary>
	/// Always reports a scene change to SceneIndexForCareer; returning true tells the caller to use
	/// the index written here.
	/// </summary>
	public override bool ChangeSceneIndex(ref int sceneIndex)
	{
		sceneIndex = SceneIndexForCareer;
		
		return true;
	}

	protected override void UpdateScreenInputs()
	{
		if (timeSinceLastPress < 0.2f)
			return;
		
		if (bPressed)
		{
			OnGoBack(null);

			timeSinceLastPress = 0.0f;
		}
	}

	public void OnOptionSelected(GameObject go)
	{
		// Selections made while the screen is fading out are ignored, so a second screen change
		// cannot start mid-transition.
		if (fadingOut)
		{
			return;
		}
		
		// Option order in the menu control: 0 is race, 1 is car store, 2 is upgrades; any other
		// index does nothing.
		switch (optionControl.SelectedItem)
		{
		case 0:
			OnSelectRace(go);
			break;
		case 1:
			OnSelectCar(go);
			break;
		case 2:
			OnUpgrades(go);
			break;
		}
	}
	
	public void OnSelectRace(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.SelectEpisode);
	}
	
	public void OnSelectCar(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.CarStore);
	}
	
	public void OnUpgrades(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.UpgradesStore);
	}
	
	public void OnGoBack(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.MainMenu);
	}
}
