/*
 * Confirms a pending purchase stored in GameSetupInfo.Purchase, which the car store or the
 * upgrades store fills before switching here. On activation it builds a localized message for the
 * purchase type and enables confirm only when the player can afford the price. Confirming charges
 * the money, applies the purchase, records stats, metrics and achievements, saves the user and
 * returns to the store the purchase came from. Paint job purchases only raise an assert.
 */
using System;

using UnityEngine;

public class NGUIConfirmPurchaseSaleScreen : NGUIBaseScreen
{
	public UILabel	messageLabel;
	
	public UIButton	backButton;
	public UIButton	confirmButton;
	
	public override ScreenType Type { get { return ScreenType.ConfirmPurchase; } }
	
	void Start ()
	{
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
		UIEventListener.Get(confirmButton.gameObject).onClick += OnConfirm;
	}
	
	public override void PostActivation()
	{
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		
		switch (purchase.Type)
		{
			case PurchaseType.Vehicle:
			{
				PrepareCarPurchaseScreen();
				
				break;
			}
			
			case PurchaseType.Upgrade:
			{
				PrepareUpgradePurchaseScreen();
				
				break;
			}
		
			case PurchaseType.Paintjob:
			{
				PreparePaintjobPurchaseScreen();
			
				break;
			}
			
			default:
			{
				DebugUtils.Assert(false, "Unknown purchase type! " + purchase.Type);
			
				break;
			}
		}
		
		var user = GameSetupInfo.Instance.User;

		// Affordability is rechecked here rather than trusted from the store, and it gates both
		// the confirm button and the A-button shortcut.
		bool enoughMoney = user.CareerProgress.MainCurrency >= purchase.Price;
		
		confirmButton.isEnabled = enoughMoney;
		
		SetCareerBackground(true);
	}

	protected override void UpdateScreenInputs()
	{
		if (timeSinceLastPress < 0.2f)
			return;
		
		// The A button obeys the same enabled state as the on-screen confirm button.
		if (aPressed && confirmButton.isEnabled)
		{
			OnConfirm(null);
			
			timeSinceLastPress = 0.0f;
		}
		
		if (bPressed)
		{
			OnGoBack(null);
			
			timeSinceLastPress = 0.0f;
		}
	}

	void PrepareCarPurchaseScreen()
	{
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		VehiclesTable.VehicleEntry carEntry = GameDatabase.Instance.Vehicles[purchase.Name];
		
		DebugUtils.Assert(carEntry != null,
			"Error! The vehicle to purchase (" + purchase.Name + ") couldn't be found in the vehicles table!");
		
		string aquisitionMsg = Localization.instance.Get("Confirm_Car_Aquisition");
		
		string carStr = Localization.instance.Get(carEntry.name);
		
		// The localized template takes the car name as {0} and the price as {1}.
		string fullMessage = string.Format(aquisitionMsg, carStr, purchase.Price);

		messageLabel.text = fullMessage;
	}
	
	void PrepareUpgradePurchaseScreen()
	{
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		// For upgrades, purchase.Name holds the car name and is used for both the upgrade lookup
		// and the vehicle lookup.
		UpgradesTable.UpgradeEntry upgradeEntry =
			GameDatabase.Instance.Upgrades.Get(purchase.Name, purchase.Upgrade, purchase.UpgradeLevel);

		VehiclesTable.VehicleEntry carEntry = GameDatabase.Instance.Vehicles[purchase.Name];
		
		DebugUtils.Assert(upgradeEntry != null, "Error! The upgrade to purchase is wrong!");
		
		string aquisitionMsg = Localization.instance.Get("Confirm_Upgrade_Aquisition");
		
		string carStr = Localization.instance.Get(carEntry.name);
		string upgradeStr = EnumStrings.ToLocalizedString(upgradeEntry.type);

		// The level is shown one-based: buying the upgrade at level 0 displays level 1. Template
		// arguments are upgrade name, level, car and price.
		string fullMessage = string.Format(aquisitionMsg, upgradeStr, upgradeEntry.level + 1, carStr, purchase.Price);

		messageLabel.text = fullMessage;
	}
	
	void PreparePaintjobPurchaseScreen()
	{
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		VehiclesTable.VehicleEntry carEntry = GameDatabase.Instance.Vehicles[purchase.Name];
		PaintjobsTable.PaintjobEntry paintjobEntry =
			GameDatabase.Instance.Paintjobs.GetPaintjob(carEntry.name, purchase.PaintjobName);
		
		DebugUtils.Assert(paintjobEntry != null, "Error! The paintjob to purchase is wrong!");
		
		string aquisitionMsg = Localization.instance.Get("Confirm_Paintjob_Aquisition");
		
		string carStr = Localization.instance.Get(carEntry.name);
		
		string fullMessage = string.Format(aquisitionMsg, paintjobEntry.name, carStr, purchase.Price);

		messageLabel.text = fullMessage;
	}
	
	void ConfirmVehiclePurchase()
	{
		var gameSetupInfo = GameSetupInfo.Instance;
		var purchase = gameSetupInfo.Purchase;
		var user = gameSetupInfo.User;
		var garage = user.Garage;
		var careerInfo = user.CareerProgress;
		
		// Order matters here: money is taken, the car is added and selected, and only then are the
		// selected car's paint job and colour read back for the preview.
		careerInfo.SubstractMoney(purchase.Price);
		garage.AddVehicle(purchase.Name);
		garage.SelectOwnedCar(purchase.Name);

		string carName = garage.SelectedCarName;
		PaintjobsTable.PaintjobEntry paintjob =
			GameDatabase.Instance.Paintjobs.GetPaintjob(carName, garage.SelectedCarPaintjobName);

		// Falls back to the default paint job, as the car store does, when the garage's saved
		// paint job does not exist for this car.
		if (paintjob == null)
		{
			paintjob = GameDatabase.Instance.Paintjobs.GetDefaultPaintjob(carName);
		}

		Color mainColor = paintjob.colors[garage.SelectedCarColorIndex];
		Color secondaryColor = paintjob.secondaryColors[garage.SelectedCarColorIndex];
		
		string modelName = garage.SelectedCarPrefabName;

		MenusSceneController.CarVisualInfo carVisualInfo =
			new MenusSceneController.CarVisualInfo(modelName, paintjob, mainColor, secondaryColor);

		menuManager.SceneController.LoadCar(carVisualInfo);
		
		user.Stats.totalMoneySpent += purchase.Price;

		// The save comes after stats are updated, so the total spent is saved together with the
		// new car.
		user.Save();
		
		MetricsManager.Instance.RecordMetricsEvent(new CarPurchasedMetrics(carName, purchase.Price, user));
		
		AchievementsManager.Instance.VehiclePurchased(gameSetupInfo);
		
		menuManager.ChangeScreen(ScreenType.CareerMain);
	}
	
	void ConfirmUpgradePurchase()
	{
		var gameSetupInfo = GameSetupInfo.Instance;
		var purchase = gameSetupInfo.Purchase;
		var user = gameSetupInfo.User;
		var garage = user.Garage;
		var careerInfo = user.CareerProgress;
		
		careerInfo.SubstractMoney(purchase.Price);
		
		// Upgrade levels are stored per upgrade type on the selected car; buying level 2 stores 3,
		// the next level the store will offer.
		garage.SelectedCarUpgradeLevels[(int)purchase.Upgrade] = purchase.UpgradeLevel + 1;
		
		user.Stats.totalMoneySpent += purchase.Price;

		user.Save();

		MetricsManager.Instance.RecordMetricsEvent(new UpgradePurchasedMetrics(garage.SelectedCarName, purchase.Price,
			purchase.Upgrade, user));

		AchievementsManager.Instance.UpgradePurchased(gameSetupInfo);

		menuManager.ChangeScreen(ScreenType.UpgradesStore);
	}
	
	void ConfirmPaintjobPurchase()
	{
		DebugUtils.Assert(false, "Deprecated!");
	}

	/// <summary>
	/// Back returns to the store matching the purchase type, so the player lands where the purchase
	/// started.
	/// </summary>
	public void OnGoBack(GameObject go)
	{
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		
		switch (purchase.Type)
		{
			case PurchaseType.Vehicle:
			{
				menuManager.ChangeScreen(ScreenType.CarStore);
			
				break;
			}
			
			case PurchaseType.Upgrade:
			{
				menuManager.ChangeScreen(ScreenType.UpgradesStore);
			
				break;
			}
		
			case PurchaseType.Paintjob:
			{
				DebugUtils.Assert(false, "Deprecated! Paintjobs are now achieved by points or whatever, not purchased");
			
				break;
			}
			
			default:
			{
				DebugUtils.Assert(false, "Unknown purchase type! " + purchase.Type);
			
				break;
			}
		}
	}
	
	public void OnConfirm(GameObject go)
	{
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		
		switch (purchase.Type)
		{
			case PurchaseType.Vehicle:
			{
				ConfirmVehiclePurchase();
			
				break;
			}
			
			case PurchaseType.Upgrade:
			{
				ConfirmUpgradePurchase();
				
				break;
			}
		
			case PurchaseType.Paintjob:
			{
				ConfirmPaintjobPurchase();
				
				break;
			}
			
			default:
			{
				DebugUtils.Assert(false, "Unknown purchase type! " + purchase.Type);
			
				break;
			}
		}
	}
}
