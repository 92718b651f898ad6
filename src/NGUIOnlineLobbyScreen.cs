/*
 * Lets the local player pick a car, paintjob and colour while waiting in an online lobby, and
 * shows the lobby's players, track, countdown and state. On activation it reads the car shown in
 * the menu scene into three indices, loads that car and reports the choice to the lobby with
 * UpdateLocalPlayerInfo; each selection handler repeats that report after changing an index. The
 * private properties turn those indices into names, paintjob entries and colours through the game
 * database, wrapping the paintjob and colour indices into range as they are read. Lobby updates
 * are subscribed between PostActivation and DeactivateScreen, and online cancellation while
 * enabled, which returns to the main menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIOnlineLobbyScreen : NGUIBaseScreen
{
	public const int SceneIndexForOnline = 2;
	
	public UIButton exitButton;
	public UIButton nextCarButton;
	public UIButton prevCarButton;
	public UIButton colorButton;
	public UIButton paintjobButton;
	public UILabel infoLabel;
	public UILabel countdownLabel;
	/// <summary>
	/// UpdateLobbyInfo fills one pair of labels per player and blanks the rest, so it assumes the
	/// lobby never holds more players than these arrays have slots.
	/// </summary>
	public UILabel[] playerNames = new UILabel[8];
	public UILabel[] playerCars = new UILabel[8];
	public UISprite trackSprite;
	public CarStatsController carStats;

	private OnlineLobby lobby;
	/// <summary>
	/// vehicleIndex indexes VehicleNames, paintjobIndex indexes that car's paintjob list, and
	/// colorIndex indexes the paintjob's colour arrays.
	/// </summary>
	private int vehicleIndex;
	private int paintjobIndex;
	private int colorIndex;

	/// <summary>
	/// These are the unlocked paintjob indices for the current car, refilled by
	/// UpdateBackgroundCar; OnChangePaintjob cycles only through these.
	/// </summary>
	private List<int> availablePaintjobIndexes = new List<int>();
	/// <summary>
	/// ScreenUpdate compares against this so the info label is rewritten only when the lobby state
	/// changes.
	/// </summary>
	private OnlineLobbyState lastLobbyState = OnlineLobbyState.PlayerNotInRace;

	public override ScreenType Type
	{
		get { return ScreenType.LobbyScreen; }
	}

	string VehiclePrefab
	{
		get
		{
			VehiclesTable vehTable = GameDatabase.Instance.Vehicles;
					
			VehiclesTable.VehicleEntry entry = vehTable[this.VehicleName];	
			string vehiclePrefab = string.Empty;
			
			if(entry != null) 
				vehiclePrefab = entry.model; 
			else 
				DebugUtils.Assert(false, "Invalid vehicle?! " + this.VehicleName);

			return vehiclePrefab;
		}
	}
	
	string VehicleName
	{
		get
		{
			VehiclesTable vehTable = GameDatabase.Instance.Vehicles;
			
			string vehicleName = vehTable.VehicleNames[this.vehicleIndex];
			return vehicleName;
		}
	}
	
	string PaintjobName
	{
		get
		{
			PaintjobsTable paintTable = GameDatabase.Instance.Paintjobs;
			List<string> paintjobNames = paintTable.GetVehiclePaintjobs(this.VehicleName);
			if(paintjobNames.Count > 0)
			{
				// make sure the paintjob index is within bounds since we might be reusing it from another car
				paintjobIndex = paintjobIndex % paintjobNames.Count;
				// The modulo above also writes back to the field, so reading this property changes
				// state: index 5 on a car with 3 paintjobs becomes 2 and stays 2.
				string name = paintjobNames[paintjobIndex];
				return name;
			}
			
			DebugUtils.Assert(false, "Couldn't find the paintjobs for the current car [" + this.VehicleName + "]");
			return string.Empty;
		}
	}
	
	PaintjobsTable.PaintjobEntry Paintjob
	{
		get
		{
			PaintjobsTable paintTable = GameDatabase.Instance.Paintjobs;
			return paintTable.GetPaintjob(this.VehicleName, this.PaintjobName);
		}
	}
	
	string PaintjobTextureName
	{
		get 
		{
			return this.Paintjob.textureDiffuse;
		}
	}
	
	string PaintjobReflectionTextureName
	{
		get 
		{
			return this.Paintjob.textureReflection;
		}
	}
	
	Color VehicleColor
	{
		get
		{
			PaintjobsTable.PaintjobEntry paintjob = this.Paintjob;
			
			// Default color is white
			Color c = Color.white;
			
			if(paintjob != null)
			{
				// make sure the color index is within bounds since we might be reusing it from another car
				colorIndex = colorIndex % paintjob.colors.Length;
				c = paintjob.colors[colorIndex];
			}
			return c;
		}
	}
	
	Color VehicleSecondaryColor
	{
		get
		{
			PaintjobsTable.PaintjobEntry paintjob = this.Paintjob;
			
			// Default color is black
			Color c = Color.black;
			
			if(paintjob != null)
			{
				// make sure the color index is within bounds since we might be reusing it from another car
				colorIndex = colorIndex % paintjob.colors.Length;
				c = paintjob.secondaryColors[colorIndex];
			}
			return c;
		}
	}
	
	static int NumVehicles
	{
		get
		{
			VehiclesTable vehTable = GameDatabase.Instance.Vehicles;
			return vehTable.VehicleNames.Count;
		}
	}
	
	int NumPaintjobs
	{
		get
		{
			PaintjobsTable paintTable = GameDatabase.Instance.Paintjobs;
			List<string> paintjobNames = paintTable.GetVehiclePaintjobs(this.VehicleName);
			return paintjobNames.Count;
		}
	}

	static int NumColors
	{
		get
		{
			const int kColorsPercar = 8; //needs to match the shader setup
			return kColorsPercar;
		}
	}	
	
	void Start()
	{
		Init();

		UIEventListener.Get(exitButton.gameObject).onClick += OnExit;
		UIEventListener.Get(nextCarButton.gameObject).onClick += OnSelectNextCar;
		UIEventListener.Get(prevCarButton.gameObject).onClick += OnSelectPrevCar;
		UIEventListener.Get(colorButton.gameObject).onClick += OnChangeColor;
		UIEventListener.Get(paintjobButton.gameObject).onClick += OnChangePaintjob;

		// Once the fade-in ends, the car is rebuilt, which also refreshes the stats and the
		// paintjob button.
		FinishedFadingIn += OnFinishedFadingIn;
	}

	void OnEnable()
	{
		OnlineManager.Instance.StateCancelledEvent += OnOnlineStateCancelled;
	}

	void OnDisable()
	{
		OnlineManager.Instance.StateCancelledEvent -= OnOnlineStateCancelled;
	}

	public override void PostActivation()
	{
		base.PostActivation();
		SetCareerBackground(false);

		// The lobby must be set before any handler runs; UpdateLobbyInfo and ScreenUpdate check it
		// for null, but the selection handlers use it directly.
		this.lobby = OnlineManager.Instance.Lobby;
		
		// The indices must be read from the menu scene first, because UpdateBackgroundCar and the
		// lobby report derive the prefab, paintjob and colours from them.
		GetMenuSceneCarInfo();
		UpdateBackgroundCar();
		
		this.lobby.UpdateLocalPlayerInfo(this.vehicleIndex, paintjobIndex, this.VehicleColor, this.VehicleSecondaryColor);
		
		UpdateLobbyInfo();
		
		// Paired with the removal in DeactivateScreen, so each activation adds one handler.
		this.lobby.LobbyUpdatedEvent += OnLobbyUpdated;

		switch(lobby.State)
		{
			case OnlineLobbyState.PlayerNotInRace: this.infoLabel.text = Localization.instance.Get("Race_Currently_In_Progress"); break;
			case OnlineLobbyState.FinalCountdown: this.infoLabel.text = Localization.instance.Get("Countdown"); break;
			default: this.infoLabel.text = Localization.instance.Get("Accepting_New_Players"); break;
		} 
		// Recording the state here keeps ScreenUpdate from rewriting the same label on the next
		// frame.
		lastLobbyState = lobby.State;
	}

	public override void DeactivateScreen ()
	{
		base.DeactivateScreen();
		this.lobby.LobbyUpdatedEvent -= OnLobbyUpdated;
	}

	public override bool ChangeSceneIndex(ref int sceneIndex)
	{
		sceneIndex = NGUIOnlineLobbyScreen.SceneIndexForOnline;
		return true;
	}

	protected override void ScreenUpdate()
	{
		if(this.lobby != null && (this.lobby.State == OnlineLobbyState.AcceptingNewPlayers || this.lobby.State == OnlineLobbyState.FinalCountdown))
		{
			// The lobby timer is rounded to whole seconds, so 4.6 shows "5".
			int timeRemaining = Mathf.RoundToInt(this.lobby.Timer);
			this.countdownLabel.text = timeRemaining.ToString();
		}
		else
			this.countdownLabel.text = "-";
		
		if(this.lobby != null && lastLobbyState != lobby.State)
		{
			switch(lobby.State)
			{
				case OnlineLobbyState.PlayerNotInRace: this.infoLabel.text = Localization.instance.Get("Race_Currently_In_Progress"); break;
				case OnlineLobbyState.FinalCountdown: this.infoLabel.text = Localization.instance.Get("Countdown"); break;
				default: this.infoLabel.text = Localization.instance.Get("Accepting_New_Players"); break;
			} 
			lastLobbyState = lobby.State;
		}
	}

	protected override void UpdateScreenInputs ()
	{
		const float timeForNextPress = 0.2f;
		// The checks below are independent, so several inputs in one frame can all fire, and each
		// one resets the repeat delay.
		if(this.timeSinceLastPress < timeForNextPress) return;
		
		if(this.bPressed || this.backPressed)
		{
			OnExit(null);
			this.timeSinceLastPress = 0.0f;
		}
		if(this.xPressed)
		{
			OnChangeColor(null);
			this.timeSinceLastPress = 0.0f;
		}
		if(this.yPressed)
		{
			OnChangePaintjob(null);
			this.timeSinceLastPress = 0.0f;
		}
		if(this.aPressed)
		{
			OnShowStats(null);
			this.timeSinceLastPress = 0.0f;
		}
		if(this.horizontalAxis < -0.5f)
		{
			OnSelectPrevCar(null);
			this.timeSinceLastPress = 0.0f;
			// Refreshing here makes the local player's car label show the new vehicleIndex without
			// waiting for a lobby update.
			UpdateLobbyInfo();
		}
		if(this.horizontalAxis > 0.5f)
		{
			OnSelectNextCar(null);
			this.timeSinceLastPress = 0.0f;
			UpdateLobbyInfo();
		}
	}

	void UpdateLobbyInfo()
	{
		if(this.lobby == null)
			return;
		
		VehiclesTable vehTable = GameDatabase.Instance.Vehicles;
		Localization loc = Localization.instance;

		List<OnlinePlayerInfo> players = this.lobby.Players;

		int i = 0;
		// In the local player's row, the car comes from vehicleIndex rather than from the CarIndex
		// in the lobby's player list.
		int localPlayerIndex = this.lobby.GetLocalPlayerIndex();
		
		for(; i < players.Count; ++i)
		{
			this.playerNames[i].text = players[i].Name;
			
			if(i != localPlayerIndex)
				this.playerCars[i].text = loc.Get(vehTable.VehicleNames[players[i].CarIndex]);
			else
				this.playerCars[i].text = loc.Get(vehTable.VehicleNames[this.vehicleIndex]);
		}
		
		// i carries over from the first loop: with 3 players, slots 0 to 2 are filled and slots 3
		// to 7 get dashes.
		for(; i < this.playerNames.Length; ++i)
		{
			this.playerNames[i].text = "-";
			this.playerCars[i].text = "-";
		}
		string trackLevelName = this.lobby.Track;
		TracksTable tracksTable = GameDatabase.Instance.Tracks;
		TracksTable.TrackEntry trackEntry = tracksTable[trackLevelName];
		// An unknown track leaves the previous sprite in place.
		if(trackEntry != null)
		{
			this.trackSprite.spriteName = trackEntry.trackImage + "_small";
		}

	}

	void GetMenuSceneCarInfo()
	{
		// An unknown prefab falls back to vehicle 0, and a paintjob or colour not found in the
		// lists falls back to index 0; colours must match exactly.
		MenusSceneController sceneController = menuManager.SceneController;
		MenusSceneController.CarVisualInfo carInfo = sceneController.GetUserCar();
		VehiclesTable vehTable = GameDatabase.Instance.Vehicles;
		PaintjobsTable paintTable = GameDatabase.Instance.Paintjobs;
		
		//cache stuff out
		vehicleIndex = vehTable.GetVehicleIndexFromPrefab(carInfo.prefabName);
		if (vehicleIndex < 0)
		{
			vehicleIndex = 0;
		}
		
		string vehicleName = vehTable.VehicleNames[vehicleIndex];
		List<string> paintjobNames = paintTable.GetVehiclePaintjobs(vehicleName);
		string usedPaintjob = carInfo.paintjob.name;
		paintjobIndex = 0;
		for(int i = 0; i < paintjobNames.Count; ++i)
		{
			if(paintjobNames[i] == usedPaintjob)
			{
				paintjobIndex = i;
				break;
			}
		}
		
		// Indexing paintjobNames here requires the car to have at least one paintjob.
		PaintjobsTable.PaintjobEntry paintjob = paintTable.GetPaintjob(vehicleName, paintjobNames[paintjobIndex]);
		colorIndex = 0;

		if(paintjob != null)
		{
			for(int i = 0; i < paintjob.colors.Length; ++i)
			{
				if(paintjob.colors[i] == carInfo.color)
				{
					colorIndex = i;
					break;
				}
			}
		}
	}

	// Setup how the car looks
	void UpdateBackgroundCar()
	{
		string vehiclePrefab = VehiclePrefab;
		PaintjobsTable.PaintjobEntry paintjob = this.Paintjob;
		
		Color color = this.VehicleColor;
		Color secondaryColor = this.VehicleSecondaryColor;
		
		MenusSceneController sceneController = menuManager.SceneController;
		sceneController.LoadCar(new MenusSceneController.CarVisualInfo(vehiclePrefab, paintjob, color, secondaryColor));

		this.carStats.UpdateCarStats(this.VehicleName);

		PaintjobsTable paintTable = GameDatabase.Instance.Paintjobs;
		paintTable.GetListOfUnlockedPaintjobIndexessForVehicle(VehicleName, ref availablePaintjobIndexes);
		// The paintjob button is enabled only when more than one paintjob is unlocked.
		this.paintjobButton.isEnabled = availablePaintjobIndexes.Count > 1;
	}
	
	public void OnExit(GameObject obj)
	{
		OnlineManager onlineMgr = OnlineManager.Instance;
		// The screen change happens in OnOnlineStateCancelled once the manager raises
		// StateCancelledEvent, not here.
		onlineMgr.CancelCurrentOperation();

		MenusSceneController sceneController = menuManager.SceneController;
		sceneController.LoadUserCar();
	}
	
	public void OnSelectNextCar(GameObject obj)
	{
		// Moving forward wraps around, so with 10 vehicles index 9 goes to 0. The paintjob resets
		// because its index belonged to the previous car, while colorIndex is kept and wrapped
		// when read.
		this.vehicleIndex = (this.vehicleIndex + 1) % NumVehicles;
		this.paintjobIndex = 0;
		
		UpdateBackgroundCar();
		this.lobby.UpdateLocalPlayerInfo(this.vehicleIndex, paintjobIndex, this.VehicleColor, this.VehicleSecondaryColor);
	}

	public void OnSelectPrevCar(GameObject obj)
	{
		--this.vehicleIndex;
		if(this.vehicleIndex < 0)
			this.vehicleIndex = NumVehicles - 1;
		
		this.paintjobIndex = 0;
		
		UpdateBackgroundCar();
		this.lobby.UpdateLocalPlayerInfo(this.vehicleIndex, paintjobIndex, this.VehicleColor, this.VehicleSecondaryColor);
	}

	public void OnChangePaintjob(GameObject obj)
	{
		int numPaintjobs = this.availablePaintjobIndexes.Count;
		if(numPaintjobs > 1)
		{
			int indexInList = 0;
			// This finds the current paintjob's position in the unlocked list. If it is absent,
			// the loop ends at numPaintjobs and the modulo wraps to the first entry. Example: with
			// list {0,2,5} and current 2, the position is 1, so the next paintjob is 5.
			for(; indexInList < numPaintjobs; ++indexInList)
			{
				if(this.paintjobIndex == this.availablePaintjobIndexes[indexInList])
					break;
			}
			indexInList = (indexInList + 1) % numPaintjobs;	
			
			this.paintjobIndex = this.availablePaintjobIndexes[indexInList];
			UpdateBackgroundCar();
		}
		else
		{
			// our paintjob is the only one available, so the index is 0
			this.paintjobIndex = 0;
		}
		// This runs in both branches, so the lobby is told the current choice even when nothing
		// changed.
		this.lobby.UpdateLocalPlayerInfo(this.vehicleIndex, paintjobIndex, this.VehicleColor, this.VehicleSecondaryColor);
	}
	
	public void OnChangeColor(GameObject obj)
	{
		// NumColors is fixed at 8, but VehicleColor wraps by the paintjob's actual colour count:
		// with 5 colours, index 6 reads colour 1.
		this.colorIndex = (this.colorIndex + 1) % NumColors;
		
		MenusSceneController sceneController = menuManager.SceneController;
		// Only the colours change, so the loaded car is recoloured rather than reloaded.
		sceneController.ChangeCarColor(this.VehicleColor, this.VehicleSecondaryColor);
		this.lobby.UpdateLocalPlayerInfo(this.vehicleIndex, paintjobIndex, this.VehicleColor, this.VehicleSecondaryColor);
	}

	public void OnShowStats(GameObject obj)
	{
		this.carStats.HideStats(!this.carStats.Hidden);
	}

	public void OnPrepareForLaunch(OnlineManager onlineMgr)
	{

	}

	public void OnLaunchGame(OnlineManager onlineMgr)
	{

	}

	public void OnOnlineStateCancelled(OnlineManager onlineMgr, OnlineState state)
	{
		// Any cancellation reported while this screen is enabled leads to the main menu, including
		// the one OnExit requests.
		menuManager.ChangeScreen(ScreenType.MainMenu);
	}

	public void OnLobbyUpdated(OnlineLobby lobby)
	{
		UpdateLobbyInfo();
	}

	public void OnFinishedFadingIn(BaseScreen screen)
	{
		UpdateBackgroundCar();
	}
}
