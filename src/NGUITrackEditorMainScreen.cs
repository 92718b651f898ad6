/*
 * Offers the track editor's entries for a new track, a track load or track sharing, and routes the
 * choice by its index in optionsControl. Entry 2, sharing, is locked on each activation unless a
 * Steam user with a non-zero id is available. Opening the workshop overlay sets a flag so that
 * going back to the main menu then starts an update of downloaded user files.
 */
using System;
using UnityEngine;

public class NGUITrackEditorMainScreen : NGUIBaseScreen
{
	public UIButton backButton;
	public UIButton nextButton;
	public UISelectMainMenuOption optionsControl;
	
	private bool updateDownloadedTracksOnExit;
	
	// Use this for initialization
	void Start () 
	{
		Init();
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
		UIEventListener.Get(nextButton.gameObject).onClick += OnOptionSelected;
		
		optionsControl.onElementSelected += OnOptionSelected;
	}
	
	public override ScreenType Type
	{
		get { return ScreenType.TrackEditorMain; }
	}
	
	public override void PostActivation()
	{
		SetCareerBackground(false);
		
		// Locked when the SDK instance or its API is missing, or the SteamId is 0.
		optionsControl.locked[2] = (SteamSDK.Instance == null || SteamSDK.Instance.API == null
			|| SteamSDK.Instance.API.SteamId == 0);
	}
	
	protected override void UpdateScreenInputs()
	{
		if(backPressed || bPressed)
		{
			OnGoBack(null);
		}
	}
	
	private void OnGoBack(GameObject go)
	{
		// Will go back to the menu
		menuManager.ChangeScreen(ScreenType.MainMenu);
		
		if(updateDownloadedTracksOnExit)
			UGCFilesUpdater.Instance.StartUpdatingUGCFiles();
	}
	
	private void OnOptionSelected(GameObject go)
	{
		// Ignored while fading out, so that the button and the list's own event cannot start a
		// second transition.
		if(fadingOut)
			return;
		
		switch(optionsControl.SelectedItem)
		{
		case 0:
			OnNewTrack(null);
			break;
		case 1:
			OnLoadTrack(null);
			break;
		case 2:
			OnShareTracks(null);
			break;
		default:
			DebugUtils.Assert(false, "Invalid selected option: " + optionsControl.SelectedElemName);
			break;
		}
	}
	
	private void OnNewTrack(GameObject go)
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		// An empty filename starts the editor with a new track rather than a loaded one.
		setupInfo.TrackInfo.filename = string.Empty;
		
		// Start a new quick race with a track editor scene
		menuManager.StartTrackEditor();
	}
	
	private void OnLoadTrack(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.TrackEditorLoad);
	}
	
	private void OnShareTracks(GameObject go)
	{
		if(SteamSDK.Instance != null 
			&& SteamSDK.Instance.API != null 
			&& SteamAPI.Steam_ActivateGameOverlayToWebPage("http://steamcommunity.com/workshop/browse/?appid=YOUR_STEAM_APP_ID&browsesort=toprated&requiredtags%5B%5D=super%20toy%20cars"))
		{
			// Set only when the overlay call returns true.
			updateDownloadedTracksOnExit = true;
		}
	}
}
