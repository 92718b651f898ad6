/*
 * Shows the top entries of a track's fastest-lap leaderboard on Steam and switches between the
 * global and friends views. Requests go to the Steam leaderboard object, and their results arrive
 * through two events subscribed in Start and removed in OnDestroy, which either fill the label
 * rows or show an error text. TrackName must be set before activation, because PostActivation at
 * once requests the global board for it. The four label arrays are parallel: row i uses index i in
 * each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen displaying the track's leaderboard.
/// </summary>
public class NGUITrackLeaderboardScreen : NGUIBaseScreen
{
	public UIButton backButton;
	public UIButton changeLeaderboardButton;
	public UILabel waitingForInfo;
	public UILabel leaderboardTypeLabel;
	
	public UILabel[] numberLabels;
	public UILabel[] nameLabels;
	public UILabel[] carLabels;
	public UILabel[] timeLabels;
	
	/// <summary>
	/// Current view; reset to global on every activation.
	/// </summary>
	private bool isFriendsLeaderboard = false;
	private UILabel changeTypeButtonLabel;
	private string trackName = string.Empty;

	// Use this for initialization
	void Start () 
	{
		Init();
		
		changeTypeButtonLabel = changeLeaderboardButton.GetComponentsInChildren<UILabel>()[0];
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
		UIEventListener.Get(changeLeaderboardButton.gameObject).onClick += OnChangeLeaderboardType;
		
		// Without Steam at Start, no events are subscribed, and later requests fail and show the
		// error text instead.
		if(SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.Leaderboards != null)
		{
			SteamLeaderboards leaderboard = SteamSDK.Instance.API.Leaderboards;
			
			leaderboard.ErrorDownloadingLeaderboardEvent += OnErrorFindingLeaderboard;
			leaderboard.LeaderboardDownloadedEvent += OnLeaderboardFound;
		}

		// Couple of sanity checks for debugging
		DebugUtils.Assert(
			numberLabels != null 
				&& numberLabels.Length == nameLabels.Length 
				&& nameLabels.Length == carLabels.Length 
				&& carLabels.Length == timeLabels.Length, 
			"The number of labels should be the same for all the arrays!");
	}
	
	void OnDestroy()
	{
		if(SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.Leaderboards != null)
		{
			SteamLeaderboards leaderboard = SteamSDK.Instance.API.Leaderboards;

			leaderboard.ErrorDownloadingLeaderboardEvent -= OnErrorFindingLeaderboard;
			leaderboard.LeaderboardDownloadedEvent -= OnLeaderboardFound;
		}
	}
	
	public override ScreenType Type
	{
		get { return ScreenType.TrackLeaderboard; }
	}
	
	public string TrackName
	{
		get { return trackName; }
		set { trackName = value; }
	}
	
	public override void PostActivation()
	{
		SetCareerBackground(false);
		
		// Rows are hidden while the request is pending, so stale results from an earlier track are
		// not shown.
		ShowWaitingForInfo();
		
		Localization localization = Localization.instance;
		isFriendsLeaderboard = false;
		leaderboardTypeLabel.text = localization.Get("Global_Leaderboard");
		if(changeTypeButtonLabel != null)
			changeTypeButtonLabel.text = localization.Get("Friends");
		
		RequestGlobalLeaderboard();
	}
	
	private void ShowWaitingForInfo()
	{
		ShowWaitingForInfo("Waiting_for_Leaderboard_Info");
	}
	
	private void ShowErrorMessage()
	{
		ShowWaitingForInfo("Error_Retrieving_Leaderboard");
	}
	
	/// <summary>
	/// The waiting text and the error text share one label, and both hide every row.
	/// </summary>
	private void ShowWaitingForInfo(string unlocalizedText)
	{
		waitingForInfo.gameObject.SetActive(true);
		waitingForInfo.text = Localization.instance.Get(unlocalizedText);
		
		// Disable the entries
		for(int i = 0; i < numberLabels.Length; i++)
		{
			numberLabels[i].gameObject.SetActive(false);
			nameLabels[i].gameObject.SetActive(false);
			carLabels[i].gameObject.SetActive(false);
			timeLabels[i].gameObject.SetActive(false);
		}
	}
	
	private void RequestGlobalLeaderboard()
	{
		bool leaderboardRequested = false;
		
		if(SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.Leaderboards != null)
		{
			string leaderboardName = LeaderboardName(trackName);
			
			// A false return means no request was started, so the error text is shown at once;
			// otherwise the result comes through the events.
			leaderboardRequested = SteamSDK.Instance.API.Leaderboards.FindLeaderboardEntries(leaderboardName);
		}
		
		if(!leaderboardRequested)
		{
			ShowErrorMessage();
		}
	}
	
	private void RequestFriendsLeaderboard()
	{
		bool leaderboardRequested = false;
		
		if(SteamSDK.Instance != null && SteamSDK.Instance.API != null && SteamSDK.Instance.API.Leaderboards != null)
		{
			string leaderboardName = LeaderboardName(trackName);
			
			leaderboardRequested = SteamSDK.Instance.API.Leaderboards.FindLeaderboardFriendEntries(leaderboardName);
		}
		
		if(!leaderboardRequested)
		{
			ShowErrorMessage();
		}
	}
	
	public static string LeaderboardName(string trackName)
	{
		// A track named "Beach" gives "Fastest Lap Beach".
		return "Fastest Lap " + trackName;
	}

	protected override void UpdateScreenInputs()
	{
		// Here the 0.2 second gate also holds back Back and B.
		if(timeSinceLastPress < 0.2f) 
			return;
		
		if(backPressed || bPressed)
		{
			OnGoBack(null);
		}
		else if(xPressed)
		{
			OnChangeLeaderboardType(null);
			timeSinceLastPress = 0.0f;
		}
	}
	
	public void OnGoBack(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.SelectTrack);
	}
	
	public void OnChangeLeaderboardType(GameObject go)
	{
		Localization localization = Localization.instance;
		
		// The button label always offers the other view, and the flag flips after the request; a
		// failed request swaps the waiting text for the error text.
		if(isFriendsLeaderboard)
		{
			changeTypeButtonLabel.text = localization.Get("Friends");
			leaderboardTypeLabel.text = localization.Get("Global_Leaderboard");
			
			waitingForInfo.gameObject.SetActive(true);
			RequestGlobalLeaderboard();
			isFriendsLeaderboard = false;
		}
		else
		{
			changeTypeButtonLabel.text = localization.Get("Global");
			leaderboardTypeLabel.text = localization.Get("Friends_Leaderboard");

			waitingForInfo.gameObject.SetActive(true);
			RequestFriendsLeaderboard();
			isFriendsLeaderboard = true;
		}
	}
	
	public void OnLeaderboardFound(SteamAPI api)
	{
		VehiclesTable vehicleTable = GameDatabase.Instance.Vehicles;
		List<string> vehicleNames = vehicleTable.VehicleNames;
		
		SteamLeaderboards leaderboard = api.Leaderboards;
		
		waitingForInfo.gameObject.SetActive(false);
		
		// Fills at most as many rows as there are labels; 25 entries with 10 rows fill 10.
		int numEntries = Mathf.Min(leaderboard.NumEntries, numberLabels.Length);
		
		int i = 0;
		for(; i < numEntries; i++)
		{
			SteamLeaderboards.LeaderboardEntry entry = leaderboard.GetEntry(i);
			
			numberLabels[i].gameObject.SetActive(true);
			nameLabels[i].gameObject.SetActive(true);
			carLabels[i].gameObject.SetActive(true);
			timeLabels[i].gameObject.SetActive(true);

			numberLabels[i].text = entry.position.ToString();
			
			nameLabels[i].text = entry.name;
			
			// The score is divided by 1000 before formatting, so 83456 becomes 83.456.
			float time = entry.score / 1000.0f;
			timeLabels[i].text = Utils.TimeToString(time);
			
			// extraInfo is clamped into the vehicle name list; with 5 names, 7 becomes 4 and -2
			// becomes 0.
			int n = Mathf.Clamp(entry.extraInfo, 0, vehicleNames.Count - 1);
			string vehicleName = vehicleNames[n];
			// The vehicle name is used as a localization key.
			carLabels[i].text = Localization.instance.Get(vehicleName);
		}
		
		// Disable the rest of them
		for(; i < numberLabels.Length; i++)
		{
			numberLabels[i].gameObject.SetActive(false);
			nameLabels[i].gameObject.SetActive(false);
			carLabels[i].gameObject.SetActive(false);
			timeLabels[i].gameObject.SetActive(false);
		}
	}
	
	public void OnErrorFindingLeaderboard(SteamAPI api)
	{
		ShowErrorMessage();
	}
}
