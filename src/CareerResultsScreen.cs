/*
 * Runs the results screen shown after a career race. FillScreenLabels works out the race reward,
 * the points earned and the new totals, then builds two CountUpInfo animators, one for the total
 * credits label and one for the total points label. Each frame, Update polls gamepad input first
 * and then advances the animators. The credits count starts after a one-second wait, and the
 * points count starts once the credits reach their target. A money sound repeats at a fixed gap
 * while the credits are counting. Nothing counts until FillScreenLabels has created both
 * animators.
 */
using UnityEngine;

public class CareerResultsScreen : MonoBehaviour {
    /// <summary>
    /// Animates one label. While CountingUp it raises a float value toward target at pointsPerSec
    /// and writes the truncated value to the label. It then grows the label's scale to scaleTarget
    /// and shrinks it back, each over scaleTime, and ends in Finished. It only leaves
    /// WaitingToBeTriggered when outside code sets state.
    /// </summary>
    public class CountUpInfo {
        public UILabel label;
        public float points;
        /// <summary>
        /// How many points per second we want to count up to the target.
        /// </summary>
        public float pointsPerSec = 10f;
        public int target;
        public PointCountUpState state = PointCountUpState.WaitingToBeTriggered;

        public float scaleTarget = 40f;
        public float scaleTime = 0.5f;

        /// <summary>
        /// The full constructor replaces this default with the label's current x scale, so the
        /// pulse returns the label to its own size.
        /// </summary>
        private float scaleInitial = 25f;
        private float scaleTimer = 0f;

        public CountUpInfo() { }

        public CountUpInfo(UILabel label, float points, float pointsPerSec, int target, float scaleTarget, float scaleTime) {
            this.label = label;
            this.points = points;
            this.pointsPerSec = pointsPerSec;
            this.target = target;
            Vector3 initialScale = label.transform.localScale;
            this.scaleInitial = initialScale.x;
            this.scaleTarget = scaleTarget;
            this.scaleTime = scaleTime;
        }

        public void UpdateCount(float dt) {
            switch (state) {
                case PointCountUpState.CountingUp:
                    // Points build up as a float so small per-frame gains are not lost. At 2
                    // points/sec and 0.016 s frames, each frame adds 0.032, and the label only
                    // changes when the integer part does.
                    this.points += (pointsPerSec * dt);
                    int newCount = (int)this.points;
                    // The count is clamped so the label never shows an overshoot. With a start of
                    // 100, a target of 103 and a 0.5 s frame at 10/s, the value reaches 105 but
                    // the label shows 103. If the start is already at or above target, the first
                    // counting frame moves straight to ScalingUp.
                    if (newCount >= target) {
                        newCount = this.target;
                        state = PointCountUpState.ScalingUp;
                        scaleTimer = 0f;
                    }
                    this.label.text = newCount.ToString();
                    break;
                case PointCountUpState.ScalingUp:
                    this.scaleTimer += dt;
                    // Clamp01 stops a long frame from going past scaleTarget. With scaleTime 0.5
                    // and scaleTimer 0.25 the fraction is 0.5, so a scale of 25 to 40 gives 32.5.
                    float scaleAmountUp = Mathf.Clamp01(this.scaleTimer / this.scaleTime);
                    float scaleSize = Mathf.Lerp(scaleInitial, scaleTarget, scaleAmountUp);
                    this.label.transform.localScale = new Vector3(scaleSize, scaleSize, 1.0f);
                    if (this.scaleTimer >= this.scaleTime) {
                        state = PointCountUpState.ScalingDown;
                        scaleTimer = 0f;
                    }
                    break;
                case PointCountUpState.ScalingDown:
                    this.scaleTimer += dt;
                    // Reversing the fraction makes the scale run from scaleTarget back to
                    // scaleInitial.
                    float scaleAmountDown = 1.0f - Mathf.Clamp01(this.scaleTimer / this.scaleTime);
                    float scaleSizeDown = Mathf.Lerp(scaleInitial, scaleTarget, scaleAmountDown);
                    this.label.transform.localScale = new Vector3(scaleSizeDown, scaleSizeDown, 1.0f);
                    if (this.scaleTimer >= this.scaleTime) {
                        state = PointCountUpState.Finished;
                        this.scaleTimer = 0f;
                    }
                    break;
            }
        }
    }

    public UIButton backToMenuButton;
    public UIButton continueButton;
    public UILabel creditsLabel;
    public UILabel pointsLabel;
    public UILabel coinsLabel;
    public UILabel totalCreditsLabel;
    public UILabel totalPointsLabel;
    public UILabel enoughMoneyMessage;
    public AudioClip moneySound;
    public float moneyVolume = 1.0f;
    /// <summary>
    /// Minimum seconds between plays of moneySound while the credits count up.
    /// </summary>
    public float timeBetweenSounds = 0.15f;

    /// <summary>
    /// We need this 'cooldown' so people don't accidentally skip this screen when the previous race's inputs leak to this screen
    /// </summary>
    public float timeToAllowGamepadInputs = 0.5f;

    public float scaleTime = 0.5f;
    public float scaleTarget = 40f;

    private RaceManager raceManager;

    /// <summary>
    /// Seconds since the first Update; used only to gate gamepad input.
    /// </summary>
    private float timer = 0f;

    private int prevCredits;
    private int prevPoints;
    private int nextCredits;
    private int nextPoints;

    /// <summary>
    /// The points this race adds on top of what the user already holds for this event; never below
    /// zero.
    /// </summary>
    private int extraPoints;

    private float soundTimer = 0f;
    private GamepadInputs gamepadInputs = new GamepadInputs();

    private CountUpInfo creditsCountUpInfo;
    private CountUpInfo pointsCountUpInfo;

    /// <summary>
    /// At start, wait a second and then just start counting up.
    /// </summary>
    private float timerToStartCreditsCount = 1.0f;

    /// <summary>
    /// Both click handlers, and the gamepad path, call into raceManager, so it must be found here.
    /// </summary>
    void Start() {
        raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
        DebugUtils.Assert(raceManager != null, "There must be a race manager for this screen to work!");

        UIEventListener.Get(backToMenuButton.gameObject).onClick += this.OnGoBackToMenu;
        UIEventListener.Get(continueButton.gameObject).onClick += this.OnContinue;
    }

    void Update() {
        float deltaTime = Time.deltaTime;

        UpdateInputs(deltaTime);

        UpdateCounts(deltaTime);
    }

    public void FillScreenLabels(int finishingPos) {
        GameSetupInfo setupInfo = GameSetupInfo.Instance;
        // FillScreenLabels can run before Start, so the RaceManager lookup is repeated here.
        if (raceManager == null) {
            raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
        }

        coinsLabel.text = setupInfo.Results.NumCoinsCollected.ToString();

        if (setupInfo.GameType == GameType.Career) {
            CareerProgressTable.CareerRaceEntry careerEntry = GameDatabase.Instance.Career[setupInfo.CareerEpisode, setupInfo.CareerEventIndex];
            int reward = careerEntry.firstPositionReward;
			// Event index 5 counts as the last event for the reward calculation; OnContinue uses
			// the same bound.
			bool isLastEvent = (setupInfo.CareerEventIndex == 5);
            int finalReward = GameConstants.CalcMoneyRewardForPlayer(reward, finishingPos, isLastEvent, setupInfo.RaceType);
            // Coin credits go into the credits target but not into creditsLabel, which shows only
            // finalReward.
            int creditsFromPickups = GameConstants.MoneyRewardPerCoinCollected * setupInfo.Results.NumCoinsCollected;
            int totalReward = finalReward + creditsFromPickups;

            int points = GameConstants.GetPointsForFinishingPos(finishingPos, setupInfo.RaceType);
            creditsLabel.text = finalReward.ToString();
            pointsLabel.text = points.ToString();

            UserInfo user = GameSetupInfo.Instance.User;
            if (user != null) {
                this.prevCredits = user.CareerProgress.MainCurrency;
                this.prevPoints = user.CareerProgress.TotalPoints;

                this.nextCredits = prevCredits + totalReward;

                int pointsInPossessionForEvent = user.CareerProgress.GetPointsInEvent(setupInfo.CareerEpisode, setupInfo.CareerEventIndex);
                // If the race is worth 6 points and the user already holds 8 for this event,
                // extraPoints is 0 and the total stays the same. If the user holds 3, extraPoints
                // is 3.
                extraPoints = Mathf.Max(points - pointsInPossessionForEvent, 0);
                this.nextPoints = (prevPoints + extraPoints);
                pointsLabel.text = pointsLabel.text + " (+" + extraPoints + ")";
            
                totalPointsLabel.text = this.prevPoints.ToString();
                totalCreditsLabel.text = this.prevCredits.ToString();

                if (CanBuyBetterVehicle(nextCredits)) {
                    enoughMoneyMessage.text = Localization.instance.Get("You_Can_Buy_Vehicle");
                }
            }

            float finalVolume = moneyVolume * user.Options.SoundVolume;
            // The points rate equals extraPoints with a floor of 2, so extra 25 counts at 25/s
            // (one second) and extra 1 counts at 2/s. The credits rate is a fifth of finalReward
            // with a floor of 1000, so 10000 counts at 2000/s.
            float pointsPerSec = Mathf.Max(2.0f, extraPoints);
            float creditsPerSec = Mathf.Max(1000.0f, finalReward / 5.0f);

            // The totals labels count from the stored totals up to the new ones. Both animators
            // use the screen-wide scale settings.
            pointsCountUpInfo = new CountUpInfo(totalPointsLabel, this.prevPoints, pointsPerSec, this.nextPoints, scaleTarget, scaleTime);
            creditsCountUpInfo = new CountUpInfo(totalCreditsLabel, this.prevCredits, creditsPerSec, this.nextCredits, scaleTarget, scaleTime);

            // Adds an AudioSource when the object has none, so the money sound has something to
            // play through.
            if (this.audio == null) {
                this.gameObject.AddComponent<AudioSource>();
            }
            if (this.audio != null) {
                this.audio.clip = moneySound;
                this.audio.playOnAwake = false;
                // A volume of zero or less mutes the source instead of setting its volume.
                if (finalVolume <= 0f) {
                    this.audio.mute = true;
                } else {
                    this.audio.volume = finalVolume;
                }
            }
        }
    }

    public void HideButtons() {
        this.continueButton.gameObject.SetActive(false);
        this.backToMenuButton.gameObject.SetActive(false);
    }

    private void UpdateInputs(float dt) {
        //  We don't ever want to 'skip' this part for online matches
        timer += dt;
        // Input is ignored until timeToAllowGamepadInputs seconds have passed, and always in
        // online games. A or Start is checked before B or Back.
        if (timer < timeToAllowGamepadInputs || GameSetupInfo.Instance.GameType == GameType.Online) { return; }

        var inputType = GameSetupInfo.Instance.User.InputType;
        gamepadInputs.Update(inputType);

        if (gamepadInputs.aPressed || gamepadInputs.startPressed) {
            OnContinue(null);
        } else if (gamepadInputs.bPressed || gamepadInputs.backPressed) {
            OnGoBackToMenu(null);
        }
    }

    private void UpdateCounts(float dt) {
        timerToStartCreditsCount -= dt;
        // timerToStartCreditsCount keeps falling every frame. Counting starts once it reaches
        // zero, and only after FillScreenLabels has created both animators.
        if (timerToStartCreditsCount > 0f || creditsCountUpInfo == null || pointsCountUpInfo == null) { return; }

        if (creditsCountUpInfo.state == PointCountUpState.WaitingToBeTriggered) {
            creditsCountUpInfo.state = PointCountUpState.CountingUp;
        }
        // ScalingUp lasts only scaleTime, so the points count starts just after the credits reach
        // their target. This check runs before UpdateCount, so the points start on the frame after
        // that change.
        if (creditsCountUpInfo.state == PointCountUpState.ScalingUp && pointsCountUpInfo.state == PointCountUpState.WaitingToBeTriggered) {
            pointsCountUpInfo.state = PointCountUpState.CountingUp;
        }

        creditsCountUpInfo.UpdateCount(dt);
        pointsCountUpInfo.UpdateCount(dt);

        soundTimer += dt;
        // soundTimer keeps growing outside counting, so the first play happens as soon as counting
        // begins. After that the sound plays at most once per timeBetweenSounds.
        if (moneySound != null && this.audio != null && !this.audio.mute &&
           creditsCountUpInfo.state == PointCountUpState.CountingUp && soundTimer >= timeBetweenSounds) {
            this.audio.Play();
            soundTimer = 0f;
        }
    }

    /// <summary>
    /// Will return true if the user has enough money to buy a vehicle better than the one he finished the race with
    /// </summary>
    private bool CanBuyBetterVehicle(int nextCredits) {
        // Walks the vehicles in table order and stops at the first match. A match has a class at
        // least the race's CarClass (compared as enum ints) and no higher than
        // HighestClassUnlocked, costs at most nextCredits, and is not in the garage.
        bool canBuy = false;

        GameSetupInfo setupInfo = GameSetupInfo.Instance;
        UserInfo user = setupInfo.User;
        int lowestClassAsInt = (int)setupInfo.CarClass;
        VehiclesTable vehicles = GameDatabase.Instance.Vehicles;
        GarageInfo garage = user.Garage;

        for (int i = 0; !canBuy && i < vehicles.VehicleNames.Count; i++) {
            var vehicleInfo = vehicles[vehicles.VehicleNames[i]];
            int classCurrVehAsInt = (int)vehicleInfo.carClass;

            if (classCurrVehAsInt < lowestClassAsInt) { continue; }
            int userClassAsInt = (int)user.HighestClassUnlocked;
            if (classCurrVehAsInt > userClassAsInt) { continue; }

            int priceCurrVeh = vehicleInfo.price;
            if (priceCurrVeh > nextCredits) { continue; }

            if (garage.VehicleOwned(vehicleInfo.name)) { continue; }

            canBuy = true;
        }

        return canBuy;
    }

    /// <summary>
    /// Count is the last member and is never set as a state here.
    /// </summary>
    public enum PointCountUpState {
        WaitingToBeTriggered, CountingUp, ScalingUp, ScalingDown, Finished, Count
    }

    //=====================================================
    // EVENT HANDLERS
    //=====================================================

    public void OnContinue(GameObject obj) {
		var setupInfo = GameSetupInfo.Instance;

		bool goNextEvent = false;
		// Only career events below index 5 look ahead. The next entry must exist and be unlocked
		// when pressed; otherwise this falls back to the menu.
		if(setupInfo.GameType == GameType.Career && setupInfo.CareerEventIndex < 5) {
			var careerTable = GameDatabase.Instance.Career;
			CareerProgressTable.CareerRaceEntry nextEntry = careerTable[setupInfo.CareerEpisode, setupInfo.CareerEventIndex + 1];
			goNextEvent = nextEntry != null && nextEntry.unlocked;
		}

		if(goNextEvent) {
			raceManager.GoToNextCareerEvent();
		} else {
			this.OnGoBackToMenu(obj);
		}
    }

    public void OnGoBackToMenu(GameObject obj) {
        // The Back button, gamepad B or Back, and a Continue with no next event all end here,
        // reporting EventFinished.
        raceManager.GoBackToMenu(RaceFinishReason.EventFinished);
    }
}
