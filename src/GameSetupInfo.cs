/*
 * Holds the single shared description of the next race: game and race type, track, laps,
 * difficulty, car class and the ordered list of player slots, plus holders for results, targets
 * and purchases. The static constructor builds the instance, and its constructor fills in a
 * quick-race default; the Fill and Generate methods then overwrite that for career, quick, online,
 * tutorial or stats-gathering runs. Most fills follow one order: set race fields and CarClass, put
 * human or network players into Players, call GenerateAIPlayers to top the list up to NumPlayers,
 * then reset Results and regenerate RaceTargets. Career, tutorial and default setups put the human
 * in slot 0, and AI names and upgrade budgets are picked by slot index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameSetupInfo
{
    private static  GameSetupInfo instance;
    /// <summary>
    /// Seeded from UnityEngine.Random.seed when the instance is built; internal, so other types in
    /// the assembly can use it.
    /// </summary>
    internal static  System.Random rand;

    private GameSetupInfo()
    {
        rand = new System.Random(Random.seed);
        // These holders must exist before GenerateDefaultSetupInfo runs, since it clears Players
        // and writes into DifficultyInfo.
        Players =  new List<PlayerSetupInfo>();
        DifficultyInfo = new DifficultyConfig();
        Results = new RaceResultsInfo();
        RaceTargets = new RaceTargetsInfo();
        Purchase = new PurchaseInfo();
        // Stays null until GenerateStatsGatheringSetupInfo reads the stats file.
        StatsGatheringSetupInfo = null;

        GenerateDefaultSetupInfo();
    }


    static GameSetupInfo()
    {
        // The instance is built first, so its constructor seeds rand from whatever Random.seed
        // held before the time-based seed below is assigned.
        instance = new GameSetupInfo();
        // This generates a different seed in all instances of the game
        long now = System.DateTime.Now.ToBinary();
        // DateTime.ToBinary gives a 64-bit tick-based value. The cast keeps its low 32 bits, which
        // differ from run to run.
        Random.seed = (int)now;
    }


    public static GameSetupInfo Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Must be set before the career, tutorial and online fills, which read its name, input type,
    /// garage or career progress.
    /// </summary>
    public UserInfo User {get;set;}
    /// <summary>
    /// Episode to load when in Career mode
    /// </summary>
    /// <value>The episode.</value>
    public int CareerEpisode {get;set;}
    /// <summary>
    /// Event index to load in the career mode
    /// </summary>
    /// <value>The index of the career event.</value>
    public int CareerEventIndex {get;set;}


    /// <summary>
    /// Name of the level to load:
    /// If Quick Race: name of the selected level
    /// If Career mode: name of the track 
    /// </summary>
    public string LevelName {get;set;}
    public bool LoadMenuScene {get;set;}

    public GameType GameType {get;set;}
    public RaceType RaceType {get;set;}

	/// <summary>
	/// Type of the Vehicle class. For carrer, the class will be specified with the race type.
	/// </summary>
	/// <value>The type of the car class.</value>
	public VehicleClass CarClass {get;set;}

    /// <summary>
    /// Number of laps.
    /// If it's Career, the value will be fetch from the info on the race/career.
    /// If it's Quick Race, this setting will be used.
    /// </summary>
    /// <value>The number of laps.</value>
    public int NumLaps {get;set;}
    /// <summary>
    /// The default and career fills edit this object in place, but the online fills replace it with
    /// the Easy preset.
    /// </summary>
    public  DifficultyConfig DifficultyInfo {get;private set;}
	/// <summary>
	/// Initial time for Time Attack races
	/// Vary between 30.0f and 20.0f
	/// </summary>
	/// <value>The time attack initial time.</value>
	public float TimeAttackInitialTime {get;set;}

    /// <summary>
    /// Number of players in the race
    /// </summary>
    public int NumPlayers {get;set;}
    /// <summary>
    /// Amount of money to spend in AI upgrades
    /// </summary>
    public int MaxUpgradesMoney {get;set;}
    /// <summary>
    /// The players.
    /// </summary>
    public List<PlayerSetupInfo> Players {get;private set;}
    /// <summary>
    /// Recounted on every access by scanning Players and asking BaseInputController.IsLocalPlayer
    /// about each input type.
    /// </summary>
    public int NumLocalHumanPlayers
    {
        get
        {
            int count = 0;
            for (int i = 0; i < Players.Count; i++)
            {
                if (BaseInputController.IsLocalPlayer(Players[i].InputType))
                {
                    count++;
                }
            }
            return count;
        }
    }

    public  RaceResultsInfo Results {get;private set;}
    public RaceTargetsInfo RaceTargets {get;private set;}
    
    /// <summary>
    /// Car or upgrade that is being bought
    /// </summary>
    /// <value>The purchase.</value>
    public PurchaseInfo Purchase {get;private set;}
    /// <summary>
    /// Custom Track Info
    /// </summary>
    /// <value>The track info.</value>
    public TrackEditorInfo TrackInfo {get;private set;}

    public StatsGatheringInfo StatsGatheringSetupInfo {get;private set;}

    public void GenerateDefaultSetupInfo()
    {
        // User is replaced before the player loop, so the User != null test below sees this fresh
        // user.
        User = new UserInfo("Player", 0);
        CareerEpisode = 0;
        CareerEventIndex = 0;

        
        GameType = GameType.QuickRace;
        RaceType = RaceType.Race;
        CarClass = VehicleClass.C;
        LevelName = string.Empty;
        LoadMenuScene = false;

        DifficultyInfo.Difficulty = 0.5f;
        DifficultyInfo.MaxOffsetUp = 0.4f; 
        DifficultyInfo.MaxOffsetDown = 0.25f;
        DifficultyInfo.TargetsOffset = 0.0f;
		
        NumLaps = 1;
        // NumPlayers is the target that GenerateAIPlayers fills to, so defaults end up with one
        // human slot and seven AI slots, with no upgrade money.
        NumPlayers = GameConstants.MaxPlayersPerRace;
        MaxUpgradesMoney = 0;
		TimeAttackInitialTime = GameConstants.MaxTimeAttackInitialTime;

        Players.Clear();
        // Generate the default human player
        string vehicleName = "Beetle";
        // With numPlayers at 1, only slot 0 is built here, and it takes its input type from User;
        // GenerateAIPlayers creates the other slots.
        int numPlayers = 1;
        PlayerSetupInfo playerInfo = null;
        for (int i = 0; i < numPlayers; i++)
        {
            playerInfo = new PlayerSetupInfo();
            playerInfo.Name = "Player " + (i+1);
            if (i == 0)
            {
                playerInfo.InputType = User != null ? User.InputType : PlayerSetupInfo.DefaultPlayerInputType;
            }
            else
            {
                playerInfo.InputType = (InputType)((int)InputType.AI + i - 1);
            }
            VehiclesTable.VehicleEntry vehicle = GameDatabase.Instance.Vehicles[vehicleName];
            // Default colours come from the first paintjob listed for the vehicle and are indexed
            // by slot, so slot 0 reads entry 0 of both colour arrays.
            PaintjobsTable.PaintjobEntry defaultPaintjob = GameDatabase.Instance.Paintjobs.GetPaintjob(vehicleName, GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(vehicleName)[0]);
            playerInfo.VehicleInfo.VehicleColor = defaultPaintjob.colors[i]; ;
            playerInfo.VehicleInfo.SecondaryColor = defaultPaintjob.secondaryColors[i]; ;
			playerInfo.VehicleInfo.VehicleName = vehicle.name;
            playerInfo.VehicleInfo.VehiclePrefab = vehicle.model;
            Players.Add(playerInfo);
        }

        // Generate AI players alongside 
        GenerateAIPlayers();

        TrackInfo = new TrackEditorInfo();
        TrackInfo.filename = "temp.track";
    }

    /// <summary>
    /// Generates AI opponents for quick races
    /// </summary>
    public void GenerateAIPlayers()
    {
        // AI cars are drawn only from CarClass, so callers set CarClass before this call. The
        // assert fires when that class has no vehicles.
        List<VehiclesTable.VehicleEntry> vehiclesInClass = GameDatabase.Instance.Vehicles.GetCarsOfClass(CarClass);
        DebugUtils.Assert(vehiclesInClass.Count > 0, "Error! There are no vehicles of the same class as " + CarClass);


        // Names are pooled for NumPlayers and fetched by slot index, so an AI in slot 3 gets pool
        // name 3 whatever the earlier slots contain.
        AIPlayerNames.PoolPlayerNames(NumPlayers);

        // Appends until the list reaches NumPlayers. Existing slots are kept, and nothing is added
        // if the list is already that long.
        while (Players.Count < NumPlayers)
        {
            PlayerSetupInfo playerInfo = new PlayerSetupInfo();
            playerInfo.Name = AIPlayerNames.GetPoolName(Players.Count);
            playerInfo.InputType = InputType.AI;

            // The integer Range excludes its maximum, so the index is always a valid position in
            // vehiclesInClass.
            int vehicleClassIndex = UnityEngine.Random.Range(0, vehiclesInClass.Count);
            playerInfo.VehicleInfo.VehicleName = vehiclesInClass[vehicleClassIndex].name;
            playerInfo.VehicleInfo.VehiclePrefab = vehiclesInClass[vehicleClassIndex].model;
            playerInfo.VehicleInfo.Paintjob = SelectRandomPaintjob(playerInfo.VehicleInfo.VehicleName);

            Color color, secondaryColor;
            VehicleSetupInfo.PickRandomColor(this, playerInfo.VehicleInfo, out color, out secondaryColor);
            playerInfo.VehicleInfo.VehicleColor = color;
            playerInfo.VehicleInfo.SecondaryColor = secondaryColor;

            // Reset upgrades (to level 0)
            playerInfo.VehicleInfo.ResetUpgrades();
            // Create random upgrades for AI players
            if (MaxUpgradesMoney > 0)
            {
                // The budget share is looked up by the slot the AI is about to fill: slots 0 to 2
                // get the full budget and slot 7 gets half. For example, MaxUpgradesMoney 1000 at
                // slot 5 gives 0.7 × 1000 = 700, truncated to int.
                float percentMoney = GameConstants.UpgradesMoneyPerAIPlayerIndex[Players.Count];
                int aiMoney = (int)(MaxUpgradesMoney * percentMoney);
                GenerateUpgradesForAIPlayer(playerInfo, aiMoney);
            }

            Players.Add(playerInfo);
        }
    }

    /// <summary>
    /// Generates new race targets if necessary
    /// </summary>
    public void GenerateRaceTargets()
    {
        // Targets are cleared first, so race types other than TimeTrial and TimeAttack end up with
        // none.
        RaceTargets.Clear();

        switch (RaceType)
        {
            case RaceType.TimeTrial:
                RaceTargets.GenerateTargetTimesForTimeTrial(this);
                break;
            case RaceType.TimeAttack:
                // TimeAttack fills no target list; it only recomputes TimeAttackInitialTime from
                // the current difficulty.
                CalculateTimeAttackInitialTime();
                break;
        }

    }

    /// <summary>
    /// Generates a default race settings for the tutorial
    /// </summary>
    public void GenerateTutorialSetupInfo()
    {
        GameType = GameType.Tutorial;
        RaceType = RaceType.Race;
        CarClass = VehicleClass.C;
        LevelName = "tutorial";
        LoadMenuScene = false;
        NumLaps = 3;
        // A single-slot, three-lap race with no AI generated. User must already be set, because
        // its name and input type are read below.
        NumPlayers = 1;
        MaxUpgradesMoney = 0;

        Players.Clear();

        // Generate the human player
        string vehicleName = "Beetle";

        PlayerSetupInfo playerInfo = new PlayerSetupInfo();
        playerInfo.Name = User.Name;
        playerInfo.InputType = User.InputType;
        VehiclesTable.VehicleEntry vehicle = GameDatabase.Instance.Vehicles[vehicleName];
        PaintjobsTable.PaintjobEntry defaultPaintjob = GameDatabase.Instance.Paintjobs.GetPaintjob(vehicleName, GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(vehicleName)[0]);
        playerInfo.VehicleInfo.VehicleColor = defaultPaintjob.colors[0]; ;
        playerInfo.VehicleInfo.SecondaryColor = defaultPaintjob.secondaryColors[0]; ;
        playerInfo.VehicleInfo.VehicleName = vehicle.name;
        playerInfo.VehicleInfo.VehiclePrefab = vehicle.model;
        Players.Add(playerInfo);

        // Results.Reset receives this setup only after Players holds its final list.
        Results.Reset(this);
    }

    private void CalculateTimeAttackInitialTime()
    {
        // Difficulty is clamped to 0..1 and lerped from 30 down to 20 seconds, so harder races
        // start with less time. For example, 0.4 gives 30 + (20 − 30) × 0.4 = 26 seconds.
        float difficulty = Mathf.Clamp01(DifficultyInfo.Difficulty);
        TimeAttackInitialTime = Mathf.Lerp(GameConstants.MaxTimeAttackInitialTime, GameConstants.MinTimeAttackInitialTime, difficulty);
    }

    private string SelectRandomPaintjob(string vehicleName)
    {
        // Weights of 3:2:1 favour Classic. Classic is assumed to exist for every car; only
        // Pearlescent and Matte are checked against the table.
        string[] paintjobs = { "Classic", "Pearlescent", "Matte" };
        float[] paintjobProbs = { 3.0f, 2.0f, 1.0f };

        PaintjobsTable paintjobsTable = GameDatabase.Instance.Paintjobs;
        bool[] paintjobsPresent = { true, true, true };
        paintjobsPresent[1] = paintjobsTable.GetPaintjob(vehicleName, paintjobs[1]) != null;
        paintjobsPresent[2] = paintjobsTable.GetPaintjob(vehicleName, paintjobs[2]) != null;

        // Calculate sum of probabilities given the paintjobs that do exist
        float sumProbs = 0.0f;
        // With all three present the total is 6; if Matte is missing it is 5.
        for (int i = 0; i < 3; i++)
        {
            if (paintjobsPresent[i])
            {
                sumProbs += paintjobProbs[i];
            }
        }

        // Select a random number between 0.0 and the sum of probabilities
        // Select a paintjob based on probabilities
        float selected = Random.Range(0.0f, sumProbs);
        // The draw walks the cumulative weights. With a total of 6, a value below 3 picks Classic,
        // below 5 Pearlescent, and otherwise Matte. Absent paintjobs add nothing and cannot be
        // chosen.
        float current = 0;
        // The float Range can return the upper bound itself; no bucket is then passed, the index
        // stays 0, and Classic is returned.
        int selectedPaintjobIndex = 0;
        for (int i = 0; i < paintjobProbs.Length; i++)
        {
            if (paintjobsPresent[i])
            {
                current += paintjobProbs[i];
                if (selected < current)
                {
                    selectedPaintjobIndex = i;
                    break;
                }
            }
        }


        return paintjobs[selectedPaintjobIndex];
    }

    /// <summary>
    /// Sets all the relevant info required from the career progress's RaceInfo grabbed from the database
    /// </summary>
    /// <param name="raceInfo">Race info.</param>
    public void FillRaceInfo(CareerProgressTable.CareerRaceEntry raceInfo)
    {
        LoadMenuScene = false;
        CareerEpisode = raceInfo.episode;
        CareerEventIndex = raceInfo.eventPos;
        LevelName = raceInfo.track;

        GameType = GameType.Career;
        RaceType = raceInfo.raceType;
        // A numPlayers of zero or less in the career entry means the per-event default, e.g. 8 for
        // Race and 1 for TimeTrial.
        NumPlayers = raceInfo.numPlayers <= 0 ? NumPlayersForEventType(RaceType) : raceInfo.numPlayers;
        NumLaps = NumLapsForRaceType(RaceType, raceInfo.track);
        // AI difficulty follows the user's career skill rather than a preset, so User and its
        // CareerProgress must be set.
        DifficultyInfo.Difficulty = User.CareerProgress.Skill;
        DifficultyInfo.MaxOffsetUp = 0.4f; 
        DifficultyInfo.MaxOffsetDown = 0.25f;
        DifficultyInfo.TargetsOffset = 0.0f;
		
        MaxUpgradesMoney = raceInfo.upgradesMoney;
        Players.Clear();

        // Players was just cleared, so the career human is added as slot 0 before any AI.
        FillInHumanPlayerFromCareer();

        int episode = raceInfo.episode;
        // Episodes map to classes in pairs: 0–1 C, 2–3 B, 4–5 A, and 6 or later S. This must
        // happen before GenerateAIPlayers, which draws AI cars from CarClass.
        if (episode < 2)
        {
            CarClass = VehicleClass.C;
        }
        else if (episode < 4)
        {
            CarClass = VehicleClass.B;
        }
        else if (episode < 6)
        {
            CarClass = VehicleClass.A;
        }
        else
        {
            CarClass = VehicleClass.S;
        }

        GenerateAIPlayers();

        Results.Reset(this);
        // Runs last, against the fully filled setup.
        GenerateRaceTargets();
    }
	
    public void FillQuickRaceInfo()
    {
		
        // Get the vehicle class for the player's car, and generate new AI players
        CarClass = GameDatabase.Instance.Vehicles[Players[0].VehicleInfo.VehicleName].carClass;
        // CarClass was just taken from slot 0's car. Every AI slot is dropped and rebuilt for that
        // class, while non-AI slots stay in place.
        Players.RemoveAll(p => p.InputType == InputType.AI);
        GenerateAIPlayers();

        Results.Reset(this);
        GenerateRaceTargets();
    }

    public void FillOnlineRace(OnlineLobby lobby)
    {
        LoadMenuScene = false;

        GameType = GameType.Online;
        RaceType = RaceType.Race;

        LevelName = lobby.Track;
        // Starts at S and is lowered in the loop to any smaller VehicleClass among the lobby's
        // cars; AI opponents then use that class.
        CarClass = VehicleClass.S;

        DifficultyConfig diffInfo;
        GameConstants.GetRaceScriptParamsFromDifficulty(QuickRaceDifficulty.Easy, out diffInfo);
        DifficultyInfo = diffInfo;

        NumLaps = NumLapsForRaceType(RaceType.Race, LevelName);
        // NumPlayers is the full race size, so GenerateAIPlayers fills whatever slots the lobby
        // leaves empty.
        NumPlayers = GameConstants.MaxPlayersPerRace;
        MaxUpgradesMoney = 0;

        VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
        PaintjobsTable paintjobsTable = GameDatabase.Instance.Paintjobs;
        Players.Clear();
        for (int i = 0; i < lobby.Players.Count; i++)
        {
            OnlinePlayerInfo onlinePlayer = lobby.Players[i];

            PlayerSetupInfo playerInfo = new PlayerSetupInfo();
            // The player whose SteamId matches the lobby's own id takes the local user's input
            // type; everyone else is driven as Online.
            bool isLocal = onlinePlayer.SteamId == lobby.PlayerSteamId;
            playerInfo.Name = onlinePlayer.Name;
            playerInfo.InputType = isLocal ? User.InputType : InputType.Online;
			string vehicleName = vehiclesTable.VehicleNames[onlinePlayer.CarIndex];
            playerInfo.VehicleInfo.VehicleName = vehicleName;
            playerInfo.VehicleInfo.VehiclePrefab = vehiclesTable[vehicleName].model;
            playerInfo.VehicleInfo.VehicleColor = onlinePlayer.CarColor;
            playerInfo.VehicleInfo.SecondaryColor = onlinePlayer.SecondaryCarColor;
            string paintjobName = paintjobsTable.GetVehiclePaintjobs(vehicleName)[onlinePlayer.PaintjobIndex];
            playerInfo.VehicleInfo.Paintjob = paintjobName;
            Players.Add(playerInfo);

            // Pick the minimum class from the cars
            VehicleClass carClass = vehiclesTable.GetVehicleClass(vehicleName);
            if (carClass < CarClass)
            {
                CarClass = carClass;
            }
        }

        GenerateAIPlayers();
        Results.Reset(this);
        GenerateRaceTargets();
    }

    public void FillOnlineRace(GameSetupInfoMessage message, OnlinePlayerInfo localPlayerInfo)
    {
        LoadMenuScene = false;

        GameType = GameType.Online;
        RaceType = RaceType.Race;

        LevelName = message.trackName;
        CarClass = VehicleClass.S;

        DifficultyConfig diffInfo;
        GameConstants.GetRaceScriptParamsFromDifficulty(QuickRaceDifficulty.Easy, out diffInfo);
        DifficultyInfo = diffInfo;

        NumLaps = NumLapsForRaceType(RaceType.Race, LevelName);
        // At most MaxPlayersPerRace entries are used, and NumPlayers equals that count. Each entry
        // adds one slot, so GenerateAIPlayers adds no AI here.
        int numMessagePlayers = Mathf.Min(message.players.Length, GameConstants.MaxPlayersPerRace);
        NumPlayers = numMessagePlayers;
        MaxUpgradesMoney = 0;

        VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
        PaintjobsTable paintjobsTable = GameDatabase.Instance.Paintjobs;
        int numVehicles = vehiclesTable.VehicleNames.Count();
        Players.Clear();
        for (int i = 0; i < numMessagePlayers; i++)
        {
            PlayerInfoMessage playerMessage = message.players[i];

            PlayerSetupInfo playerInfo = new PlayerSetupInfo();
            bool isLocal = false;
            // With no local player info, every entry is treated as remote.
            if (localPlayerInfo != null)
            {
                isLocal = playerMessage.userId == localPlayerInfo.SteamId;
            }

			string vehicleName;

            if (!isLocal)
            {
                playerInfo.Name = playerMessage.name;
                playerInfo.InputType = InputType.Online;
                // Remote vehicle and paintjob indices outside their ranges fall back to 0, e.g. a
                // vehicleIndex of -1 or equal to the vehicle count picks the first vehicle.
                int vehicleIndex = (playerMessage.vehicleIndex >= 0 && playerMessage.vehicleIndex < numVehicles) ? playerMessage.vehicleIndex : 0;
                vehicleName = vehiclesTable.VehicleNames[vehicleIndex];
                playerInfo.VehicleInfo.VehicleName = vehicleName;
                playerInfo.VehicleInfo.VehiclePrefab = vehiclesTable[vehicleName].model;
                playerInfo.VehicleInfo.VehicleColor = playerMessage.color;
                playerInfo.VehicleInfo.SecondaryColor = playerMessage.secondaryColor;
                List<string> paintjobs = paintjobsTable.GetVehiclePaintjobs(vehicleName);
                int paintjobIndex = (playerMessage.paintjobIndex >= 0 && playerMessage.paintjobIndex < paintjobs.Count) ? playerMessage.paintjobIndex : 0;
                string paintjobName = paintjobs[paintjobIndex];
                playerInfo.VehicleInfo.Paintjob = paintjobName;
            }
            else
            {
                // The local player's name, car, colours and paintjob come from localPlayerInfo,
                // not from the message entry.
                playerInfo.Name = localPlayerInfo.Name;
                playerInfo.InputType = User.InputType;
                vehicleName = vehiclesTable.VehicleNames[localPlayerInfo.CarIndex];
                playerInfo.VehicleInfo.VehicleName = vehicleName;
                playerInfo.VehicleInfo.VehiclePrefab = vehiclesTable[vehicleName].model;
                playerInfo.VehicleInfo.VehicleColor = localPlayerInfo.CarColor;
                playerInfo.VehicleInfo.SecondaryColor = localPlayerInfo.SecondaryCarColor;
                string paintjobName = paintjobsTable.GetVehiclePaintjobs(vehicleName)[localPlayerInfo.PaintjobIndex];
                playerInfo.VehicleInfo.Paintjob = paintjobName;
            }

            Players.Add(playerInfo);

            // Pick the minimum class from the cars
			VehicleClass carClass = vehiclesTable.GetVehicleClass(vehicleName);
            if (carClass < CarClass)
            {
                CarClass = carClass;
            }
        }

        GenerateAIPlayers();
        Results.Reset(this);
        GenerateRaceTargets();
    }
    private void FillInHumanPlayerFromCareer()
    {
        PaintjobsTable.PaintjobEntry paintjob;
        Color color;
        Color secondaryColor;
        // The garage's selected paintjob and colour index are resolved first; a paintjob not in
        // the table falls back to the car's default.
        GetPaintjobAndColor(User.Garage.SelectedCarName, User.Garage.SelectedCarPaintjobName, User.Garage.SelectedCarColorIndex, out paintjob, out color, out secondaryColor);

        // Human player must always be the first one 
        PlayerSetupInfo playerInfo = new PlayerSetupInfo();
        playerInfo.Name = User.Name;
        playerInfo.InputType = User.InputType;
        playerInfo.VehicleInfo.VehicleName = User.Garage.SelectedCarName;
        playerInfo.VehicleInfo.VehiclePrefab = User.Garage.SelectedCarPrefabName;
        playerInfo.VehicleInfo.Paintjob = paintjob.name;
        playerInfo.VehicleInfo.VehicleColor = color;
        playerInfo.VehicleInfo.SecondaryColor = secondaryColor;
        // Replaces slot 0 when the list has entries and adds otherwise. FillRaceInfo clears the
        // list beforehand, so it takes the add path there.
        if (Players.Count == 0)
        {
            Players.Add(playerInfo);
        }
        else
        {
            Players[0] = playerInfo;
        }

        // Assign player upgrades
        playerInfo.VehicleInfo.AssignUpgrades(User.Garage.SelectedCarInfo);
    }

    /// <summary>
    /// Generates random upgrades for AI players
    /// Picks random affordable upgrades until none can be bought with the remaining money
    /// </summary>
    private void GenerateUpgradesForAIPlayer(PlayerSetupInfo playerInfo, int money)
    {
        UpgradesTable upgrades = GameDatabase.Instance.Upgrades;
        int maxUpgradeLevel = GameConstants.MaxUpgradeLevel;
        string vehicleName = playerInfo.VehicleInfo.VehicleName;

        int curMoney = money;
        // The starting deck holds one level-0 entry per upgrade type, for each value from 0 to
        // UpgradeType.Count − 1.
        List<UpgradesTable.UpgradeEntry> candidateUpgrades = new List<UpgradesTable.UpgradeEntry>((int)UpgradeType.Count);
        for (int i = 0; i < (int)UpgradeType.Count; i++)
        {
            UpgradeType type = (UpgradeType)i;
            UpgradesTable.UpgradeEntry upgradeEntry = upgrades.Get(vehicleName, type, 0);
            DebugUtils.Assert(upgradeEntry != null, "Coudln't find upgrade for " + vehicleName + " upgrade " + type + " level " + 0 );
            candidateUpgrades.Add(upgradeEntry);
        }

        // Remove upgrades that cannot be bought
        RemoveUnaffordableUpgrades(candidateUpgrades, curMoney);

        // While we can still buy upgrades
        while (candidateUpgrades.Count > 0)
        {
            // Pick a random upgrade from the filtered deck
            int index = UnityEngine.Random.Range(0, candidateUpgrades.Count);
            UpgradesTable.UpgradeEntry upgrade = candidateUpgrades[index];
            candidateUpgrades.RemoveAt(index);

            // Get the relevant update info
            int upgradeIndex = (int)upgrade.type;
            // Buying an entry of level n sets that type's level to n + 1.
            int nextLevel = upgrade.level + 1;

            // Assign upgrade
            playerInfo.VehicleInfo.UpgradeLevels[upgradeIndex] = nextLevel;
            // Every remaining candidate was filtered to a price no higher than curMoney, so this
            // never drops below zero.
            curMoney -= upgrade.price;

            // Check if we can upgrade it even more
            // If so, grab the upgrade and add it to the candidates
            if (nextLevel < maxUpgradeLevel)
            {
                // With MaxUpgradeLevel at 1, buying level 0 gives nextLevel 1, which fails the
                // test above, so each upgrade type is bought at most once per AI.
                UpgradesTable.UpgradeEntry nextUpgradeEntry = upgrades.Get(vehicleName, upgrade.type, nextLevel);
                DebugUtils.Assert(nextUpgradeEntry != null, "Coudln't find upgrade for " + vehicleName + " upgrade " + upgrade.type + " level " + nextLevel);
                candidateUpgrades.Add(nextUpgradeEntry);
            }

            // For example, 500 left with candidates priced 300 and 600 leaves only the 300 one.
            // The loop ends when no price fits.
            RemoveUnaffordableUpgrades(candidateUpgrades, curMoney);
        }
    }

    private void RemoveUnaffordableUpgrades(List<UpgradesTable.UpgradeEntry> listUpgrades,  int money)
    {
        // Walks backwards so RemoveAt does not shift entries still to be checked. A price equal to
        // the money is kept.
        for (int i = listUpgrades.Count - 1; i >= 0; i--)
        {
            if (listUpgrades[i].price > money)
            {
                listUpgrades.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Out the paintjob and colors using the specified carName, skinName and colorIndex.
    /// </summary>
    /// <param name="carName">Car name.</param>
    /// <param name="skinName">Skin name.</param>
    /// <param name="colorIndex">Color index.</param>
    /// <param name="paintjob">Paintjob.</param>
    /// <param name="col">Col.</param>
    /// <param name="secondaryCol">Secondary col.</param>
    private void GetPaintjobAndColor (string carName, string skinName, int colorIndex, out PaintjobsTable.PaintjobEntry paintjob, out Color col, out Color secondaryCol)
    {
        paintjob = GameDatabase.Instance.Paintjobs.GetPaintjob(carName, skinName);
        if (paintjob == null)
        {
            paintjob = GameDatabase.Instance.Paintjobs.GetDefaultPaintjob(carName);
        }
        // colorIndex indexes the resolved paintjob's colors and secondaryColors arrays in
        // parallel, so it must be valid for both.
        col = paintjob.colors[colorIndex];
        secondaryCol = paintjob.secondaryColors[colorIndex];
    }

    public void GenerateStatsGatheringSetupInfo()
    {
        // Keeps an existing User and creates a placeholder only when none exists.
        if (User == null)
        {
            User = new UserInfo("Player", 0);
        }
        GameType = GameType.QuickRace;
        RaceType = RaceType.StatsGathering;
        LevelName = "test_track";
        LoadMenuScene = false;

        NumLaps = 1;
        NumPlayers = 1;
        TimeAttackInitialTime = GameConstants.MaxTimeAttackInitialTime;

        Players.Clear();
        StatsGatheringSetupInfo = new StatsGatheringInfo();
        // The single bot's vehicle name comes from this file's car value, and no AI players are
        // generated for this mode.
        StatsGatheringSetupInfo.ReadFromFile("stats.txt");
        PlayerSetupInfo playerInfo = new PlayerSetupInfo();
        playerInfo.Name = "Bot";
        playerInfo.InputType = InputType.StatsGathering;
        playerInfo.VehicleInfo.VehicleColor = Color.red;
        playerInfo.VehicleInfo.SecondaryColor = Color.black;
        playerInfo.VehicleInfo.VehicleName = StatsGatheringSetupInfo.car;
        Players.Add(playerInfo);
    }

    public static int NumPlayersForEventType(RaceType raceType)
    {
        switch (raceType)
        {
            case RaceType.Race:
                return 8;
            case RaceType.Elimination:
                return 8;
            case RaceType.Evade:
                return 8;
            case RaceType.TimeTrial:
                return 1;
            case RaceType.TimeAttack:
                return 1;
            case RaceType.StatsGathering:
                return 1;
            default:
                // An unlisted race type asserts and then falls through to MaxPlayersPerRace.
                DebugUtils.Assert(false, "Invalid race type: " + raceType);
                break;
        }
        return GameConstants.MaxPlayersPerRace;
    }
    public static int NumLapsForRaceType(RaceType raceType, string trackName)
    {
        int numLaps = 1;
        switch (raceType)
        {
            case RaceType.Race:
                TracksTable tracks = GameDatabase.Instance.Tracks;
                // Only Race reads its lap count from the track table; a track missing from the
                // table logs a warning and gets 3 laps. Other types use fixed counts.
                TracksTable.TrackEntry trackInfo = tracks[trackName];
                if (trackInfo != null)
                {
                    numLaps = trackInfo.numLapsRace;
                }
                else
                {
                    numLaps = 3;
                    Debug.LogWarning("Error! Couldn't find info about " + trackName + " on the tracks database!");
                }
                break;
            case RaceType.Elimination:
                numLaps = 5;
                break;
            case RaceType.TimeTrial:
                numLaps = 1;
                break;
            case RaceType.Evade:
                numLaps = 5;
                break;
            case RaceType.TimeAttack:
                numLaps = 2;
                break;
            case RaceType.StatsGathering:
                numLaps = 1;
                break;
            default:
                // Unknown types assert and keep the initial 1 lap.
                DebugUtils.Assert(false, "Unknown race type: " + raceType);
                break;
        }
        return numLaps;
    }
}
