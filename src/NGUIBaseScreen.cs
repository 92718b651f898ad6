/*
 * Base class for the menu screens: it finds the scene's MenuManager on initialization, exposes the
 * career background panel's visibility, money and points as properties, and moves the menu camera
 * to the screen's framing point on activation. Subclasses call SetCareerBackground to show or hide
 * the panel; the money and points are filled from the current user's career progress only when the
 * panel is shown.
 */
using UnityEngine;

public abstract class NGUIBaseScreen : BaseScreen 
{
    protected MenuManager menuManager;
    public Transform menuCameraPos;
    public float menuCameraDoFFocalSize = 10f;
    public float menuCameraDoFFocalDist = 28f;

    public abstract ScreenType Type
    {
        get;
    }

    /// <summary>
    /// Reads activeInHierarchy, so this reports false when a parent object is inactive, even after
    /// the setter has activated the panel.
    /// </summary>
    protected bool CareerBackgroundVisible
    {
        get { return menuManager.CareerBackground.gameObject.activeInHierarchy; }
        set { menuManager.CareerBackground.gameObject.SetActive(value); }
    }
    
    protected bool ShowMoney
    {
        get { return menuManager.CareerBackground.ShowMoney; }
        set { menuManager.CareerBackground.ShowMoney = value; }
    }

    protected bool ShowPoints
    {
        get { return menuManager.CareerBackground.ShowPoints; }
        set { menuManager.CareerBackground.ShowPoints = value; }
    }
    
    protected int CareerMoney
    {
        get { return menuManager.CareerBackground.Money; }
        set { menuManager.CareerBackground.Money = value; }
    }
    
    protected int CareerPoints
    {
        get { return menuManager.CareerBackground.Points; }
        set { menuManager.CareerBackground.Points = value; }
    }

    protected override void Init()
    {
        base.Init();
        menuManager = FindObjectOfType(typeof(MenuManager)) as MenuManager;
        DebugUtils.Assert(menuManager != null, "The Menu Manager couldn't be found in the scene!");
    }

    protected virtual void SetCareerBackground(bool visible)
    {
        CareerBackgroundVisible = visible;

        if (visible)
        {
            UserInfo info = GameSetupInfo.Instance.User;
            CareerMoney = info.CareerProgress.MainCurrency;
            ShowMoney = true;
            ShowPoints = true;
            CareerPoints = info.CareerProgress.TotalPoints;
        }
    }

    /// <summary>
    /// The panel is shown if either flag is set and hidden only when both are false; when showing
    /// it, both overloads need a current user.
    /// </summary>
    protected virtual void SetCareerBackground(bool showPoints, bool showMoney)
    {
        bool visible = showPoints || showMoney;
        CareerBackgroundVisible = visible;

        if (visible)
        {
            UserInfo info = GameSetupInfo.Instance.User;
            CareerMoney = info.CareerProgress.MainCurrency;
            ShowMoney = showMoney;
            ShowPoints = showPoints;
            CareerPoints = info.CareerProgress.TotalPoints;
        }
    }

    /// <summary>
    /// Init runs lazily here so that menuManager exists before the camera transition below uses it;
    /// screens without menuCameraPos leave the camera where it is.
    /// </summary>
    public override void ActivateScreen()
    {
        if (!Initialized)
        {
            Init();
        }

        base.ActivateScreen();

        if (menuCameraPos != null)
        {
            menuManager.SceneController.StartCameraTransition(menuCameraPos, menuCameraDoFFocalSize, menuCameraDoFFocalDist);
        }
    }

}
