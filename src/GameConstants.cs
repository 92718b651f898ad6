using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Place where we can access all game constants
/// </summary>
public static class GameConstants
{
    public const  bool RecordReplays = true;
    public const  int MaxNumReplaysOnDisk = 10;
    public const  bool SaveReplaysToDisk = true;

    public const  int MaxPlayersPerRace = 8;
    /// <summary>
    /// With the check in GenerateUpgradesForAIPlayer, a value of 1 means an AI buys at most level 1
    /// of each upgrade type.
    /// </summary>
    public const  int MaxUpgradeLevel = 1;
    public const  int NumEpisodes = 8;
    public const  int NumEventsPerEpisode = 6;
    public const  int NumPointsToUnlockEpisode = 40;
    /// <summary>
    /// This must equal the winner's points in GetPointsForFinishingPos. Time trial money divides by
    /// it, so 10 points pays the full reward.
    /// </summary>
    public const  int MaxPointsInEvent = 10;

    public const  int MoneyRewardPerCoinCollected = 250;

	/// <summary>
	/// Max is the starting time at difficulty 0 and Min the time at difficulty 1; see
	/// CalculateTimeAttackInitialTime.
	/// </summary>
	public const  float MaxTimeAttackInitialTime = 30.0f;
	public const  float MinTimeAttackInitialTime = 20.0f;

    public const  float StatsGatheringMaxTime = 30;

    /// <summary>
    /// Code name of the level that contains the custom track editing scene
    /// </summary>
    public const  string CustomTrackLevel = "CustomTrackScene";
    /// <summary>
    /// Steam application id
    /// </summary>
    public const uint SteamAppId = 0;
    public const string SteamWorkshopURL = "http://steamcommunity.com/workshop/browse/?appid=0&browsesort=toprated&requiredtags%5B%5D=super%20toy%20cars";

    /// <summary>
    /// Store the number of stars needed to unlock a certain event type in an episode
    /// </summary>
    /// <value>The number of stars to unlock events in episodes.</value>
    public static  int[] StarsToUnlockEventsInEpisode
    {
        get
        {
            // Every read returns a new array, so callers cannot alter the table. It has six
            // entries, one per event position, matching NumEventsPerEpisode.
            return new int[] {0,0,0,6,12,20};
        }
    }

    /// <summary>
    /// Distribute money differently depending on the final position in the race
    /// </summary>
    /// <value>The money reward factor per position.</value>
    public static  float[] MoneyRewardFactorPerPosition
    {
        get
        {
            // Indexed by finishing position, where 0 is 1st. The eight entries match
            // MaxPlayersPerRace, and a position of 8 or more throws. Example: 3rd place with a
            // reward of 1000 gets 500.
            return new float[] {1.0f,0.75f,0.5f,0.4f,0.3f,0.2f,0.1f,0.05f};
        }
    }

    /// <summary>
    /// Share of the upgrades money that each AI player gets, by player index
    /// </summary>
    /// <value>The upgrades money factor per AI player index.</value>
    public static  float[] UpgradesMoneyPerAIPlayerIndex
    {
        get
        {
            // Indexed by the AI's slot in the player list, counting the human players before it,
            // so only slots 0 to 7 are valid.
            return new float[] {
                1.0f,
                1.0f,
                1.0f,
                0.9f,
                0.8f,
                0.7f,
                0.6f,
                0.5f
            };
        }
    }

    /// <summary>
    /// Gets the steam workshop tags.
    /// </summary>
    /// <value>The steam workshop tags.</value>
    public static  string[] SteamWorkshopTags
    {
        get
        {
            return new string[] {"Super Toy Cars","Track","Race"};
        }
    }

    /// <summary>
    /// Get the save directory
    /// </summary>
    public static  string SaveDirectory
    {
        get
        {
            string filePath = String.Empty;
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            filePath = Path.Combine(localAppData, "SuperToyCars");
            return filePath;
        }
    }

    /// <summary>
    /// An unknown difficulty fails the assert and leaves the config as freshly constructed.
    /// </summary>
    public static void GetRaceScriptParamsFromDifficulty(QuickRaceDifficulty difficulty, out DifficultyConfig config)
    {
        config = new DifficultyConfig();

        switch (difficulty)
        {
            case QuickRaceDifficulty.Easy:
                config.Difficulty = 0.15f;
                config.MaxOffsetUp = 0.4f;
                config.MaxOffsetDown = 0.2f;
                config.TargetsOffset = -50.0f;
                break;
            case QuickRaceDifficulty.Medium:
                config.Difficulty = 0.4f;
                config.MaxOffsetUp = 0.3f;
                config.MaxOffsetDown = 0.2f;
                config.TargetsOffset = -25.0f;
                break;
            case QuickRaceDifficulty.Hard:
                config.Difficulty = 0.7f;
                config.MaxOffsetUp = 0.25f;
                config.MaxOffsetDown = 0.25f;
                config.TargetsOffset = 0.0f;
                break;
            default:
                DebugUtils.Assert(false, "Unknown difficulty! " + difficulty);
                break;
        }
    }

    /// <summary>
    /// Gets the points for finishing pos.
    /// </summary>
    /// <returns>The points for finishing pos.</returns>
    /// <param name="finishPos">Finish position in the race. 0 = 1st</param>
    public static int GetPointsForFinishingPos(int finishPos, RaceType raceType)
    {
        // Positions 0 to 2 give 10, 8 and 6, then the formula is 8 - finishPos. Index 3 gets 5,
        // index 7 gets 1, index 8 gets 0, and anything past that goes negative.
        if (raceType != RaceType.TimeAttack && raceType != RaceType.TimeTrial)
        {
            switch (finishPos)
            {
                case 0:
                    return 10;
                case 1:
                    return 8;
                case 2:
                    return 6;
                default:
                    return 8 - finishPos;
            }
        }

        if (raceType == RaceType.TimeTrial)
        {
            switch (finishPos)
            {
                case 0:
                    return 10;
                case 1:
                    return 5;
                case 2:
                    return 2;
                default:
                    return 0;
            }
        }

        // Time attack: only the winner gets points
        if (finishPos == 0)
            return 10;
        return 0;
    }

    /// <summary>
    /// Time attack pays all or nothing. Time trial pays in proportion to its points, so a reward of
    /// 1000 gives 1000, 500 and 200 to the top three. Every other type uses
    /// MoneyRewardFactorPerPosition, so finishingPos must be 0 to 7.
    /// </summary>
    public static int CalcMoneyRewardForPlayer(int maxRaceReward, int finishingPos, bool isFinalRace, RaceType raceType)
    {
        int money = 0;

        if (raceType == RaceType.TimeAttack)
        {
            money = (finishingPos == 0 ? maxRaceReward : 0);
        }
        else if (raceType == RaceType.TimeTrial)
        {
            int points = GetPointsForFinishingPos(finishingPos, raceType);
            float moneyFactor = points / (float)GameConstants.MaxPointsInEvent;
            money = Mathf.RoundToInt(moneyFactor * maxRaceReward);
        }
        else
        {
            float moneyFactor = GameConstants.MoneyRewardFactorPerPosition[finishingPos];
            money = Mathf.RoundToInt(moneyFactor * maxRaceReward);
        }
        return money;
    }
}
