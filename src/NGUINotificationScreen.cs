/*
 * Shows one pending notification, taken from the notification system when the screen activates. It
 * leaves for the NextScreen target when the back button is clicked or any confirm, cancel or back
 * input arrives.
 */
using UnityEngine;

public class NGUINotificationScreen : NGUIBaseScreen
{
	public UIButton backButton;
	public UILabel notificationLabel;
	public UISprite notificationSprite;
	
	// State.	
	NotificationInfo notification;
	// Defaults to CareerMain so that OnGoBack has a target even when no caller sets it.
	ScreenType nextScreen = ScreenType.CareerMain;

	public override ScreenType Type
	{
		get { return ScreenType.Notification; }
	}

	public ScreenType NextScreen
	{
		get { return this.nextScreen; }
		set { this.nextScreen = value; }
	}

	void Start()
	{
		Init();
		// This stays in place until PostActivation replaces it with the popped notification.
		this.notification = new NotificationInfo();
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
	}

	public override void PostActivation()
	{
		base.PostActivation();
		SetCareerBackground(false);
	
		NotificationSystem sys = NotificationSystem.Instance;
		if(!sys.AnyNotificationScreenPending)
			Debug.LogWarning("WTF?! We're in the notifications screen but there are no notifications pending in the system?!");
		
		// The pop happens even when nothing is pending, because the warning above only logs.
		this.notification = sys.PopNotificationScreen();
		string notificationText = NotificationInfo.ComposeNotificationText(this.notification);
		this.notificationLabel.text = notificationText;
	}

	protected override void UpdateScreenInputs ()
	{
		const float timeForNextPress = 0.2f;
		// Input is ignored until 0.2 seconds have passed since the last handled press, so one
		// press does not fire repeatedly.
		if(this.timeSinceLastPress < timeForNextPress) return;

		if(this.aPressed || this.bPressed || this.startPressed || this.backPressed)
		{
			OnGoBack(null);
			this.timeSinceLastPress = 0.0f;
		}
	}

	public void OnGoBack(GameObject obj)
	{
		menuManager.ChangeScreen(this.NextScreen);
	}
}
