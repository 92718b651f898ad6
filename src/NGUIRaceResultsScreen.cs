/*
 * Fills the post-race summary from GameSetupInfo's results when the screen activates. It writes
 * the widgets common to every race type first, then the per-type widgets. Any confirm, cancel or
 * back input returns to the career screen or the main menu.
 */
using UnityEngine;

public class NGUIRaceResultsScreen : NGUIBaseScreen
{
	public UIButton backButton;

	public UILabel eventTypeLabel;
	public UILabel levelNameLabel;
	public UILabel pointsGrantedLabel;
	public UILabel moneyGrantedLabel;
	public UILabel finishingPosLabel;
	public UILabel numCoinsLabel;
	public UILabel moneyCoinsLabel;
	public UILabel totalMoneyLabel;
	public UILabel raceTimeLabel;
	public UILabel raceTimeNumLabel;

	public override ScreenType Type
	{
		get { return ScreenType.RaceResults; }
	}

	void Start()
	{
		Init();
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;

	}

	public override void PostActivation()
	{
		base.PostActivation();
		SetCareerBackground(false);

		FillCommonWidgets();
		
		// Widgets specific to a particular event type
		switch(GameSetupInfo.Instance.RaceType)
		{
		case RaceType.Race:
			FillRaceWidgets();
			break;
		case RaceType.Elimination:
			FillEliminationWidgets();
			break;
		case RaceType.TimeTrial:
			FillTimeTrialWidgets();
			break;
		case RaceType.Evade:
			FillEvadeWidgets();
			break;
		case RaceType.TimeAttack:
			FillTimeAttackWidgets();
			break;
		default:
			// For an unknown race type, only the common widgets are filled.
			DebugUtils.Assert(false, "Unknown race type: " + GameSetupInfo.Instance.RaceType);
			break;
		}

	}

	protected override void UpdateScreenInputs ()
	{	
		const float timeForNextPress = 0.2f;
		if(this.timeSinceLastPress < timeForNextPress) return;
		
		if(this.aPressed || this.bPressed || this.startPressed || this.backPressed)
		{
			OnGoBack(null);
			this.timeSinceLastPress = 0.0f;
		}
	}
	
	private void FillCommonWidgets()
	{
		Localization loc = Localization.instance;
		GameSetupInfo setup = GameSetupInfo.Instance;
		// level is used without a null check, so the current level name must exist in the tracks
		// table.
		TracksTable.TrackEntry level = GameDatabase.Instance.Tracks[setup.LevelName];
		
		eventTypeLabel.text = EnumStrings.ToLocalizedString(setup.RaceType);
		levelNameLabel.text = loc.Get(level.localizedName);
		int numCoins = setup.Results.NumCoinsCollected;
		// Each coin is worth 250, so 4 coins give 1000.
		int moneyFromCoins = numCoins * 250;
		numCoinsLabel.text = numCoins.ToString();
		moneyCoinsLabel.text = moneyFromCoins.ToString();

		int totalReward = CareerInfo.GetMoneyReward(setup);
		// The race's own reward is the total minus the coin money: a total of 3000 with 4 coins
		// shows 2000.
		int rewardFromRace = totalReward - moneyFromCoins;
		int pointsFromRace = setup.Results.PlayerScore;
		moneyGrantedLabel.text = rewardFromRace.ToString();
		pointsGrantedLabel.text = pointsFromRace.ToString();
		totalMoneyLabel.text = totalReward.ToString();
								
		// Entry 0 is zero-based, so adding one turns position 0 into "1".
		finishingPosLabel.text = (setup.Results.FinishingPositions[0] + 1).ToString();
		
		
	}

	// ----------------------- Specifics -----------------------------
	private void FillRaceWidgets()
	{
		raceTimeLabel.gameObject.SetActive(true);
		raceTimeNumLabel.gameObject.SetActive(true);
		FillInRaceTime();
	}
	
	private void FillEliminationWidgets()
	{
		raceTimeLabel.gameObject.SetActive(true);
		raceTimeNumLabel.gameObject.SetActive(true);
		FillInRaceTime();
	}
	
	private void FillTimeTrialWidgets()
	{
		raceTimeLabel.gameObject.SetActive(true);
		raceTimeNumLabel.gameObject.SetActive(true);
		FillInRaceTime();
	}
	
	private void FillEvadeWidgets()
	{
		raceTimeLabel.gameObject.SetActive(true);
		raceTimeNumLabel.gameObject.SetActive(true);
		FillInRaceTime();
	}
	
	private void FillTimeAttackWidgets()
	{
		raceTimeLabel.gameObject.SetActive(true);
		raceTimeNumLabel.gameObject.SetActive(true);
		FillInRaceTime();
	}
	
	private void FillInRaceTime()
	{
		float playerTime = GameSetupInfo.Instance.Results.PlayerTime;
		// The time is split into minutes, seconds and a truncated two-digit fraction: 83.456 gives
		// 1 minute, 23 seconds and 45, shown as "01:23.45".
		int wholeSeconds = (int)playerTime;
		int minutes = wholeSeconds / 60;
		int seconds = wholeSeconds % 60;
		
		float milliseconds = playerTime - wholeSeconds;
		int milli = (int)(milliseconds * 100.0f);
		raceTimeNumLabel.text = string.Format("{0:00}:{1:00}.{2:00}",minutes,seconds,milli);
	}
	
	// ---------------------------------------------------------------

	public void OnGoBack(GameObject obj)
	{
		GameType gameType = GameSetupInfo.Instance.GameType;
		// Only career games return to the career screen; all other game types go to the main menu.
		if(gameType == GameType.Career)
		{
			menuManager.ChangeScreen(ScreenType.CareerMain);
		}
		else
		{
			menuManager.ChangeScreen(ScreenType.MainMenu);
		}
	}
}
