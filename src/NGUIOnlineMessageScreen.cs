/*
 * Shown while a quick online race search runs. Activation starts the search, and the small label
 * reports progress. The screen moves to the lobby once the player joins or creates one, or to the
 * main menu if the operation is cancelled. Online events are subscribed only while the component
 * is enabled.
 */
using UnityEngine;

public class NGUIOnlineMessageScreen : NGUIBaseScreen
{
	public UIButton cancelButton;
	
	public UILabel bigTextLabel;
	public UILabel smallTextLabel;
	
	public override ScreenType Type
	{
		get { return ScreenType.OnlineMessage; }
	}
	
	void Start()
	{
		Init();
		UIEventListener.Get(this.cancelButton.gameObject).onClick += OnCancel;
	}

	void OnEnable()
	{
		OnlineManager onlineMgr = OnlineManager.Instance;
		onlineMgr.PlayerJoinedLobbyEvent += OnPlayerJoinedLobby;
		onlineMgr.PlayerCreatedLobbyEvent += OnPlayerCreatedLobby;
		onlineMgr.LobbiesListFoundEvent += OnListLobbiesFound;
		onlineMgr.StateCancelledEvent += OnOnlineStateCancelled;
	}

	void OnDisable()
	{
		OnlineManager onlineMgr = OnlineManager.Instance;
		onlineMgr.PlayerJoinedLobbyEvent -= OnPlayerJoinedLobby;
		onlineMgr.PlayerCreatedLobbyEvent -= OnPlayerCreatedLobby;
		onlineMgr.LobbiesListFoundEvent -= OnListLobbiesFound;
		onlineMgr.StateCancelledEvent -= OnOnlineStateCancelled;
	}

	public override void PostActivation()
	{
		base.PostActivation();
		this.SetCareerBackground(false);

		this.smallTextLabel.text = "Searching for lobbies in Steam...";
		OnlineManager.Instance.StartQuickraceOnlineSearch();
	}

	protected override void UpdateScreenInputs ()
	{
		const float timeForNextPress = 0.2f;
		if(this.timeSinceLastPress < timeForNextPress) return;
		if(this.bPressed || this.backPressed) 
		{
			OnCancel(null);
			this.timeSinceLastPress = 0.0f;
		}
	}

	public void OnCancel(GameObject obj)
	{
		OnlineManager onlineMgr = OnlineManager.Instance;
		// This does not change screens itself; the cancellation event is handled by
		// OnOnlineStateCancelled, which goes to the main menu.
		onlineMgr.CancelCurrentOperation();

		smallTextLabel.text = "Manually cancelling operation";
	}

	public void OnPlayerJoinedLobby(OnlineManager onlineMgr)
	{
		menuManager.ChangeScreen(ScreenType.LobbyScreen);
	}

	public void OnPlayerCreatedLobby(OnlineManager onlineMgr)
	{
		menuManager.ChangeScreen(ScreenType.LobbyScreen);
	}

	public void OnListLobbiesFound(OnlineManager onlineMgr)
	{
		// When the list arrives, the manager's state shows which path it took: CreatingLobby means
		// a new lobby is being made, and any other state is reported as joining.
		if(onlineMgr.State == OnlineState.CreatingLobby)
		{
			smallTextLabel.text = "Creating a new lobby since no suitable one was found";
		}
		else
		{
			smallTextLabel.text = "Joining most suitable lobby";
		}
	}

	public void OnOnlineStateCancelled(OnlineManager onlineMgr, OnlineState state)
	{
		menuManager.ChangeScreen(ScreenType.MainMenu);
	}
}
