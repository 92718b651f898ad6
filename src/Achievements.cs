/*
 * Implements the achievement rules. BaseAchievement holds the unlocked flag, builds localization
 * keys and sprite names from the numeric AchievementType, and declares empty event hooks. Each
 * subclass overrides one hook and calls Unlock when its condition holds, returning early once
 * already unlocked. Unlock reports only the first unlock back to the manager.
 */
using System;
using UnityEngine;

public class ArchitectAchievement : BaseAchievement
{
    public ArchitectAchievement( AchievementsManager manager ) : base( manager ) { }
    public override AchievementType Type
    {
        get { return AchievementType.Architect; }
    }

    public override void OnTrackShared()
    {
        if ( !Unlocked )
        {
            Unlock();
        }
    }
}

// this defines achievements to be registered in an external manager
public abstract class BaseAchievement
{
    private bool unlocked;
    protected AchievementsManager manager;

    public abstract AchievementType Type
    {
        get;
    }

    public BaseAchievement( AchievementsManager manager )
    {
        this.manager = manager;

        // by default:
        MustBeUnlocked = false;
    }

    // if they want to unlock it at the MainMenu
    public bool MustBeUnlocked
    {
        get;
        protected set;
    }

    public bool Unlocked
    {
        get
        {
            return unlocked;
        }
        // Writes the flag without calling the manager, so loading state raises no notification and
        // no save; only Unlock does that.
        internal set
        {
            unlocked = value;
        }
    }

    public virtual string LocalizedName
    {
        get
        {
            // Keys use the enum's numeric value padded to two digits, so a type whose value is 7
            // reads Achievement_07_Name.
            string key = String.Format("Achievement_{0:00}_Name", (int)Type);
            return Localization.instance.Get(key);
        }
    }

	public virtual string LocalizedDesc
	{
		get
		{
			string key = String.Format( "Achievement_{0:00}_Desc", (int)Type );
			return Localization.instance.Get(key);
		}
	}

	/// <summary>
	/// Sprite names follow the same two-digit pattern: for value 7, Achievement_Unlocked_07 or
	/// Achievement_Locked_07.
	/// </summary>
	public virtual string IconUnlockedSpriteName
	{
		get
		{
			string iconName = string.Format("Achievement_Unlocked_{0:00}", (int)Type);
			return iconName;
		}
	}

	public virtual string IconLockedSpriteName
	{
		get
		{
			string iconName = string.Format("Achievement_Locked_{0:00}", (int)Type);
			return iconName;
		}
	}

    // Basically push an unlocking event to the achievements manager
    public void Unlock()
    {
        // Guarding on the flag means only the first call reaches AchievementUnlocked, which
        // notifies and saves; later calls do nothing.
        if ( !unlocked )
        {
            unlocked = true;
            manager.AchievementUnlocked( this );
        }
    }

    /// <summary>
    /// Empty by default. AchievementsManager calls every hook on every achievement, so a subclass
    /// overrides only the events it reacts to.
    /// </summary>
    public virtual void OnGameStart( RaceManager raceManager, GameSetupInfo setupInfo ) { }
    public virtual void OnGameFinished( RaceManager raceManager, GameSetupInfo setupInfo ) { }

    // if they want to unlock it at the MainMenu
    public virtual void OnBackToMenuAfterRace( GameSetupInfo setupInfo ) { }

    public virtual void OnVehiclePurchased( GameSetupInfo setupInfo ) { }
    public virtual void OnUpgradePurchased( GameSetupInfo setupInfo ) { }

    public virtual void OnTrackShared() { }

    public virtual void OnScreenshotTaken( ) { }
}


public class BoosterAchievement : BaseAchievement
{
    public BoosterAchievement(AchievementsManager manager) : base(manager) { }
    public override AchievementType Type
    {
        get { return AchievementType.Booster; }
    }

    public override void OnBackToMenuAfterRace( GameSetupInfo setupInfo )
    {
        if ( Unlocked ) return;

        // Get enough boost in total:
        UserStats stats = setupInfo.User.Stats;

        // Compared against the user's accumulated totalTimeBoosting, so the 600 may be spread over
        // any number of races. Reaching exactly 600 counts.
        const float BoostThreshold = 600.0f;    // in seconds
        if(stats.totalTimeBoosting >= BoostThreshold)
        {
            Unlock();
        }
    }
}

public class ChampionAchievement : BaseAchievement
{
    public ChampionAchievement( AchievementsManager manager ) : base( manager ) { }
    public override AchievementType Type
    {
        get { return AchievementType.Champion; }
    }

    public override void OnBackToMenuAfterRace( GameSetupInfo setupInfo )
    {
        if ( Unlocked ) return;

        // All four conditions must hold: the event finished, the game is a career, the episode is
        // 7 and the event index is 5. Only then is FinishingPositions[0] compared with 0.
        if ( setupInfo.Results.FinishReason == RaceFinishReason.EventFinished
            && setupInfo.GameType == GameType.Career 
            && setupInfo.CareerEpisode == 7 
            && setupInfo.CareerEventIndex == 5 )
        {
            // We did try by ourselves, right?
            bool won = (setupInfo.Results.FinishingPositions[0] == 0);
            if ( won )
            {
                Unlock();
            }
        }
    }
}

public class CollectorAchievement : BaseAchievement
{
    public CollectorAchievement( AchievementsManager manager ) : base( manager ) { }
    public override AchievementType Type
    {
        get { return AchievementType.Collector; }
    }

    public override void OnVehiclePurchased( GameSetupInfo setupInfo )
    {
        if ( Unlocked ) return;

        // Buy as many cars as there are and we have them all:
        GarageInfo info = setupInfo.User.Garage;

        VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
        int numVehicles = vehiclesTable.VehicleNames.Count;
        int numOwned = info.NumVehiclesOwned;

        // Owning at least as many vehicles as the table lists unlocks it; this is checked after
        // each purchase.
        if ( numVehicles <= numOwned )
        {
            Unlock();
        }
    }
}

public class CompletistAchievement : BaseAchievement
{
    public CompletistAchievement( AchievementsManager manager ) : base( manager ) { }
    public override AchievementType Type
    {
        get { return AchievementType.Completist; }
    }

    public override void OnBackToMenuAfterRace( GameSetupInfo setupInfo )
    {
        if ( Unlocked ) return;

        CareerInfo info = setupInfo.User.CareerProgress;
        int points = info.TotalPoints;
        // Career points are compared with a fixed 480, and reaching it exactly counts.
        int maxPoints = 480;

        if ( points >= maxPoints )
        {
            Unlock();
        }
    }
}

public class DodgerAchievement : BaseAchievement
{
    public DodgerAchievement( AchievementsManager manager ) : base( manager ) { }
    public override AchievementType Type
    {
        get { return AchievementType.Dodger; }
    }

    public override void OnGameFinished( RaceManager raceManager, GameSetupInfo setupInfo )
    {
        if ( Unlocked ) return;

        LogicPlayer localPlayer = raceManager.GetLocalPlayer();
        RaceStats localPlayerStats = localPlayer.Stats;

        // Requires an Evade race, the local player first in PlayersSortedByPos, and non-null stats
        // showing zero power-ups received. The stats checks are evaluated only after the first two
        // conditions pass.
        if ( setupInfo.RaceType == RaceType.Evade && raceManager.PlayersSortedByPos[ 0 ] == localPlayer &&
            localPlayerStats != null && localPlayerStats.powerUpsReceived == 0 )
        {
            Unlock();
        }
    }
}
