/*
 * Lets the player pick a track, a race type and a difficulty for a quick race, then writes those
 * choices into the shared GameSetupInfo singleton before moving on to car selection or
 * custom-track loading. Start wires the buttons and the track list's selection event to the
 * handlers, and PostActivation refreshes the mode and difficulty icons each time the screen is
 * shown. Race type and difficulty live in two private fields: the cycle handlers step them
 * forward, and the label and icon updates read them. Keyboard and gamepad input reaches the same
 * handlers through UpdateScreenInputs, where the mode and difficulty toggles wait 0.2 seconds
 * between presses.
 */
#define DEBUG
using System;
using UnityEngine;

/// <summary>
/// Controller screen where the player can select a track to play.
/// </summary>
public class NGUISelectTrackScreen : NGUIBaseScreen
{
	/// <summary>
	/// Returned through ChangeSceneIndex as the scene to load, replacing whatever index the caller
	/// passed in.
	/// </summary>
	public const int SceneIndexForQuickrace = 4;
	
	public UIButton nextButton;
	public UIButton prevButton;
	public UIButton raceTypeButton;
	public UIButton difficultyButton;
	public UIButton leaderboardButton;
	public UISprite gameModeSprite;
	public UISprite difficultySprite;
	public UISelectTrackControl selectTrackControl;
	
	/// <summary>
	/// Multiplies the atlas sprite's outer pixel size when the icon is scaled; with 1.0, a 64x32
	/// sprite gets a local scale of 64x32.
	/// </summary>
	public float gameModeSpriteSizeFactor = 1.0f;
	public float difficultySpriteSizeFactor = 1.0f;

	/// <summary>
	/// Start as Race and Medium and are not reset by PostActivation, so the choices carry over
	/// between visits to this screen.
	/// </summary>
	private RaceType raceType = RaceType.Race;
	private QuickRaceDifficulty difficulty = QuickRaceDifficulty.Medium;
	
	private UILabel raceTypeButtonLabel;
	private UILabel difficultyButtonLabel;
	
		// Use this for initialization
	void Start () 
	{
		Init();
		
		// Cached because the cycle handlers rewrite these labels on every press.
		raceTypeButtonLabel = raceTypeButton.GetComponentInChildren<UILabel>();
		difficultyButtonLabel = difficultyButton.GetComponentInChildren<UILabel>();
		
		UIEventListener.Get(nextButton.gameObject).onClick += OnNext;
		UIEventListener.Get(prevButton.gameObject).onClick += OnPrev;
		
		UIEventListener.Get(raceTypeButton.gameObject).onClick += OnChangeRaceType;
		UIEventListener.Get(difficultyButton.gameObject).onClick += OnChangeDifficulty;

		UIEventListener.Get(leaderboardButton.gameObject).onClick += OnGoToLeaderboard;
		
		// Choosing an element in the track list acts the same as pressing Next.
		selectTrackControl.onElementSelected += OnNext;
		
		// Only the difficulty label is set here; the race type label keeps its scene text until
		// the first cycle.
		difficultyButtonLabel.text = EnumStrings.ToLocalizedString(difficulty);
	}
	
	public override ScreenType Type
	{
		get 
		{
			return ScreenType.SelectTrack;
		}
	}
	
	public override void PostActivation()
	{
		SetCareerBackground(false);
		UpdateDifficultyIcon();
		UpdateGameModeIcon();
		
		leaderboardButton.gameObject.SetActive(true);
	}
	
	public override bool ChangeSceneIndex(ref int sceneIndex)
	{
		sceneIndex = SceneIndexForQuickrace;
		
		return true;
	}
	
	protected override void UpdateScreenInputs()
	{
		// A, Back, B and Start are checked before the 0.2 second gate, so they act whenever
		// reported; the click sound is played by hand because the button itself is never clicked.
		if(aPressed)
		{
			OnNext(null);
			timeSinceLastPress = 0.0f;
			
			UIButtonSound sound = nextButton.GetComponent<UIButtonSound>();
			
			if((sound != null) && 
				(sound.audioClip != null))
				NGUITools.PlaySound(sound.audioClip, sound.volume);
		}
		if(backPressed || bPressed)
		{
			OnPrev(null);
			timeSinceLastPress = 0.0f;
		}
		if(startPressed)
		{
			OnGoToLeaderboard(null);
			timeSinceLastPress = 0.0f;
			
			UIButtonSound sound = leaderboardButton.GetComponent<UIButtonSound>();
			
			if((sound != null) && 
				(sound.audioClip != null))
				NGUITools.PlaySound(sound.audioClip, sound.volume);
		}
		
		// Within 0.2 seconds of the last handled press, X and Y are ignored, so a held button does
		// not cycle values every frame.
		if(timeSinceLastPress < 0.2f) 
			return;
		
		if(xPressed)
		{
			OnChangeRaceType(null);
			timeSinceLastPress = 0.0f;
		}
		if(yPressed)
		{
			OnChangeDifficulty(null);
			timeSinceLastPress = 0.0f;
		}
	}
	
	private void UpdateGameModeIcon()
	{
		// The sprite changes only when the atlas has a sprite of that name; otherwise the previous
		// sprite and scale stay.
		if(gameModeSprite != null)
		{
			string spriteName = GetGameModeSpriteName(raceType);
			UIAtlas.Sprite sprite = gameModeSprite.atlas.GetSprite(spriteName);
			
			if(sprite != null)
			{
				gameModeSprite.spriteName = spriteName;
				// Scale comes from the sprite's outer rectangle times the factor; for example,
				// factor 0.5 on an 80x40 sprite gives 40x20.
				gameModeSprite.transform.localScale = new Vector3(
						gameModeSpriteSizeFactor * sprite.outer.width, gameModeSpriteSizeFactor * sprite.outer.height, 1.0f);
			}
		}
	}
	
	private void UpdateDifficultyIcon()
	{
		if(difficultySprite != null)
		{
			string spriteName = GetDifficultySpriteName(difficulty);
			UIAtlas.Sprite sprite = difficultySprite.atlas.GetSprite(spriteName);
			
			if(sprite != null)
			{
				difficultySprite.spriteName = spriteName;
				difficultySprite.transform.localScale = new Vector3(
					difficultySpriteSizeFactor * sprite.outer.width, 
						difficultySpriteSizeFactor * sprite.outer.height, 1.0f);
			}
		}
	}
	
	private static string GetGameModeSpriteName(RaceType gameMode)
	{
		switch(gameMode)
		{
		case RaceType.Race:
			return "carrera";
		case RaceType.TimeTrial:
			return "contrareloj";
		case RaceType.Elimination:
			return "eliminacion";
		case RaceType.TimeAttack:
			return "timeattack";
		case RaceType.Evade:
			return "evasion";
		default:
			// A race type without a case gives an empty name, which leaves the icon unchanged only
			// if the atlas lookup returns null.
			return string.Empty;
		}
	}
	
	private static string GetDifficultySpriteName(QuickRaceDifficulty difficulty)
	{
		switch(difficulty)
		{
		case QuickRaceDifficulty.Easy:
			return "easy_icon";
		case QuickRaceDifficulty.Medium:
			return "medium_icon";
		case QuickRaceDifficulty.Hard:
			return "hard_icon";
		default:
			// Any unlisted difficulty falls back to the easy icon.
			return "easy_icon";
		}
	}
	
	public void OnNext(GameObject go)
	{
		GameSetupInfo gameInfo = GameSetupInfo.Instance;
		
		// We need to initialize the difficulty info before setting
		// the level name, otherwise we could be overriding the level
		// properties with the global ones
		DifficultyConfig diffConfig;
		GameConstants.GetRaceScriptParamsFromDifficulty(difficulty, out diffConfig);
		gameInfo.DifficultyInfo.CopyFrom(diffConfig);
		
		// The "Custom" entry sends the player to custom-track loading with a fixed Race of 3 laps;
		// LevelName and LoadMenuScene are left as they were.
		if(selectTrackControl.SelectedElemName != "Custom")
		{
			gameInfo.LevelName = selectTrackControl.SelectedElemName;
			gameInfo.LoadMenuScene = false;
			gameInfo.RaceType = raceType;
			// Set after RaceType and LevelName because the lap count is computed from both.
			gameInfo.NumLaps = GameSetupInfo.NumLapsForRaceType(raceType, gameInfo.LevelName);
			gameInfo.MaxUpgradesMoney = 0;
			
			// Carry on.
			menuManager.ChangeScreen(ScreenType.SelectCar);
		}
		else
		{
			gameInfo.RaceType = RaceType.Race;
            gameInfo.NumLaps = 3;
			gameInfo.MaxUpgradesMoney = 0;
			
			menuManager.ChangeScreen(ScreenType.LoadCustomTrack);
		}
	}
	
	public void OnPrev(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.MainMenu);
	}
	
	public void OnChangeRaceType(GameObject go)
	{
		int typeInt = (int)raceType;
		// Steps through the values 0 to 4 and wraps; from 4 it goes to (4 + 1) % 5 = 0.
		typeInt = (typeInt + 1) % 5;
		raceType = (RaceType)typeInt;
		
		raceTypeButtonLabel.text = EnumStrings.ToLocalizedString(raceType);
		
		UpdateGameModeIcon();
	}
	
	public void OnChangeDifficulty(GameObject go)
	{
		int diffInt = (int)difficulty;
		// Same cycling over 0 to 2; from Hard (2) it goes to (2 + 1) % 3 = 0.
		diffInt = (diffInt + 1) % 3;
		difficulty = (QuickRaceDifficulty)diffInt;
		
		difficultyButtonLabel.text = EnumStrings.ToLocalizedString(difficulty);
		
		UpdateDifficultyIcon();
	}
	
	public void OnGoToLeaderboard(GameObject obj)
	{
		// Uses the name of the currently highlighted list element.
		menuManager.ShowLeaderboardScreen(selectTrackControl.SelectedElemName);
	}
}
