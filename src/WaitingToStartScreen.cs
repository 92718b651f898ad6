/*
 * Fills the pre-race screen once in Start. It sets the localized race type title and a description
 * of the race type. It picks a start prompt based on the user's input type, and sets a race type
 * icon scaled from its atlas size. Time trial descriptions also list three target times, which are
 * generated on the spot if the setup lacks them.
 */
using UnityEngine;

public class WaitingToStartScreen : MonoBehaviour {
	
	public UILabel pressButtonToStartLabel;
	public UILabel raceTypeTitleLabel;
	public UILabel raceTypeInfoLabel;

	public UISprite raceTypeSprite;
	/// <summary>
	/// Multiplier from the icon's pixel size in the atlas to its local scale.
	/// </summary>
	public float raceTypeSpriteScale = 1.5f;

	void Start()
	{
		Localization loc = Localization.instance;
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		
        string raceTypeStr = EnumStrings.ToLocalizedString(setupInfo.RaceType);
        raceTypeTitleLabel.text = raceTypeStr;
        
        string raceTypeInfoStr = GetRaceTypeLocalizedStr();
        raceTypeInfoLabel.text = raceTypeInfoStr;
		
		// Touch and tilt users get a touch prompt; everyone else is told to press a button.
		if (setupInfo.User.InputType == InputType.TouchScreen || setupInfo.User.InputType == InputType.Tilting)
		{
			pressButtonToStartLabel.text = loc.Get("Touch_the_screen_to_start");
		}
		else
		{
			pressButtonToStartLabel.text = loc.Get("Press_Button_To_Start");
		}
		
		raceTypeSprite.spriteName = GetRaceTypeSpriteName();

		// Example: a 64 by 32 sprite with scale 1.5 gets a local scale of 96 by 48 by 1. If the
		// atlas has no sprite of that name, the scale set in the scene is kept.
		UIAtlas.Sprite spriteData = raceTypeSprite.atlas.GetSprite(raceTypeSprite.spriteName);
		if (spriteData != null)
		{
			Vector2 spriteSize = new Vector2(spriteData.outer.width, spriteData.outer.height);
			raceTypeSprite.transform.localScale = new Vector3(raceTypeSpriteScale * spriteSize.x, raceTypeSpriteScale * spriteSize.y, 1.0f);
		}
	}

	string GetRaceTypeLocalizedStr()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		Localization loc = Localization.instance;
		
        // Init info based on mode			
		string raceTypeInfoStr = string.Empty;
        RaceType raceType = setupInfo.RaceType;
        // Each race type selects a localization key, which is translated after the switch.
        switch (raceType)
        {
        case RaceType.Race:
            raceTypeInfoStr = "Race_Initial_Info";
            break;
            
        case RaceType.Elimination:
            raceTypeInfoStr = "Elimination_Initial_Info";
            break;
            
        case RaceType.TimeTrial:
            raceTypeInfoStr = "Time_Trial_Initial_Info";
            break;
            
        case RaceType.TimeAttack:
            raceTypeInfoStr = "Time_Attack_Initial_Info";
            break;

	    case RaceType.Evade:
	        raceTypeInfoStr = "Evade_Initial_Info";
	        break;
	        
        default:
            DebugUtils.Assert(false, "Invalid race type: " + raceType); 
            break;
        }
		
        raceTypeInfoStr = loc.Get(raceTypeInfoStr);

        if (raceType == RaceType.TimeTrial)
        {
	        float[] targetTimes = setupInfo.RaceTargets.targetTimes;
	        // If there are no times or fewer than three, the setup regenerates its race targets.
	        // The assert then expects exactly three times and three opponent names.
	        if(targetTimes == null || targetTimes.Length < 3)
	        {
	            Debug.LogWarning("Not enough valid target times passed for time trial! Generating new ones");
	            setupInfo.GenerateRaceTargets();
	            targetTimes = setupInfo.RaceTargets.targetTimes;
	            DebugUtils.Assert((targetTimes.Length == 3) && (setupInfo.RaceTargets.opponentNames.Length == 3), "Error generating target times!");
	        }

	        string[] strings = new string[3];
	        strings[0] = Utils.TimeToString(targetTimes[0]);
			strings[1] = Utils.TimeToString(targetTimes[1]);
			strings[2] = Utils.TimeToString(targetTimes[2]);

        	// Placeholders {0}, {1} and {2} in the translated text receive the three target times
        	// formatted by Utils.TimeToString.
        	raceTypeInfoStr = string.Format(raceTypeInfoStr, strings[0], strings[1], strings[2]);
        }
		
		return raceTypeInfoStr;
	}

	string GetRaceTypeSpriteName()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		
		string raceTypeInfoStr = string.Empty;
		RaceType raceType = setupInfo.RaceType;
		// Maps each race type to the atlas sprite name of its icon; unknown types fail the assert.
		switch (raceType)
		{
		case RaceType.Race:
			raceTypeInfoStr = "carrera";
			break;
			
		case RaceType.Elimination:
			raceTypeInfoStr = "eliminacion";
			break;
			
		case RaceType.TimeTrial:
			raceTypeInfoStr = "contrareloj";
			break;
			
		case RaceType.TimeAttack:
			raceTypeInfoStr = "timeattack";
			break;

		case RaceType.Evade:
			raceTypeInfoStr = "evasion";
			break;
			
		default:
			DebugUtils.Assert(false, "Invalid race type: " + raceType); 
			break;
		}
		
		return raceTypeInfoStr;
	}
}
