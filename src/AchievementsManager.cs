/*
 * Keeps one achievement object per AchievementType, passes game events on to all of them, and
 * persists their unlocked flags. The Instance getter creates a host GameObject on demand. Start
 * keeps only the first manager, makes it survive scene loads, builds the array and then loads
 * state; until then the array is null and the broadcast methods return at once. Flags are loaded
 * from and saved to Steam when the SDK object and its API exist, and otherwise to a binary file in
 * the save directory. A save happens after every first-time unlock.
 */
using System;
using System.IO;
using UnityEngine;

// This class is a massive repository of achievements and the like, and a wrapper over the Steam API
public class AchievementsManager : MonoBehaviour, ISerializable
{
    private static AchievementsManager instance = null;
    public static AchievementsManager Instance
    {
        get
        {
            // Creates the host object lazily. Start on that component later finds instance already
            // set to itself and keeps it.
            if ( instance == null )
            {
                GameObject managersGameObj = new GameObject( "Achievements Manager" );
                instance = managersGameObj.AddComponent<AchievementsManager>();
            }

            return instance;
        }
    }

    private BaseAchievement[] achievements;

    void Start()
    {
        // A second manager, for example one placed in a later scene, destroys itself so that the
        // first one keeps its state.
        if ( instance != null && instance != this )
        {
            Destroy( gameObject );
            return;
        }
        else
        {
            instance = this;
        }

        DontDestroyOnLoad( gameObject );

        // Must come before loading, because both the Steam callback and Deserialize write into the
        // array this call creates.
        GenerateAchievements();
        LoadAchievements();
    }

    // If this is the first time it's unlocked, do nice things :)
    public void AchievementUnlocked( BaseAchievement achievement )
    {
        // Reached from BaseAchievement.Unlock on a first unlock only. Shows an icon notification
        // without a full screen, then saves every flag, not just this one.
        NotificationInfo info = new NotificationInfo();
        info.type = NotificationType.AchievementUnlocked;
        info.achievement = achievement;
		info.showNotificationIcon = true;
		info.showNotificationScreen = false;

        NotificationSystem.Instance.PushNotification( info );

        SaveAchievements();
    }

    // this will create all the achievements in code
    private void GenerateAchievements()
    {
        // Slots are indexed by the enum value and sized by AchievementType.Count. A type not
        // assigned below stays null, and the broadcast loops and Serialize skip null slots.
        achievements = new BaseAchievement[(int)AchievementType.Count];
        achievements[(int)AchievementType.Tutorial] = new TutorialAchievement( this );
        achievements[(int)AchievementType.Winner] = new WinnerAchievement( this );
        achievements[(int)AchievementType.Episode3] = new Episode3Achievement( this );
        achievements[(int)AchievementType.Episode5] = new Episode5Achievement( this );
        achievements[(int)AchievementType.Episode7] = new Episode7Achievement( this );
        achievements[(int)AchievementType.Champion] = new ChampionAchievement( this );
        achievements[(int)AchievementType.Completist] = new CompletistAchievement( this );
        achievements[(int)AchievementType.Collector] = new CollectorAchievement( this );
        achievements[(int)AchievementType.FunWithFriends] = new FunWithFriendsAchievement( this );
        achievements[(int)AchievementType.HundredMiles] = new HundredMilesAchievement( this );
        achievements[(int)AchievementType.LongDrift] = new LongDriftAchievement( this );
        achievements[(int)AchievementType.MarathonDrifter] = new MarathonDrifterAchievement( this );
        achievements[(int)AchievementType.WinLikeABoss] = new WinLikeABossAchievement( this );
        achievements[(int)AchievementType.SteadyDriver] = new SteadyDriverAchievement( this );
        achievements[(int)AchievementType.Millionaire] = new MillionaireAchievement( this );
        achievements[(int)AchievementType.ObsessiveCollector] = new ObsesiveCollectorAchievement( this );
        achievements[(int)AchievementType.Pacifist] = new PacifistAchievement( this );
        achievements[(int)AchievementType.ThisIsWar] = new ThisIsWarAchievement( this );
        achievements[(int)AchievementType.Booster] = new BoosterAchievement( this );
        achievements[(int)AchievementType.FlyLikeABird] = new FlyLikeABirdAchievement( this );
        achievements[(int)AchievementType.Minesweeper] = new MinesweeperAchievement( this );
        achievements[(int)AchievementType.Dodger] = new DodgerAchievement( this );
        achievements[(int)AchievementType.GoldDigger] = new GoldDiggerAchievement( this );
        achievements[(int)AchievementType.Photographer] = new PhotographerAchievement( this );
        achievements[(int)AchievementType.FullyUpgraded] = new FullyUpgradedAchievement( this );
        achievements[(int)AchievementType.Architect] = new ArchitectAchievement( this );
        achievements[(int)AchievementType.NewHorizons] = new NewHorizonsAchievement( this );
    }

    private string GetAchievementsFilename()
    {
        string dir = GameConstants.SaveDirectory;
        string path = Path.Combine( dir, "achievements.bin" );
        return path;
    }

    // Tricky/special part of the loading process
    private void LoadAchievements()
    {
        // if we have the Steam SDK working
        if ( SteamSDK.Instance != null && SteamSDK.Instance.API != null )
        {
            SteamAPI api = SteamSDK.Instance.API;
            // If the stats arrived before Start, they are applied at once; otherwise the manager
            // waits for the event, so the flags stay false until Steam answers.
            if ( api.StatsReceived )
            {
                // It was too soon, they already arrived
                OnSteamStatsReceived( api );
            }
            else
            {
                // register on the event:
                api.StatsReceivedEvent += OnSteamStatsReceived;
            }
        }
        else
        {
            // Usually won't happen, but it's for persistence
            Debug.LogWarning( "Something weird is happening! We can't use Steam stuff!" );

            // Fallback path: flags are read from achievements.bin in GameConstants.SaveDirectory.
            string filename = GetAchievementsFilename();
            // then load with the binary deserializer, the broader version:
            BinaryDeserializer.LoadFromFile( this, filename );
        }
    }

    private void SaveAchievements()
    {

        // if we have the Steam SDK working
        if ( SteamSDK.Instance != null && SteamSDK.Instance.API != null )
        {
            SteamAPI api = SteamSDK.Instance.API;

            // just store stuff in the Steam API, no problem!
            StoreAchievementsInSteam(api);
        }
        else
        {
            // Usually won't happen, but it's for persistence
            Debug.LogWarning( "Something weird is happening! We can't use Steam stuff!" );

            string filename = GetAchievementsFilename();

            // then save with the binary serializer, the broader version:
            BinarySerializer serializer = new BinarySerializer();
            byte[] dataBuffer;
            serializer.SaveToMemory(this, out dataBuffer);
            SaveSystem.Save(filename, dataBuffer, false, false);
        }
    }

    // Public access to the achievements:
    public BaseAchievement GetAchievement( AchievementType achievementType )
    {
        int index = (int)achievementType;
        // Asserts that the index lies inside the array. The lookup below has no other guard, so an
        // out-of-range type throws there.
        DebugUtils.Assert( index >= 0 && index < achievements.Length, "Invalid achievement type: " + achievementType );

        return achievements[index];
    }

    public bool IsUnlocked( AchievementType achievementType )
    {
        return GetAchievement( achievementType ).Unlocked;
    }

    public string GetAchievementSpriteName( AchievementType achievementType )
    {
        int index = (int)achievementType;
        DebugUtils.Assert( index >= 0 && index < achievements.Length, "Invalid achievement type: " + achievementType );

        bool unlocked = achievements[index].Unlocked;

        return unlocked ? achievements[index].IconUnlockedSpriteName : achievements[index].IconLockedSpriteName;
    }

    public string GetAchievementLocalizedTitle( AchievementType achievementType )
    {
        int index = (int)achievementType;
        DebugUtils.Assert( index >= 0 && index < achievements.Length, "Invalid achievement type: " + achievementType );

        return achievements[index].LocalizedName;
    }

    public string GetAchievementLocalizedDesc( AchievementType achievementType )
    {
        int index = (int)achievementType;
        DebugUtils.Assert( index >= 0 && index < achievements.Length, "Invalid achievement type: " + achievementType );

        return achievements[index].LocalizedDesc;
    }

    public virtual void Serialize( IBasicSerializer serializer, string attribName )
    {
        serializer.StartObject( attribName );

        // Writes one bool per type under names such as achievements[3], with false for empty
        // slots. The layout therefore has the same length whatever is registered.
        for ( int i = 0; i < (int)AchievementType.Count; i++ )
        {
            string elemName = "achievements[" + i + "]";
            bool bUnlocked = false;

            if ( achievements[i] != null )
            {
                bUnlocked = achievements[i].Unlocked;
            }

            serializer.Serialize( elemName, bUnlocked );
        }

        serializer.EndObject( attribName );
    }

    public virtual bool Deserialize( IBasicDeserializer deserializer )
    {
        bool result = true;

        for ( int i = 0; i < (int)AchievementType.Count; i++ )
        {
            if ( achievements[i] != null )
            {
                string elemName = "achievements[" + i + "]";
                bool bUnlocked = false;

                // The read comes first in the &&, so it runs for every slot even after an earlier
                // failure. The result ends false if any read failed.
                result = deserializer.Deserialize( elemName, ref bUnlocked ) && result;

                // Assigned through the internal setter, so loading triggers no notification and no
                // save.
                achievements[i].Unlocked = bUnlocked;
            }
        }

        return result;
    }

    public void GameStarts(RaceManager raceManager, GameSetupInfo setupInfo)
    {
        // Events that arrive before Start has built the array are dropped, not queued.
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnGameStart(raceManager, setupInfo);
            }
        }
    }

    public void GameFinished(RaceManager raceManager, GameSetupInfo setupInfo)
    {
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnGameFinished( raceManager, setupInfo );
            }
        }
    }

    public void BackToMenuAfterRace( GameSetupInfo setupInfo )
    {
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnBackToMenuAfterRace( setupInfo );
            }
        }
    }

    public void VehiclePurchased( GameSetupInfo setupInfo )
    {
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnVehiclePurchased( setupInfo );
            }
        }
    }

    public void UpgradePurchased( GameSetupInfo setupInfo )
    {
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnUpgradePurchased( setupInfo );
            }
        }
    }
    public void TrackShared()
    {
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnTrackShared();
            }
        }
    }

    public void ScreenshotTaken()
    {
        if ( achievements == null ) return;

        foreach ( BaseAchievement achievement in achievements )
        {
            if ( achievement != null )
            {
                achievement.OnScreenshotTaken();
            }
        }
    }

    // Callback from Steam
    public void OnSteamStatsReceived( SteamAPI api )
    {
        for ( int i = 0; i < achievements.Length; i++ )
        {
            bool achUnlocked = false;

            // Steam names are Ach_ plus the enum name, for example Ach_Booster. A flag is changed
            // only when Steam reports that achievement.
            string achName = "Ach_" + achievements[i].Type.ToString();
            bool gotAchievement = api.GetAchievement( achName, ref achUnlocked );

            if ( gotAchievement )
            {
                achievements[i].Unlocked = achUnlocked;
            }
        }

        Debug.Log( "Achievements loaded from Steam!" );
    }

    public void StoreAchievementsInSteam( SteamAPI api )
    {
        for ( int i = 0; i < achievements.Length; i++ )
        {
            // Only unlocked flags are sent; locked ones are skipped, so nothing here clears an
            // unlock already recorded in Steam.
            if(achievements[i].Unlocked) // if we've unlocked the achievement
            {
                string achName = "Ach_" + achievements[i].Type.ToString();

                bool success = api.UnlockAchievement(achName);

                if ( !success )
                {
                    Debug.LogWarning( "Error unlocking achievement " + achName + " in Steam" );
                }
            }
        }
    }
}
