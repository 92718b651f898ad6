using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CarInfo
{
	public UISlicedSprite sprite;
    public string carName;
};

/// <summary>
/// One player's car, paint scheme and colour picker. It reads gamepad or keyboard input and raises
/// events for locking and cancelling.
/// </summary>
public class UICarConfigControl : MonoBehaviour {
	public CarInfo[] vehicles;
	public UISprite background;
	// Player name
	public UILabel playerNameLabel;
	// Car name
	public UILabel carNameLabel;
	// Skin
	public UIKeyButton	skinButton;
	public UIKeyButton	colorButton;

	public AudioClip configChangedSound;
	public CarPreviewPositioner carPositioner;
    
    public InputType PlayerInputType { get; set; }

    public event CarConfigControlDelegate CancelParticipation;
    public event CarConfigControlDelegate CarSelectionLockChanged;

    /// <summary>
    /// Input is ignored until 0.2 s after the last accepted press. This stops one press or a held
    /// stick from repeating every frame.
    /// </summary>
    const float TimeToAcceptButtonPresses = 0.2f;

    private bool initialized = false;
    private UILabel skinButtonLabel;
    private int carIndex = 0;
    private int skinIndex = 0;
    private int colorIndex = 0;
    private bool locked = false;
    private float timeInLockedState = 0f;
    private Transform carPosition;
    private List<string> skinsForCar = new List<string>();
    private GamepadInputs gamepadInputs = new GamepadInputs();
    private float timeSinceLastPress = 0;

    public string CarName { get { return vehicles[carIndex].carName; } }
    public VehiclesTable.VehicleEntry Vehicle
    {
        get
        {
            string vehicleName = vehicles[carIndex].carName;
            return GameDatabase.Instance.Vehicles[vehicleName];
        }
    }

    public Color CarColor { get { return GetColor(this.colorIndex); } }
    public Color SecondaryColor { get { return GetSecondaryColor(this.colorIndex); } }
    public string PaintjobName { get { return skinsForCar[skinIndex]; } }

    public bool CarSelectionLocked { get { return locked; } }
    public float TimeInLockedState { get { return timeInLockedState; } }

    void Start()
    {
        Init();
    }
    
    void Update()
    {
        UpdateInputs();

        // This keeps counting while unlocked too. It only means time spent locked after
        // LockCarSelection resets it.
        timeInLockedState += Time.deltaTime;
    }

    void Init()
    {
        if (!initialized) {
            if (GameSetupInfo.Instance.User != null) {
                PlayerInputType = GameSetupInfo.Instance.User.InputType;
            } else {
                PlayerInputType = InputType.Keyboard;
            }
            carPosition = carPositioner.transform;

            skinButtonLabel = skinButton.GetComponentInChildren<UILabel>();

            UIEventListener.Get(skinButton.gameObject).onClick += OnChangeSkin;
            UIEventListener.Get(colorButton.gameObject).onClick += OnChangeColor;

            initialized = true;
        }
    }

    // Reset all the buttons and stuff
    public void ResetInputs()
    {
        gamepadInputs.Reset();
        timeSinceLastPress = 0;
    }

    // Fill us up with the correct info
    public void FillInitialInfo(string playerName, int carIndex, int skinIndex, int colorIndex, InputType inputType)
    {
        if (!initialized) {
            Init();
        }

        PlayerInputType = inputType;
        this.carIndex = carIndex;
        this.colorIndex = colorIndex;
        // The paint scheme list depends on the car, so it is loaded before skinIndex is clamped to
        // its length.
        skinsForCar = GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(vehicles[carIndex].carName);
        // Keeps skinIndex within range for this car. An empty list would cause a division by zero.
        this.skinIndex = skinIndex % skinsForCar.Count;
        playerNameLabel.text = playerName;

        // Update the input indicator buttons to reflect the correct input types for all
        // of our children.
        skinButton.forceInputType = inputType;
        skinButton.UpdateKeySprite();
        colorButton.forceInputType = inputType;
        colorButton.UpdateKeySprite();

        // Unlock the selection.
        LockCarSelection(false);

        // Make the initial Update
        UpdateWidgets();
    }

    public void LockCarSelection(bool lockSel)
    {
        locked = lockSel;
        timeInLockedState = 0;

        colorButton.isEnabled = !locked;
        skinButton.isEnabled = !locked;

        // A grey background marks a locked selection.
        var bgColor = locked ? new Color(.5f, .5f, .5f) : new Color(1f, 1f, 1f);
        background.color = bgColor;

        if (CarSelectionLockChanged != null) {
            CarSelectionLockChanged(this);
        }
	}

	//
	// We check anytime a new car is select
	void UpdateWidgets()
	{
        if (this.carIndex > vehicles.Length) {
            this.carIndex = 0;
        }
		
		// Localization
		Localization local = Localization.instance;

        // Update our skin label
        string paintjob = skinsForCar[skinIndex];
        skinButtonLabel.text = paintjob;
				
		// Update our model - Will update skins as well.
        carNameLabel.text = local.Get(CarName);
		
		// Normalize the color index
		this.colorIndex = this.colorIndex % 8;
		
		// Position the car in the car preview
        carPositioner.PositionCar(vehicles[carIndex].carName, skinsForCar[skinIndex], colorIndex);

        UpdateSkinsButtonAvailability();
	}

    internal void UpdateSkinsButtonAvailability()
    {
        PaintjobsTable paintjobs = GameDatabase.Instance.Paintjobs;
        int numSkins = paintjobs.GetListOfUnlockedPaintjobIndexessForVehicle(vehicles[carIndex].carName).Count;
        // The skin button only makes sense when there is more than one unlocked scheme to cycle
        // through.
        skinButton.isEnabled = numSkins > 1;
    }

	//
	// For the Next/Previous buttons
    void PlaySound()
	{
		if (configChangedSound != null) {
			NGUITools.PlaySound(configChangedSound);
		}
	}

    void UpdateInputs()
	{
        GatherGamepadControls();

        // While locked, only B is read, and it unlocks. While unlocked, B cancels participation.
        if (!locked) {
			// Car selection
			if (gamepadInputs.horizontal < -0.5f)
			{
                SelectPrevCar();
				PlaySound();
                timeSinceLastPress = 0;
			}
            if (gamepadInputs.horizontal > 0.5f)
			{
                SelectNextCar();
				PlaySound();
                timeSinceLastPress = 0;
			}     

			// Color
			if (gamepadInputs.xPressed)
			{
                SelectNextColor();
				PlaySound();
                timeSinceLastPress = 0;
			}

			// Skin
			if (gamepadInputs.yPressed)
			{
                SelectNextSkin();
				PlaySound();
                timeSinceLastPress = 0;
			}

			// Car selection confirmation
			if (gamepadInputs.aPressed)
			{
                LockCarSelection(true);
                timeSinceLastPress = 0;
			}

			// Cancel Login
			if (gamepadInputs.bPressed)
			{
                timeSinceLastPress = 0;
                // Hides the car preview before handlers run, so a cancelled player's car is not
                // left on screen.
                carPositioner.gameObject.SetActive(false);
                if (CancelParticipation != null)
                    CancelParticipation(this);
			}
		} else {
			// Cancel the lock
			if (gamepadInputs.bPressed)
			{
                LockCarSelection(false);
                timeSinceLastPress = 0;
			}
		}
	}
	
    void GatherGamepadControls()
	{
        timeSinceLastPress += Time.deltaTime;
        // During the cooldown, inputs are reset instead of read, so a press inside the window is
        // dropped.
        if (timeSinceLastPress > TimeToAcceptButtonPresses) {
            gamepadInputs.Update(PlayerInputType);
        } else {
            gamepadInputs.Reset();
        }
	}

	//
	// Skin Unlocked?
    bool SkinUnlocked(int skinIndex)
	{
		// We always unlock the first skin. That is the default skin.
		if (skinIndex == 0) {
			return true;
		}
		
		bool unlocked = true;

        string carName = vehicles[carIndex].carName;
        string paintjobName = skinsForCar[skinIndex];
        // A paint scheme that cannot be found counts as unlocked, so selection can still move onto
        // it.
        PaintjobsTable.PaintjobEntry pj = GameDatabase.Instance.Paintjobs.GetPaintjob(carName, paintjobName);
		DebugUtils.Assert(pj != null, "Didn't find the paintjob?!");
		if (pj != null) {
			unlocked = pj.unlocked;
		}
		
		return unlocked;
	}
	
	// Get the color if there are colors for this skin
    Color GetColor(int colorIndex)
	{
		Color newColor = Color.red;

        string carName = vehicles[carIndex].carName;
        string paintjobName = skinsForCar[skinIndex];
        PaintjobsTable.PaintjobEntry pj = GameDatabase.Instance.Paintjobs.GetPaintjob(carName, paintjobName);
		DebugUtils.Assert(pj != null, "Didn't find the paintjob?!");
		if (pj != null) {
			// Wraps the 0 to 7 index to this scheme's colour count. For example, index 5 with 3
			// colours picks colour 2.
			colorIndex = colorIndex % pj.colors.Length;
			newColor = pj.colors[colorIndex];
		}
		
		return newColor;
	}	
	
	// Get the secondary color if there are colors for this skin
    Color GetSecondaryColor(int colorIndex)
	{
		Color newColor = Color.black;
		
        string carName = vehicles[carIndex].carName;
        string paintjobName = skinsForCar[skinIndex];
        PaintjobsTable.PaintjobEntry pj = GameDatabase.Instance.Paintjobs.GetPaintjob(carName, paintjobName);
        DebugUtils.Assert(pj != null, "Didn't find the paintjob?!");
        if (pj != null) {
            colorIndex = colorIndex % pj.colors.Length;
            // secondaryColors is indexed by the count of colors, so it must be at least as long.
            newColor = pj.secondaryColors[colorIndex];
        }
		
		return newColor;
	}

	//
	// Select Previous or Next elements
    void SelectNextCar()
	{
		this.carIndex = ((this.carIndex) + 1) % this.vehicles.Length;
        this.skinsForCar = GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(vehicles[carIndex].carName);
        // Keeps the old skin position where the new car has enough schemes, and wraps it
        // otherwise.
        this.skinIndex = skinIndex % skinsForCar.Count;
		
		// Select the correct skin since it is probably different for the different cars.
		UpdateWidgets();
	}
	
    void SelectPrevCar()
	{
		// Handle rolling over
		this.carIndex = this.carIndex == 0 ? this.vehicles.Length-1 : this.carIndex - 1;
        this.skinsForCar = GameDatabase.Instance.Paintjobs.GetVehiclePaintjobs(vehicles[carIndex].carName);
        this.skinIndex = skinIndex % skinsForCar.Count;
		
		// Select the correct skin since it is probably different for the different cars.
		UpdateWidgets();
	}
	
    void SelectNextSkin()
	{
		// Skips locked schemes. Index 0 always counts as unlocked, so the loop always ends.
		do
		{
            this.skinIndex = (skinIndex + 1) % skinsForCar.Count;
		} while (SkinUnlocked(skinIndex) == false);		

        string paintjobName = skinsForCar[skinIndex];
		skinButtonLabel.text = paintjobName;

		// Position the car in the car preview
        carPositioner.PositionCar(vehicles[carIndex].carName, skinsForCar[skinIndex], colorIndex);
	}
	
    void SelectPrevSkin()
	{
		// Handle rolling over
		do
		{
            this.skinIndex = this.skinIndex == 0 ? skinsForCar.Count-1 : skinIndex - 1;
		} while (SkinUnlocked(skinIndex) == false);		

        string paintjobName = skinsForCar[skinIndex];
		skinButtonLabel.text = paintjobName;

		// Position the car in the car preview
        carPositioner.PositionCar(vehicles[carIndex].carName, skinsForCar[skinIndex], colorIndex);
	}
	
    void SelectNextColor()
	{
		// Changing the colour only moves the preview. Labels are not refreshed.
		this.colorIndex = (this.colorIndex + 1) % 8;

		// Position the car in the car preview
        carPositioner.PositionCar(vehicles[carIndex].carName, skinsForCar[skinIndex], colorIndex);
	}

    void SelectPrevColor()
	{		
		this.colorIndex = this.colorIndex == 0 ?  7 : this.colorIndex - 1;

		// Position the car in the car preview
        carPositioner.PositionCar(vehicles[carIndex].carName, skinsForCar[skinIndex], colorIndex);
    }

    // This are for mouse input only. If the user chooses gamepad or keyboard input,
    // We take all input from the gamepad and routed through UpdateInputs, above.
    public void OnSelectNextCar(GameObject go)
	{
        SelectNextCar();
	}
	
    public void OnSelectPrevCar(GameObject go)
	{
        SelectPrevCar();
    }
	
    public void OnChangeSkin(GameObject go)
	{
        SelectNextSkin();	
	}
	
    public void OnChangeColor(GameObject go)
	{
        SelectNextColor();
	}
}
