/*
 * Maps the game's race, difficulty, upgrade and camera enums to localization keys, looks each key
 * up through Localization.instance.Get, and parses race and camera names back into enum values.
 * The keys used for race types and camera types are the same strings, lowercased, that FromString
 * and GetCameraFromString accept, so a key can be parsed back into its enum. Unknown values do not
 * throw. The localizers log or assert and then fall back to the member's own name as the key, and
 * the parsers log and return a default member.
 */
using System;
using UnityEngine;


// GENERAL NOTE: All "enums" should be in Pascal Case, BUT, in TitleCase!!!
// GENERAL NOTE: All "ToLocalizedString" should be in TitleCase as well, since we are using the English language as the line of reference

/// <summary>
/// Collection of static method to convert to and from strings for enums 
/// </summary>
public static class EnumStrings
{ 
    /// <summary>
    /// Turns a race type in a localized string
    /// </summary>
    /// <returns>The localized string.</returns>
    /// <param name="raceType">Race type.</param>
    public static string ToLocalizedString(RaceType raceType)
    {
        // Keys mix underscored forms (Time_Trial, Stats_Gathering) with joined ones (TimeAttack).
        // They must match the localization table's entries exactly, and FromString accepts each of
        // them back.
        string enumKey;
        switch(raceType)
        {
            case RaceType.Race:
                enumKey = "Race";
                break;
            case RaceType.Elimination:
                enumKey = "Elimination";
                break;
            case RaceType.TimeTrial:
                enumKey = "Time_Trial";
                break;
            case RaceType.Evade:
                enumKey = "Evade";
                break;
            case RaceType.TimeAttack:
                enumKey = "TimeAttack";
                break;
            case RaceType.StatsGathering:
                enumKey = "Stats_Gathering";
                break;
            default:
                // An unlisted member still produces a lookup, keyed by its ToString name, so a new
                // enum value reaches Localization rather than throwing.
                Debug.LogWarning("Unknown race type: " + raceType);
                enumKey = raceType.ToString();
                break;
        }

        return Localization.instance.Get(enumKey);
    }


    /// <summary>
    /// Converts an enum from its String representation to its enum
    /// </summary>
    /// <returns>The race type.</returns>
    /// <param name="raceTypeStr">Race type string.</param>
    public static RaceType FromString(string raceTypeStr)
    {
        // Lowercasing makes the match case-insensitive, and a null string throws here before any
        // comparison. Two-word types accept both spellings, e.g. "Time_Trial" and "TIMETRIAL" both
        // give TimeTrial.
        string lowerStr = raceTypeStr.ToLower();
        if (lowerStr == "race")
            return RaceType.Race;
        else if (lowerStr == "elimination")
            return RaceType.Elimination;
        else if (lowerStr == "timetrial" || lowerStr == "time_trial")
            return RaceType.TimeTrial;
        else if (lowerStr == "evade")
            return RaceType.Evade;
        else if (lowerStr == "timeattack")
            return RaceType.TimeAttack;
        else if (lowerStr == "statsgathering" || lowerStr == "stats_gathering")
            return RaceType.StatsGathering;
        else
        {
            // Unrecognised text is logged and mapped to Race, so callers cannot tell a bad string
            // from a real "race".
            Debug.LogWarning("Unknown race type: " + raceTypeStr);
            return RaceType.Race;
        }
    }

    public static string ToLocalizedString(QuickRaceDifficulty difficulty)
    {
        string enumKey;
        switch (difficulty)
        {
            case QuickRaceDifficulty.Easy:
                enumKey = "Easy";
                break;
            case QuickRaceDifficulty.Medium:
                enumKey = "Medium";
                break;
            case QuickRaceDifficulty.Hard:
                enumKey = "Hard";
                break;
            default:
                // Unknown difficulties go through DebugUtils.Assert instead of a warning, then
                // fall back to the member name as the key.
                DebugUtils.Assert(false, "Unknown difficulty! " + difficulty);
                enumKey = difficulty.ToString();
                break;
        }

        return Localization.instance.Get(enumKey);
    }

    public static string ToLocalizedString(UpgradeType upgrade)
    {
        string enumKey;
        switch (upgrade)
        {
            case UpgradeType.Engine:
                enumKey = "Engine";
                break;
            case UpgradeType.Turbo:
                enumKey = "Turbo";
                break;
            case UpgradeType.Tyres:
                enumKey = "Tyres";
                break;
            case UpgradeType.Gearbox:
                enumKey = "Gearbox";
                break;
            case UpgradeType.WeightReduction:
                enumKey = "Weight_Reduction";
                break;
            case UpgradeType.Brakes:
                enumKey = "Brakes";
                break;
            case UpgradeType.Boost:
                enumKey = "Boost";
                break;
            default:
                DebugUtils.Assert(false, "Unknown upgrade type! " + upgrade);
                enumKey = upgrade.ToString();
                break;
        }

        return Localization.instance.Get(enumKey);
    }

    public static CameraType GetCameraFromString(string camStr)
    {
        // Accepts exactly the lowercased keys that ToLocalizedString(CameraType) uses. For
        // example, "TopDown_Camera" becomes "topdown_camera" and maps to TopDown. Null input
        // throws at ToLower.
        string str = camStr.ToLower();
        if (str == "topdown_camera")
            return CameraType.TopDown;
        else if (str == "far_camera")
            return CameraType.Far;
        else if (str == "close_camera")
            return CameraType.Close;
        else
        {
            // Unknown names are logged and treated as TopDown.
            Debug.LogWarning("Unknown camera type: " + camStr);
            return CameraType.TopDown;
        }
    }

    public static string ToLocalizedString(CameraType cameraType)
    {
        string enumKey;
        switch(cameraType)
        {
            case CameraType.TopDown:
                enumKey = "TopDown_Camera";
                break;
            case CameraType.Far:
                enumKey = "Far_Camera";
                break;
            case CameraType.Close:
                enumKey = "Close_Camera";
                break;
            default:
                DebugUtils.Assert(false, "Unknown camera type! " + cameraType);
                enumKey = cameraType.ToString();
                break;
        }

        return Localization.instance.Get(enumKey);
    }
}
