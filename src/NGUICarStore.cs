/*
 * Runs the career car store: the player browses vehicles, previews paint jobs and colours, and
 * either selects an owned car or starts a purchase. PostActivation restores the garage's saved
 * car, colour and paint job, then SelectCar loads the 3D preview and FillInControlsWithVehicleInfo
 * updates the stat bars, labels and buy/select button. currVehicle, currColorIndex and
 * currPaintjobIndex are shared by every handler and are read again when a car is confirmed. Buying
 * only records the pending purchase in GameSetupInfo and hands control to the confirm-purchase
 * screen, which reads it back.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class NGUICarStore : NGUIBaseScreen
{
	private const string SelectCarStr = "Select";
	private const string BuyCarStr = "Buy_Car";
	

	public UIButton	backButton;
	public UIButton	colorButton;
	public UIButton	paintjobButton;
	public UIButton	selectBuyCarButton;
	public UIButton	selectPrevCar;
	public UIButton	selectNextCar;

	public UILabel	lockedLabel;
	public UILabel	lockedStarsLabel;
	public UILabel	carNameLabel;
	public UILabel	carPriceLabel;

	public AudioClip	changeCarSound;
	public AudioClip	wrongCarSound;

	public UIStatBarController	accelerationBar;
	public UIStatBarController	topSpeedBar;
	public UIStatBarController	handlingBar;
	public UIStatBarController	weightBar;
	public UIStatBarController	driftBar;
	public UIStatBarController	boostBar;

	public float	timeToChangeBarValues = 0.5f;
	
	public float	changeCarSoundVolume = 1.0f;
	public float	wrongCarSoundVolume = 1.0f;

	UILabel	selectBuyButtonLabel;

	/// <summary>
	/// Filled by the paintjobs table with the indexes of this car's unlocked paint jobs; only its
	/// count is used here, to decide whether the paint job button is enabled.
	/// </summary>
	List<int>	availablePaintjobIndexes = new List<int>();

	VehiclesTable.VehicleEntry	currVehicle;

	int currColorIndex = 0;
	int currPaintjobIndex = 0;

	public override ScreenType Type { get { return ScreenType.CarStore; } }


	/// <summary>
	/// Maps currPaintjobIndex onto the current car's paint job list, wrapping it with the modulo so
	/// an index carried over from another car still lands in range (index 5 with 3 paint jobs gives
	/// 2); a car with no paint jobs yields an empty name.
	/// </summary>
	string CurrentPaintjobName
	{
		get
		{
			List<string> paintjobs = GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(currVehicle.name);
			
			if (paintjobs.Count == 0)
			{
				return string.Empty;
			}
			
			int index = currPaintjobIndex % paintjobs.Count;

			return paintjobs[index];
		}
	}


	void Start ()
	{
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
		UIEventListener.Get(colorButton.gameObject).onClick += OnChangeColor;
		UIEventListener.Get(paintjobButton.gameObject).onClick += OnChangePaintjob;
		UIEventListener.Get(selectBuyCarButton.gameObject).onClick += OnSelectBuyCar;
		UIEventListener.Get(selectPrevCar.gameObject).onClick += OnSelectPrevCar;
		UIEventListener.Get(selectNextCar.gameObject).onClick += OnSelectNextCar;

		// The paint job button state is refreshed again once the fade-in finishes, in
		// OnFinishedFadingIn.
		FinishedFadingIn += OnFinishedFadingIn;
	}
	
	public override void PostActivation()
	{
		base.PostActivation();

		UserInfo user = GameSetupInfo.Instance.User;
		GarageInfo garage = user.Garage;
		
		currColorIndex = garage.SelectedCarColorIndex;
		// The paint job is stored as a position in the car's paint job list, because the handlers
		// cycle through that list by index.
		currPaintjobIndex = GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(garage.SelectedCarName).IndexOf(garage.SelectedCarPaintjob.name);
		
		SelectCar(garage.SelectedCarName, garage.SelectedCarPaintjobName, currColorIndex);
		
		GameDatabase db = GameDatabase.Instance;

		// currVehicle is set only after SelectCar, which works from the car name alone;
		// FillInControlsWithVehicleInfo below reads currVehicle, so it must come after this
		// lookup.
		currVehicle = db.Vehicles[garage.SelectedCarName];
		
		DebugUtils.Assert(currVehicle != null, "Error retrieving info from the database for the selected vehicle");

		FillInControlsWithVehicleInfo();
		
		lockedLabel.gameObject.SetActive(false);
		lockedStarsLabel.gameObject.SetActive(false);
		
		timeSinceLastPress = 0.0f;

		SetCareerBackground(true);
	}
	
	protected override void UpdateScreenInputs()
	{
		// Buttons are debounced at 0.2 seconds; stick movement has its own gate below, based on
		// timeSinceLastMove.
		if (timeSinceLastPress < 0.2f)
			return;
		
		if (Input.GetKey(KeyCode.D))
		{
			// Holding D with both Shift and Control adds 1000 to career money and refreshes the
			// displayed amount. timeSinceLastPress is not reset here, so the money is added on
			// every update for as long as the keys are held.
			if ((Input.GetKey(KeyCode.LeftShift) ||
			     Input.GetKey(KeyCode.RightShift)) &&
				(Input.GetKey(KeyCode.LeftControl) ||
				 Input.GetKey(KeyCode.RightControl)))
			{
				UserInfo user = GameSetupInfo.Instance.User;
				
				user.CareerProgress.AddMoney(1000);
				
				CareerMoney = user.CareerProgress.MainCurrency;
			}
		}
		
		if (aPressed)
		{
			OnSelectBuyCar(null);
			
			timeSinceLastPress = 0.0f;
		}
		
		if (bPressed)
		{
			OnGoBack(null);
		
			timeSinceLastPress = 0.0f;
		}
		
		if (yPressed)
		{
			OnChangePaintjob(null);
			
			timeSinceLastPress = 0.0f;
		}
		
		if (xPressed)
		{
			OnChangeColor(null);
			
			timeSinceLastPress = 0.0f;
		}
		
		if (timeSinceLastMove < timeToChangeControl)
			return;
			
		// The horizontal axis must pass 0.5 either way to change car. The change sound plays only
		// on this path, not on button clicks.
		if (horizontalAxis < -0.5f)
		{
			OnSelectPrevCar(null);
			
			timeSinceLastMove = 0.0f;
			
			if (changeCarSound != null)
			{
				NGUITools.PlaySound(changeCarSound, changeCarSoundVolume);
			}
		}
		else if (horizontalAxis > 0.5f)
		{
			OnSelectNextCar(null);
			
			timeSinceLastMove = 0.0f;
		
			if (changeCarSound != null)
			{
				NGUITools.PlaySound(changeCarSound, changeCarSoundVolume);
			}
		}
	}
	
	void SelectCar(string carName, string skin, int colorIndex)
	{
		VehiclesTable.VehicleEntry vehicle = GameDatabase.Instance.Vehicles[carName];
		string modelName = vehicle.model;

		// If the requested paint job is not found, the car's default paint job is used, so the
		// preview always has colour arrays to read from.
		PaintjobsTable.PaintjobEntry paintjob = GameDatabase.Instance.Paintjobs.GetPaintjob(carName, skin);

		if (paintjob == null)
		{
			paintjob = GameDatabase.Instance.Paintjobs.GetDefaultPaintjob(carName);
		}

		// The same colour index selects both the main and the secondary colour, so the two arrays
		// are read in parallel.
		Color mainColor = paintjob.colors[colorIndex];
		Color secondaryColor = paintjob.secondaryColors[colorIndex];

		MenusSceneController.CarVisualInfo carVisualInfo =
			new MenusSceneController.CarVisualInfo(modelName, paintjob, mainColor, secondaryColor);

		menuManager.SceneController.LoadCar(carVisualInfo);
		
		PaintjobsTable PaintjobsTable = GameDatabase.Instance.Paintjobs;
	
		PaintjobsTable.GetListOfUnlockedPaintjobIndexessForVehicle(carName, ref availablePaintjobIndexes);
		
		// Paint job cycling only makes sense with more than one unlocked paint job, so the button
		// is disabled at one or none.
		paintjobButton.isEnabled = availablePaintjobIndexes.Count > 1;
	}

	void FillInControlsWithVehicleInfo()
	{
		// The button's child label is looked up once and cached for later refreshes.
		if (selectBuyButtonLabel == null)
		{
			selectBuyButtonLabel = selectBuyCarButton.GetComponentInChildren<UILabel>();
		}

		// Each stat bar animates toward the new car's value over timeToChangeBarValues seconds.
		accelerationBar.ChangeBarValue(currVehicle.statAcceleration, timeToChangeBarValues, true);
		topSpeedBar.ChangeBarValue(currVehicle.statTopSpeed, timeToChangeBarValues, true);
		handlingBar.ChangeBarValue(currVehicle.statHandling, timeToChangeBarValues, true);
		weightBar.ChangeBarValue(currVehicle.statWeight, timeToChangeBarValues, true);
		driftBar.ChangeBarValue(currVehicle.statDrifting, timeToChangeBarValues, true);
		boostBar.ChangeBarValue(currVehicle.statBoost, timeToChangeBarValues, true);
		
		carNameLabel.text = Localization.instance.Get(currVehicle.name);
		
		UserInfo user = GameSetupInfo.Instance.User;
		GarageInfo garage = user.Garage;
		
		if (!garage.VehicleOwned(currVehicle.name))
		{
			carPriceLabel.text = currVehicle.price.ToString() + " " + Localization.instance.Get("Credits");
			
			selectBuyButtonLabel.text = Localization.instance.Get(BuyCarStr);

			// Car classes are compared as integers: a car is buyable only when its class is at or
			// below the player's highest unlocked class.
			bool available = (int)currVehicle.carClass <= (int)user.HighestClassUnlocked;
			
			selectBuyCarButton.isEnabled = available;
			lockedLabel.gameObject.SetActive(!available);
		}
		else
		{
			carPriceLabel.text = Localization.instance.Get("In_Garage");

			selectBuyButtonLabel.text = Localization.instance.Get(SelectCarStr);

			selectBuyCarButton.isEnabled = true;
			lockedLabel.gameObject.SetActive(false);
		}
		
		// Hides any "not enough" indicator left by a failed purchase attempt whenever the shown
		// car changes.
		lockedStarsLabel.gameObject.SetActive(false);
	}
	
	public void OnGoBack(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.CareerMain);
	}
	
	/// <summary>
	/// Owned cars are selected and saved at once; unowned cars go to the confirmation screen only
	/// when the player has enough money and the car's class is unlocked, otherwise the locked label
	/// and error sound show.
	/// </summary>
	public void OnSelectBuyCar(GameObject go)
	{
		UserInfo user = GameSetupInfo.Instance.User;
		GarageInfo garage = user.Garage;
		
		if (garage.VehicleOwned(currVehicle.name))
		{
			// select car
			
			garage.SelectOwnedCar(currVehicle.name);
			// Colour and paint job are written to the garage after the car is selected, and the
			// user is saved before leaving the screen.
			garage.SetColorIndex(currColorIndex);
			
			garage.SetPaintjob(CurrentPaintjobName);
			
			user.Save();

			menuManager.ChangeScreen(ScreenType.CareerMain);
			
			// the extra sound
			
			UIButtonSound buttonSound = selectBuyCarButton.GetComponent<UIButtonSound>();
			
			if (buttonSound != null && buttonSound.audioClip != null)
			{
				NGUITools.PlaySound(buttonSound.audioClip, buttonSound.volume);
			}
		}
		else
		{
			// check if enough money and the class is unlocked
			
			if (user.CareerProgress.MainCurrency >= currVehicle.price && (int)currVehicle.carClass <= (int)user.HighestClassUnlocked)
			{
				// Stores the car as the pending purchase; the confirm-purchase screen reads it to
				// build its message and to charge the price.
				GameSetupInfo.Instance.Purchase.SetCarPurchase(currVehicle);
				
				menuManager.ChangeScreen(ScreenType.ConfirmPurchase);

				// the extra sound
				
				UIButtonSound buttonSound = selectBuyCarButton.GetComponent<UIButtonSound>();
				
				if (buttonSound != null && buttonSound.audioClip != null)
				{
					NGUITools.PlaySound(buttonSound.audioClip, buttonSound.volume);
				}
			}
			else
			{
				// lockedStarsLabel stays visible until the next FillInControlsWithVehicleInfo call
				// hides it.
				lockedStarsLabel.gameObject.SetActive(true);

				if (wrongCarSound != null)
				{
					NGUITools.PlaySound(wrongCarSound, wrongCarSoundVolume);
				}
			}
		}
	}
	
	public void OnSelectPrevCar(GameObject go)
	{
		// Keeps currPaintjobIndex, which CurrentPaintjobName wraps against the new car's list.
		// OnSelectNextCar resets the index to 0 instead.
		currVehicle = GameDatabase.Instance.Vehicles.GetPrevVehicle(currVehicle);
		
		SelectCar(currVehicle.name, CurrentPaintjobName, currColorIndex);

		FillInControlsWithVehicleInfo();
	}
	
	public void OnSelectNextCar(GameObject go)
	{
		currVehicle = GameDatabase.Instance.Vehicles.GetNextVehicle(currVehicle);
		
		currPaintjobIndex = 0;
		
		SelectCar(currVehicle.name, CurrentPaintjobName, currColorIndex);
		
		FillInControlsWithVehicleInfo();
	}
	
	public void OnChangeColor(GameObject go)
	{
		string skin = CurrentPaintjobName;
		
		PaintjobsTable.PaintjobEntry paintjob = GameDatabase.Instance.Paintjobs.GetPaintjob(currVehicle.name, skin);
		
		if (paintjob == null)
		{
			paintjob = GameDatabase.Instance.Paintjobs.GetDefaultPaintjob(currVehicle.name);
		}
		

		// Cycles the colour and wraps at the end of the paint job's colour list, e.g. index 2 of 3
		// colours becomes 0.
		currColorIndex = (currColorIndex + 1) % paintjob.colors.Length;

		SelectCar(currVehicle.name, skin, currColorIndex);
	}
	
	public void OnChangePaintjob(GameObject go)
	{
		// skin/paint/color
		
		List<string> paintjobs = GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(currVehicle.name);
		
		// Cycles through every paint job the car has, not only the unlocked ones. With one or
		// none, the index resets and the preview is left as it is.
		if (paintjobs.Count <= 1)
		{
			currPaintjobIndex = 0;
			return;
		}

		currPaintjobIndex = (currPaintjobIndex + 1) % paintjobs.Count;
				
		SelectCar(currVehicle.name, paintjobs[currPaintjobIndex], currColorIndex);
	}
	
	public void OnFinishedFadingIn(BaseScreen screen)
	{
		PaintjobsTable PaintjobsTable = GameDatabase.Instance.Paintjobs;
		
		PaintjobsTable.GetListOfUnlockedPaintjobIndexessForVehicle(currVehicle.name, ref availablePaintjobIndexes);
		
		paintjobButton.isEnabled = availablePaintjobIndexes.Count > 1;
	}
}
