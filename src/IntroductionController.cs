using UnityEngine;

/// <summary>
/// Controls the introduction screens (Logo, hd screen, and autosave warning), it changes 
/// between them based on time. This script is added in the first scene of the game, 
/// it loads the menus scene once it finished.
/// </summary>
public class IntroductionController : MonoBehaviour   
{
    // This scene is only the initial scene it loads the real menus scene as soon at it finishes
    // so many of the resources are removed once it starts
    public LogoController logoController;
    /// <summary>
    /// Both screens must be assigned in the scene. The null checks in Update cannot prevent the
    /// SetActive calls that follow them.
    /// </summary>
    public AutoSaveWarningScreen autoSaveWarningScreen;

    public enum State
    {
        Logo,
        AutosaveWarning,
        Finished
    }

    private State state;

    private CarPreloader carPreloader;

	// Use this for initialization
	void Start () 
    {
        // New all the prefabs of the cars were already instantiated in the previous
        // game and the reference to the prototypes of those cars is persisted,
        // once a level is loaded it is destroyed.
        if (CarPreloader.Instance == null)
        {
            CarPreloader.Create();
        }
        carPreloader = CarPreloader.Instance;

        // Set the special screens deactivated and enable when necessary
        logoController.gameObject.SetActive(true);
        autoSaveWarningScreen.gameObject.SetActive(false);

        // avoid the logo mesh from appearing while loading
        autoSaveWarningScreen.background.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	}
	
	// Update is called once per frame
	void Update () 
    {
        switch (state)
        {
            case State.Logo:
                if (logoController == null || logoController.FinishedShowingLogo())
                {
                    state = State.AutosaveWarning;
                    logoController.gameObject.SetActive(false);
                    autoSaveWarningScreen.gameObject.SetActive(true);
                }
                break;
            case State.AutosaveWarning:
                if (autoSaveWarningScreen == null || autoSaveWarningScreen.FinishedShowingLogo())
                {
                    state = State.Finished;
                    autoSaveWarningScreen.gameObject.SetActive(false);
                }
                break;
            case State.Finished:
                    // This runs every frame while the state is Finished, until the scene load
                    // replaces this object.
                    GameSetupInfo.Instance.LoadMenuScene = true;
                    Application.LoadLevel("loading");
                break;
            default:
                state = State.Finished;
                Logger.LogError("Invalid state!!! " + state);
                break;
        }
	}
}
