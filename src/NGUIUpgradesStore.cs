/*
 * Menu screen that lets the player browse the seven upgrade types for the selected car one at a
 * time, see the price or purchased state, preview the stat change and start a purchase.
 * currentUpgrade picks which upgradesButtons object is active and which table entry is shown.
 * Every change of selection goes through SetUpUpgradeLevelButtons, which reads the car's level and
 * refreshes the price, description and stat bars. Only level 0 can be bought; buying hands the
 * entry to GameSetupInfo's Purchase and switches to the confirmation screen.
 */
using System;
using UnityEngine;

public class NGUIUpgradesStore : NGUIBaseScreen
{
	public UIButton backButton;
	
	public UIButton nextUpgradeButton;
	
	public UIButton prevUpgradeButton;

	/// <summary>
	/// One object per upgrade type, indexed by the UpgradeType value cast to int; the wrap-around
	/// in OnNextUpgrade and OnPrevUpgrade and the loop in PostActivation assume exactly seven
	/// entries.
	/// </summary>
	public GameObject[] upgradesButtons = new GameObject[7];

	public UIButton purchaseButton;	
	
	public UILabel priceNumLabel;
	public UILabel descriptionLabel;

	public UISprite moneyBg;
	public UISprite purchasedBg;

	public Color boughtLevelColor = new Color(0.1f, 0.3f, 1.0f, 1.0f);
	public Color disabledLevelColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	public AudioClip changeUpgradeSound;	
	public float changeUpgradeSoundVolume = 1.0F;
	public AudioClip cantPurchaseSound;
	public float cantPurchaseSoundVolume = 1.0F;

	public UIStatBarController accelerationBar;
	public UIStatBarController topSpeedBar;
	public UIStatBarController handlingBar;
	public UIStatBarController weightBar;
	public UIStatBarController driftBar;
	public UIStatBarController boostBar;
	public float timeToChangeBarValues = 0.5F;

	/// <summary>
	/// This is not reset on activation, so reopening the screen shows the upgrade that was last
	/// viewed.
	/// </summary>
	private UpgradeType currentUpgrade;
	/// <summary>
	/// Level of currentUpgrade owned by the selected car, copied from the garage in
	/// SetUpUpgradeLevelButtons; 0 means it is not bought yet.
	/// </summary>
	private int currentLevel;

	public override ScreenType Type
	{
		get { return ScreenType.UpgradesStore; }
	}

	public UpgradesTable.UpgradeEntry SelectedUpgrade
	{
		get
		{
			// Only level 0 passes this test, so the property yields an entry only for an upgrade
			// the car does not own yet; level 1, for example, returns null.
			if(currentLevel < 0 || currentLevel >= 1)
				return null;	// Current Level is not buyable/activatable

			string selectedCarName = GameSetupInfo.Instance.User.Garage.SelectedCarName;
			return GameDatabase.Instance.Upgrades.Get(selectedCarName, currentUpgrade, currentLevel);
		}
	}

	// Use this for initialization
	void Start()
	{
        UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
        UIEventListener.Get(nextUpgradeButton.gameObject).onClick += OnNextUpgrade;
        UIEventListener.Get(prevUpgradeButton.gameObject).onClick += OnPrevUpgrade;
        UIEventListener.Get(purchaseButton.gameObject).onClick += OnBuyUpgradeLevel;
    }

	public override void PostActivation()
	{
		base.PostActivation();

		// Shows only the object for currentUpgrade and hides the rest, asserting that none of the
		// seven slots was left unassigned.
		for(int i = 0; i < 7; ++i)
		{
			DebugUtils.Assert(upgradesButtons[i] != null, "All the upgrade buttons should be assigned!");
			bool wantedUpgrade = (i == (int)currentUpgrade);
			upgradesButtons[i].SetActive(wantedUpgrade);
		}

		// This must follow the loop so that the level, price and bars match the upgrade whose
		// object was just shown.
		SetUpUpgradeLevelButtons();

		SetCareerBackground(true);
	}

    protected override void UpdateScreenInputs()
	{
		// Presses are ignored for 0.2 seconds after the last one; because this returns early, the
		// debug shortcut below waits on the same cooldown.
		if(timeSinceLastPress < 0.2F)
			return;		

		// Debug shortcut that gives you extra money.
		if(Input.GetKey(KeyCode.D))
		if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			// Ctrl+Shift+D adds 1000 to career money and pushes the new balance into CareerMoney.
			// The shortcut does not reset timeSinceLastPress, so money keeps growing every frame
			// the keys stay held.
			UserInfo user = GameSetupInfo.Instance.User;
			user.CareerProgress.AddMoney(1000);
			int mainCurrency = user.CareerProgress.MainCurrency;
			CareerMoney = mainCurrency;
		}

		if(aPressed)
		{
			OnBuyUpgradeLevel(null);
			timeSinceLastPress = 0.0F;
			
			// The purchase handler is called directly rather than through a click, so the purchase
			// button's UIButtonSound clip is played here by hand.
			UIButtonSound sound = purchaseButton.GetComponent<UIButtonSound>();
			if(sound != null && sound.audioClip != null)
				NGUITools.PlaySound(sound.audioClip, sound.volume);
		}
		if(bPressed)
		{
			OnGoBack(null);
			timeSinceLastPress = 0.0F;
		}

		// Stick movement has its own timer, so a held stick steps through upgrades at most once
		// per timeToChangeControl seconds.
		if(timeSinceLastMove < timeToChangeControl)
            return;

		if(horizontalAxis < -0.5f)
		{
			OnPrevUpgrade(null);
			timeSinceLastMove = 0.0f;
			
			if(changeUpgradeSound != null)
				NGUITools.PlaySound(changeUpgradeSound, changeUpgradeSoundVolume);
		}
		else if(horizontalAxis > 0.5f)
		{
			OnNextUpgrade(null);
			timeSinceLastMove = 0.0f;
			
			if(changeUpgradeSound != null)
				NGUITools.PlaySound(changeUpgradeSound, changeUpgradeSoundVolume);
		}
	}

	private void SetUpUpgradeLevelButtons()
	{
		GarageInfo garage = GameSetupInfo.Instance.User.Garage;
		// Get current level for our selected car.
		currentLevel = garage.SelectedCarUpgradeLevels[(int)currentUpgrade];
		
		// Level 0 shows a price and the money background; any higher level shows the localized
		// Purchased_ text and disables the purchase button.
		bool upgradeNotPurchased = currentLevel == 0;
		purchaseButton.isEnabled = upgradeNotPurchased;
		if(upgradeNotPurchased) // Then we can purchase it
		{
			UpgradesTable upgradesTable = GameDatabase.Instance.Upgrades;
			UpgradesTable.UpgradeEntry entry = upgradesTable.Get(garage.SelectedCarName, currentUpgrade, currentLevel);

			// A missing table entry shows a price of 0 instead of failing.
			int price = (entry != null) ? entry.price : 0;

			priceNumLabel.text = price.ToString();
			moneyBg.enabled = true;
			purchasedBg.enabled = false;
			purchaseButton.isEnabled = true;
		}
		else	// Already purchased
		{
			priceNumLabel.text = Localization.instance.Get("Purchased_");
			moneyBg.enabled = false;
			purchasedBg.enabled = true;
			purchaseButton.isEnabled = false;
		}

		// GetLocalizedDescription maps each of the seven types to its own localization key and
		// asserts on any other value.
		descriptionLabel.text = GetLocalizedDescription(currentUpgrade);

		FillStatBars();
	}

	private string GetLocalizedDescription(UpgradeType upgrade)
	{
		string descrName = string.Empty;
		switch(upgrade)
		{
		case UpgradeType.Boost:	descrName = "Upgrade_Desc_Boost"; break;
		case UpgradeType.Brakes: descrName = "Upgrade_Desc_Brakes"; break;
		case UpgradeType.Engine: descrName = "Upgrade_Desc_Engine"; break;
		case UpgradeType.Gearbox: descrName = "Upgrade_Desc_Gearbox"; break;
		case UpgradeType.Turbo: descrName = "Upgrade_Desc_Turbo"; break;
		case UpgradeType.Tyres: descrName = "Upgrade_Desc_Tyres"; break;
		case UpgradeType.WeightReduction: descrName = "Upgrade_Desc_WeightReduction"; break;
		default: DebugUtils.Assert(false, "Unknown upgrade type!"); break;
		}

		return Localization.instance.Get(descrName);
	}

	/// <summary>
	/// These hold the stats last computed by FillStatBars; they serve as out targets for the garage
	/// query and are then raised by the previewed upgrade.
	/// </summary>
	int accelStat;
	int topSpeedStat;
	int handlingStat;
	int weightStat;
	int driftStat;
	int boostStat;
	/// <summary>
	/// Fetches the selected car's current stats and adds the increments of SelectedUpgrade when one
	/// exists. It then animates each bar to the result over timeToChangeBarValues seconds and
	/// writes matching labels.
	/// </summary>
	private void FillStatBars()
	{
		GarageInfo garage = GameSetupInfo.Instance.User.Garage;

		garage.GetSelectedVehicleStats(out accelStat, out topSpeedStat, out handlingStat, out weightStat, out driftStat, out boostStat);

		UpgradesTable.UpgradeEntry upgrade = SelectedUpgrade;
		if(upgrade != null)
		{
			accelStat += upgrade.incAccel;
			topSpeedStat += upgrade.incTopSpeed;
			handlingStat += upgrade.incHandling;
			weightStat += upgrade.incWeight;
			driftStat += upgrade.incDrifting;
			boostStat += upgrade.incBoost;
		}

		// Update The bars
		accelerationBar.ChangeBarValue(accelStat, timeToChangeBarValues, false);
		topSpeedBar.ChangeBarValue(topSpeedStat, timeToChangeBarValues, false);
		handlingBar.ChangeBarValue(handlingStat, timeToChangeBarValues, false);
		weightBar.ChangeBarValue(weightStat, timeToChangeBarValues, false);
		driftBar.ChangeBarValue(driftStat, timeToChangeBarValues, false);
		boostBar.ChangeBarValue(boostStat, timeToChangeBarValues, false);

		// Update the labels with the new stats
		if(upgrade == null)
		{
			accelerationBar.LabelText = accelStat.ToString();
			topSpeedBar.LabelText = topSpeedStat.ToString();
			handlingBar.LabelText = handlingStat.ToString();
			weightBar.LabelText = weightStat.ToString();
			driftBar.LabelText = driftStat.ToString();
			boostBar.LabelText = boostStat.ToString();
		}
		else
		{
			// The label shows the already increased total followed by the signed increment. With a
			// base of 50 and incAccel of 5, the bar goes to 55 and reads "55 + 5"; with -3 it
			// reads "47 - 3"; a zero increment adds nothing.
			string accelText = accelStat.ToString();
			if(upgrade.incAccel > 0)
				accelText += (" + " + upgrade.incAccel);
			else if(upgrade.incAccel < 0)
				accelText += (" - " + Math.Abs(upgrade.incAccel));
			accelerationBar.LabelText = accelText;

			string topSpeedText = topSpeedStat.ToString();
			if(upgrade.incTopSpeed > 0)
				topSpeedText += (" + " + upgrade.incTopSpeed);
			else if(upgrade.incTopSpeed < 0)
				topSpeedText += (" - " + Math.Abs(upgrade.incTopSpeed));
			topSpeedBar.LabelText = topSpeedText;

			string handlingText = handlingStat.ToString();
			if(upgrade.incHandling > 0)
				handlingText += (" + " + upgrade.incHandling);
			else if(upgrade.incHandling < 0)
				handlingText += (" - " + Math.Abs(upgrade.incHandling));
			handlingBar.LabelText = handlingText;

			string weightText = weightStat.ToString();
			if(upgrade.incWeight > 0)
				weightText += (" + " + upgrade.incWeight);
			else if(upgrade.incWeight < 0)
				weightText += (" - " + Math.Abs(upgrade.incWeight));
			weightBar.LabelText = weightText;

			string driftText = driftStat.ToString();
			if(upgrade.incDrifting > 0)
				driftText += (" + " + upgrade.incDrifting);
			else if(upgrade.incDrifting < 0)
				driftText += (" - " + Math.Abs(upgrade.incDrifting));
			driftBar.LabelText = driftText;

			string boostText = boostStat.ToString();
			if(upgrade.incBoost > 0)
				boostText += (" + " + upgrade.incBoost);
			else if(upgrade.incBoost < 0)
				boostText += (" - " + Math.Abs(upgrade.incBoost));
			boostBar.LabelText = boostText;
		}
	}

	public void OnGoBack(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.CareerMain);
	}

	public void OnSelectCar(GameObject go)
	{
		menuManager.ChangeScreen(ScreenType.CarStore);
	}
	
	public void OnNextUpgrade(GameObject go)
	{
		int index = (int)currentUpgrade;
		// Deactivate current selection
		upgradesButtons[index].SetActive(false);
		
		// Wraps forward over the seven types, so index 6 goes to 0.
		index = (index + 1) % 7;
		// Activate the selected one
		upgradesButtons[index].SetActive(true);
		
		// currentUpgrade must be set before SetUpUpgradeLevelButtons, which reads it for the
		// level, price and description.
		currentUpgrade = (UpgradeType)index;
		SetUpUpgradeLevelButtons();
	}
	
	public void OnPrevUpgrade(GameObject go)
	{
		int index = (int)currentUpgrade;
		// Deactivate current selection
		upgradesButtons[index].SetActive(false);
		
		// Wraps backward, so index 0 goes to 6.
		index = (index != 0) ? index - 1 : 6;
		// Activate the selected one
		upgradesButtons[index].SetActive(true);
		
		currentUpgrade = (UpgradeType)index;
		SetUpUpgradeLevelButtons();
	}

	public void OnBuyUpgradeLevel(GameObject go)
	{
		// An owned upgrade only plays the refusal sound; nothing else changes.
		if(currentLevel > 0) // If level is already bought
		{
			if(cantPurchaseSound != null)
				NGUITools.PlaySound(cantPurchaseSound, cantPurchaseSoundVolume);
			return;
		}

		// Else buy that level of upgrade for the selected car
		GameSetupInfo gsInfo = GameSetupInfo.Instance;
		UpgradesTable table = GameDatabase.Instance.Upgrades;
		UpgradesTable.UpgradeEntry entry = table.Get(gsInfo.User.Garage.SelectedCarName, currentUpgrade, currentLevel);
		// If we cannot buy it
		if(gsInfo.User.CareerProgress.MainCurrency < entry.price)	// Then just play an error sound and exit.
		{
			if(cantPurchaseSound != null)
				NGUITools.PlaySound(cantPurchaseSound, cantPurchaseSoundVolume);
			return;
		}
		else // Well lets purchase it then...
		{
			// Reached when money is at least the price, so equal funds are enough. The entry is
			// only stored for the confirmation screen, and no money is deducted here.
			gsInfo.Purchase.SetUpgradePurchase(entry);
			menuManager.ChangeScreen(ScreenType.ConfirmPurchaseUpgrade);
		}
	}
}
