/*
 * Screen that lists the player's career statistics in a scrolling panel: ten general values, two
 * rows per vehicle (time and distance) and one fastest lap per track. On the first activation,
 * GenerateStatLabels clones a sample row into the whole list and sets the name labels. Every
 * activation then calls FillStats to write the current values, so both methods rely on the same
 * row layout. Back returns to the Extras screen.
 */
using UnityEngine;

public class NGUIUserStatsScreen : NGUIBaseScreen
{
	/// <summary>
	/// Count of the fixed rows at the top; per-vehicle rows begin at this index, and track rows
	/// begin at NumGeneralStats + 2 * the vehicle count.
	/// </summary>
	private const int NumGeneralStats = 10;

	public UIButton backButton;

	public UIDraggablePanel draggablePanel;
	public Transform sampleItem;
	public UILabel sampleStatsTextLabel;
	public UILabel sampleStatsNumLabel;
	public float distBetweenItems = 25.0F;

	/// <summary>
	/// Value label of each row, in row order; built once and kept across activations, and null
	/// until the first GenerateStatLabels.
	/// </summary>
	private UILabel[] statsNumLabels;

	public override ScreenType Type
	{
		get { return ScreenType.UserStats; }
	}

	// Use this for initialization
	void Start()
	{
		Init();
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
	}
	
	public override void PostActivation()
	{
		base.PostActivation();
		
		SetCareerBackground(false);

		if(statsNumLabels == null)
			GenerateStatLabels();
		
		FillStats();
	}

	protected override void UpdateScreenInputs()
    {
        // Back and scrolling share one 0.2 second cooldown, which is reset after each use.
        if (timeSinceLastPress < 0.2F)
            return;
		
        if (bPressed || backPressed)
        {
            OnGoBack(null);
			timeSinceLastPress = 0.0F;	// To avoid too fast swiping across the screens
        }
		
        if (verticalAxis < -0.5f)
        {
			if(draggablePanel.verticalScrollBar != null)
			{
				float val = draggablePanel.verticalScrollBar.scrollValue;
				// Each step moves the scrollbar by 0.1 and clamps it to the 0..1 range, so ten
				// presses go from one end to the other.
				draggablePanel.verticalScrollBar.scrollValue = Mathf.Max(0.0F, val - 0.1F);
			}
			timeSinceLastPress = 0.0F;	// To avoid too fast swiping across the screens
        }
        else if (verticalAxis > 0.5f)
        {
			if(draggablePanel.verticalScrollBar != null)
			{
				float val = draggablePanel.verticalScrollBar.scrollValue;
				draggablePanel.verticalScrollBar.scrollValue = Mathf.Min(1.0F, val + 0.1F);
			}
			timeSinceLastPress = 0.0F;	// To avoid too fast swiping across the screens
        }
    }

	private void GenerateStatLabels()
	{
		Transform sampleItemParent = sampleItem.parent;

		VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
		TracksTable tracksTable = GameDatabase.Instance.Tracks;
		int numTracks = tracksTable.TrackSceneNames.Count;
		int numVehicles = vehiclesTable.VehicleNames.Count;
		// For example, 3 vehicles and 4 tracks give 10 + 6 + 4 = 20 rows; the sample row itself is
		// row 0.
		int numStatItems = NumGeneralStats + 2*numVehicles + numTracks;
		Vector3 nextItemLocalPos = sampleItem.localPosition;

		// First Create the game object hierarchy
		GameObject[] listItemGOs = new GameObject[numStatItems];
		listItemGOs[0] = sampleItem.gameObject;

		// Generate the rest of the items out of the sample one.
		for(int i = 1; i < numStatItems; i++)
		{
			GameObject lastItem = GameObject.Instantiate(sampleItem.gameObject) as GameObject;
			lastItem.transform.parent = sampleItemParent;
			
			// Rows step down by distBetweenItems, with an extra half step before the first vehicle
			// row and before the first track row, and a quarter step between vehicle pairs. With
			// 25 units, row 9 sits 225 below the sample, row 10 at 262.5, row 11 at 287.5 and row
			// 12 at 318.75.
			if(i == NumGeneralStats)	// Then add a little bit to divide the two groups.
				nextItemLocalPos += new Vector3(0, -0.5F * distBetweenItems, 0);
			else if(i == (NumGeneralStats + 2*numVehicles))
				nextItemLocalPos += new Vector3(0, -0.5F * distBetweenItems, 0);
			else if(i > (NumGeneralStats) && i < (NumGeneralStats + 2*numVehicles) && (i - NumGeneralStats) % 2 == 0)
				nextItemLocalPos += new Vector3(0, -0.25F * distBetweenItems, 0);
			nextItemLocalPos += new Vector3(0, -distBetweenItems, 0);

			lastItem.transform.localPosition = nextItemLocalPos;
			// Scale and rotation are copied from the sample so that clones placed under the same
			// parent look identical to it.
			lastItem.transform.localScale = sampleItem.localScale;
			lastItem.transform.localRotation = sampleItem.localRotation;
			listItemGOs[i] = lastItem;
		}
		
		UILabel[] statsTextLabels = new UILabel[numStatItems];
		statsNumLabels = new UILabel[numStatItems];

		for(int i = 0; i < numStatItems; ++i)
		{
			// There should be two labels per item
			UILabel[] items = listItemGOs[i].GetComponentsInChildren<UILabel>(true);
			// Rows without labels are skipped, which leaves their slots null.
			if(items == null || items.Length == 0)
				continue;

			DebugUtils.Assert(items.Length == 2, "There should be 2 labels per stat item!");
			// The two labels of a row are told apart by comparing their names with the sample's
			// text label; the other label receives the value.
			if(items[0].name == sampleStatsTextLabel.name) // The first is the one that has the stat's name
			{
				statsTextLabels[i] = items[0];
				statsNumLabels[i] = items[1];
			}
			else
			{
				statsTextLabels[i] = items[1];
				statsNumLabels[i] = items[0];
			}
		}

		Localization loc = Localization.instance;
		statsTextLabels[0].text = loc.Get("Stats_Total_Money_Spent");
		statsTextLabels[1].text = loc.Get("Stats_Time_Raced");
		statsTextLabels[2].text = loc.Get("Stats_Distance_Raced");
		statsTextLabels[3].text = loc.Get("Stats_Distance_Drifted");
		statsTextLabels[4].text = loc.Get("Stats_Longest_Drift");
		statsTextLabels[5].text = loc.Get("Stats_Total_Air_Time");
		statsTextLabels[6].text = loc.Get("Stats_Longest_Jump");
		statsTextLabels[7].text = loc.Get("Stats_Total_Time_Boosting");
		statsTextLabels[8].text = loc.Get("Stats_Num_PowerUps_Used");
		statsTextLabels[9].text = loc.Get("Stats_PowerUps_Recieved");

		for(int i = 0; i < numVehicles; ++i)
		{
			string carName = loc.Get(vehiclesTable.VehicleNames[i]);

			// Each per-car key is a format string whose {0} receives the localized car name; time
			// goes in the even row and distance in the odd row after it.
			string statString = string.Format(loc.Get("Stats_Time_Raced_Per_Car"), carName);
			statsTextLabels[NumGeneralStats + 2*i].text = statString;
			
			statString = string.Format(loc.Get("Stats_Dist_Raced_Per_Car"), carName);
			statsTextLabels[NumGeneralStats + 2*i + 1].text = statString;
		}

		for(int i = 0; i < numTracks; ++i)
		{
			string trackName = loc.Get(tracksTable.TrackSceneNames[i]);
			string text = string.Format(loc.Get("Stats_Fastest_Lap_In"), trackName);
			statsTextLabels[NumGeneralStats + 2*numVehicles + i].text = text;
		}
	}

	private void FillStats()
	{
		UserStats stats = GameSetupInfo.Instance.User.Stats;

		statsNumLabels[0].text = stats.totalMoneySpent.ToString();
		// Times pass through TimeToStringHMS, distances show two decimals with a metre suffix, and
		// the jump and boost totals show two decimals in seconds.
		statsNumLabels[1].text = string.Format("{0}", Utils.TimeToStringHMS(stats.timeRaced));
		statsNumLabels[2].text = string.Format("{0:0.00} m", stats.distanceRaced);
		statsNumLabels[3].text = string.Format("{0:0.00} m", stats.distanceDrifted);
		statsNumLabels[4].text = string.Format("{0:0.00} m", stats.longestDrift);
		statsNumLabels[5].text = string.Format("{0}", Utils.TimeToStringHMS(stats.totalTimeInAir));
		statsNumLabels[6].text = string.Format("{0:0.00} secs", stats.longestJump);
		statsNumLabels[7].text = string.Format("{0:0.00} secs", stats.totalTimeBoosting);
		statsNumLabels[8].text = string.Format("{0}", stats.powerUpsUsed);
		statsNumLabels[9].text = string.Format("{0}", stats.powerUpsReceived);

		VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
		int numVehicles = vehiclesTable.VehicleNames.Count;
		// Index i of timeRacedPerCar and distanceRacedPerCar must line up with VehicleNames, the
		// order used when the rows were labelled.
		for(int i = 0; i < numVehicles; ++i)
		{
			statsNumLabels[NumGeneralStats + 2*i].text = 
				string.Format("{0}", Utils.TimeToStringHMS(stats.timeRacedPerCar[i]));
			statsNumLabels[NumGeneralStats + 2*i + 1].text = 
				string.Format("{0:0.00} m", stats.distanceRacedPerCar[i]);
		}

		// All left are Fastest Lap Stats
		TracksTable tracksTable = GameDatabase.Instance.Tracks;
		for(int i = 0, imax = tracksTable.TrackSceneNames.Count; i < imax; ++i)
		{
			// Lap times above 1000 are shown as a dash; the others show the localized car name in
			// brackets before the formatted time.
			if(stats.fastestsLaps[i].fastestLapTime > 1000.0F)
				statsNumLabels[NumGeneralStats + 2*numVehicles + i].text = "-";
			else
			{
				string carName = Localization.instance.Get(stats.fastestsLaps[i].carUsed);
				string lapTime = Utils.TimeToString(stats.fastestsLaps[i].fastestLapTime);
				statsNumLabels[NumGeneralStats + 2*numVehicles + i].text = 
					string.Format("({0}) {1}", carName, lapTime);
			}
		}
	}

	public void OnGoBack(GameObject obj)
	{
		menuManager.ChangeScreen(ScreenType.Extras);
	}
}
