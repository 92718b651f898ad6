/*
 * Hosts three option tabs found among its children and shows one at a time. The tabs, their header
 * sprites and their buttons live in parallel arrays indexed by OptionTabs. ShowTab activates the
 * chosen tab, deactivates the others, and recolours and re-layers the headers. Leaving applies
 * graphics changes if that tab is visible, saves the user profile and returns to the main menu.
 */
using UnityEngine;

public class NGUIOptionsScreen : NGUIBaseScreen
{
	public enum OptionTabs
	{
		GameOptions,
		GraphicOptions,
		ControlOptions,
		/// <summary>
		/// Count is not a tab; it sizes the parallel arrays below.
		/// </summary>
		Count
	};
	
	public Color lightTabColor = new Color(1.0f,1.0f,1.0f);
	public Color darkTabColor = new Color(0.5f,0.5f,0.5f);

	public UIButton graphicSettingsButton;
	public UIButton gameSettingsButton;
	public UIButton controlSettingsButton;
	
	public int focusedTabDepth = 1;	
	public int notFocusedTabDepth = 0;
	
	public UIButton backButton;
	
	private NGUIBaseScreen[] tabs = new NGUIBaseScreen[(int)OptionTabs.Count];
	private UISprite[] tabBGs = new UISprite[(int)OptionTabs.Count];
	private UIButton[] tabButtons = new UIButton[(int)OptionTabs.Count];
	
	/// <summary>
	/// While this is set through AcquiringKeyForActiong, all input handling on this screen is
	/// skipped, including back.
	/// </summary>
	private bool acquiringKeyForAction = false;
	
	public override ScreenType Type
	{
		get { return ScreenType.Options; }
	}	

	public bool AcquiringKeyForActiong
	{
		get { return acquiringKeyForAction; }
		set { acquiringKeyForAction = value; }
	}
	
	private void Start()
	{
		Init();
        
		UIEventListener.Get(this.graphicSettingsButton.gameObject).onClick += OnGraphicsTabClick;
		UIEventListener.Get(this.gameSettingsButton.gameObject).onClick += OnGameTabClick;
		UIEventListener.Get(this.controlSettingsButton.gameObject).onClick += OnControlTabClick;
		UIEventListener.Get(this.backButton.gameObject).onClick += backButtonClick;
		
		InitTabs ();
	}
	
	public override void PostActivation ()
	{
		base.PostActivation ();
		SetCareerBackground(false);
		// The tabs are looked up here as well in case PostActivation runs before Start has filled
		// the arrays.
		if( tabs[0] == null )
		{
			InitTabs ();
		}
		
		for( int i = 0; i < (int)OptionTabs.Count; i++ )
		{
			if( tabs[i] != null )
			{
				// Every tab receives PostActivation, including those that ShowTab then hides.
				tabs[i].PostActivation ();
			}
		}
		
		// show default tab
		ShowTab(OptionTabs.GameOptions);
	}
	
	protected override void UpdateScreenInputs ()
	{	
		if(acquiringKeyForAction)
		{
			return;
		}
		
		if(this.backPressed||this.bPressed)
		{
			backButtonClick(null);
		}
	}

	private void ShowTab(OptionTabs tab)
	{
		for( int idx = 0; idx < (int)OptionTabs.Count; idx++ )
		{
			bool isActive = (idx == (int)tab);
			
			if( tabs[idx] != null )
			{
				tabs[idx].gameObject.SetActive(isActive);
				// Activation calls happen only on a change, so showing the current tab again does
				// not reactivate it.
				if( tabs[idx].Active != isActive)
				{
					if( isActive )
					{
						tabs[idx].ActivateScreen();
					}
					else
					{
						tabs[idx].ForceDeactivateScreen();
					}
				}
			}
			
			Color newTabColor = isActive ? lightTabColor : darkTabColor;
			
			if( tabBGs[idx] != null )
			{
				tabBGs[idx].color = newTabColor;
				// The active header is drawn at focusedTabDepth, so it sits above the others at
				// notFocusedTabDepth.
				tabBGs[idx].depth = isActive ? focusedTabDepth : notFocusedTabDepth;
			}
			
			if( tabButtons[idx] != null )
			{
				tabButtons[idx].defaultColor = newTabColor;
			}
		}
	}

	private void InitTabs()
	{
		// The true argument includes inactive children. Each line takes the first match, so a
		// missing tab type throws here.
		tabs[(int)OptionTabs.GameOptions] = GetComponentsInChildren<OptionsGameTab>(true)[0]; 
		tabs[(int)OptionTabs.GraphicOptions] = GetComponentsInChildren<NGUIGraphicsSettingsScreen>(true)[0]; 
		tabs[(int)OptionTabs.ControlOptions] = GetComponentsInChildren<OptionsControlsTab>(true)[0]; 
		
		tabBGs[(int)OptionTabs.GameOptions] = gameSettingsButton.GetComponentInChildren<UISprite>();
		tabBGs[(int)OptionTabs.GraphicOptions] = graphicSettingsButton.GetComponentInChildren<UISprite>();
		tabBGs[(int)OptionTabs.ControlOptions] = controlSettingsButton.GetComponentInChildren <UISprite>();
		
		tabButtons[(int)OptionTabs.GameOptions] = gameSettingsButton;
		tabButtons[(int)OptionTabs.GraphicOptions] = graphicSettingsButton;
		tabButtons[(int)OptionTabs.ControlOptions] = controlSettingsButton;
	}
	
	void OnGraphicsTabClick(GameObject go)
	{
		ShowTab(OptionTabs.GraphicOptions);
	}
	
	void OnControlTabClick(GameObject go)
	{
		ShowTab(OptionTabs.ControlOptions);
	}

	void OnGameTabClick(GameObject go)
	{
		ShowTab(OptionTabs.GameOptions);
	}
	
	private void backButtonClick(GameObject go)
	{
		// Only the graphics tab needs an explicit apply, and only when it is the visible one; the
		// profile is saved either way.
		if( tabs[(int)OptionTabs.GraphicOptions].gameObject.activeSelf )
		{
			// apply changes before leaving since we don't have apply buttons.
			NGUIGraphicsSettingsScreen graphicsTab = tabs[(int)OptionTabs.GraphicOptions] as NGUIGraphicsSettingsScreen;
			if( graphicsTab != null )
			{
				graphicsTab.ApplyChanges();
			}
		}
		
		UserInfo profile = GameSetupInfo.Instance.User;
		if(profile != null)
		{
			profile.Save();
		}
		
		menuManager.ChangeScreen(ScreenType.MainMenu);
	}
}
