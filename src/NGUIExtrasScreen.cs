/*
 * Runs the Extras menu. It sends the selected entry of its option control to the tutorial race,
 * achievements, user stats, credits or the wipe-progress confirmation, and goes back to the main
 * menu on the back button or on B/back input. Start wires the click and selection events, and
 * every route goes through menuManager.
 */
using UnityEngine;

public class NGUIExtrasScreen : NGUIBaseScreen
{
    public UIButton backButton;
    public UIButton selectButton;
    public UISelectMainMenuOption optionControl;

    public override ScreenType Type
    {
        get { return ScreenType.Extras; }
    }

    private void Start()
    {
        UIEventListener.Get(backButton.gameObject).onClick += OnBackToMenu;  
        optionControl.onElementSelected += OnOptionSelected;
    }

    protected override void UpdateScreenInputs()
    {
        // Input is ignored for 0.2 seconds after a handled press. Resetting timeSinceLastPress
        // after going back restarts that window, so a single press is not handled twice.
        if (timeSinceLastPress < 0.2f)
        {
            return;
        }

        if (bPressed || backPressed)
        {
            OnBackToMenu(null);
            timeSinceLastPress = 0f;
        }
    }

    public void OnBackToMenu(GameObject obj)
    {
        menuManager.ChangeScreen(ScreenType.MainMenu);
    }

    public void OnOptionSelected(GameObject obj)
    {
        // Selections are ignored while the screen fades out.
        if (fadingOut)
        {
            return;
        }

        // The index follows the option control's order: 0 tutorial, 1 achievements, 2 user stats,
        // 3 credits, 4 wipe confirmation. Any other index only raises an assert.
        switch(optionControl.SelectedItem)
        {
            case 0: 
                OnPlayTutorial(null); 
                break;
            case 1: 
                OnGoToAchievements(null); 
                break;
            case 2: 
                OnGoToUserStats(null); 
                break;
            case 3: OnGoToCredits(null); 
                break;
            case 4: OnConfirmWipeProgress(null); 
                break;
            default:
                DebugUtils.Assert(false, "Unknown option! " + optionControl.SelectedElemName);
                break;
        }
    }

    public void OnPlayTutorial(GameObject obj)
    {
        // The tutorial setup is generated into the GameSetupInfo singleton first, and then the
        // race is started.
        var setup = GameSetupInfo.Instance;
        setup.GenerateTutorialSetupInfo();
        menuManager.StartRace();
    }

    public void OnGoToAchievements(GameObject obj)
    {
        menuManager.ChangeScreen(ScreenType.Achievements);
    }

    public void OnGoToUserStats(GameObject obj)
    {
        menuManager.ChangeScreen(ScreenType.UserStats);
    }

    public void OnGoToCredits(GameObject obj)
    {
        menuManager.ChangeScreen(ScreenType.Credits);
    }

    public void OnConfirmWipeProgress(GameObject obj)
    {
        menuManager.ChangeScreen(ScreenType.ConfirmWipeProgress);
    }
}
