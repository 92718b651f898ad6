/*
 * Shows a timed notification made of a label, a coloured background and an image, opening and
 * closing it by animating the object's Y scale. Activate fills in the widgets and starts Opening.
 * Update then moves through Visible and Closing back to Disabled, which hides the widgets and
 * flattens the scale.
 */
using UnityEngine;

public class UINotificationIcon : MonoBehaviour 
{
	public enum NotificationState
	{
		Disabled,
		Opening,
		Visible,
		Closing
	}

	private NotificationState state;
	
	private float timer;
	
	private float scale;
	
	public float notificationTime = 5.0f;
	
	public float showNotificationTime = 0.5f;

	public UIAtlas atlas;

	public UILabel label;

	public UISprite background;
	
	public UISprite image;
	
	public string defaultImage;

	private TimedFloatInterpolator scaleInterpolator = new TimedFloatInterpolator(InterpolationType.Sine);
	
	public bool IsActive
	{
		get { return state != NotificationState.Disabled; }
	}
	
	void Start ()
	{
		Deactivate();
	}
	
	void Update ()
	{
		if (IsActive)
		{
			UpdateState(Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Ignored while a notification is showing, so a second one is dropped rather than queued. An
	/// image missing from the atlas is replaced by defaultImage.
	/// </summary>
	public void Activate(string localizedText, string spriteName, Color backgroundColor)
	{
		if (IsActive)
		{
			return;
		}
		
		label.text = localizedText;
		background.color = backgroundColor;
		
		string imageName = spriteName;
		if (atlas.GetSprite(spriteName) == null)
		{
			imageName = defaultImage;
		}
		image.spriteName = imageName;
		
		// Show
		label.enabled = true;
		background.enabled = true;
		image.enabled = true;
		
		scaleInterpolator.Init(0.0f, 1.0f, showNotificationTime);
		state = NotificationState.Opening;
		timer = 0.0f;
	}
	
	private void Deactivate()
	{
		scale = 0.0f;
		Vector3 localScale = transform.localScale;
		localScale.y = 0.0f;
		transform.localScale = localScale;
		
		// Hide
		label.enabled = false;
		background.enabled = false;
		image.enabled = false;

		state = NotificationState.Disabled;
		timer = 0.0f;
	}

	/// <summary>
	/// With the defaults, the icon grows over 0.5 s, holds for 5 s, shrinks over 0.5 s and then
	/// deactivates. Only the Y scale changes; X and Z keep their values.
	/// </summary>
	private void UpdateState(float dt)
	{
		switch (state)
		{
		case NotificationState.Disabled:
			break;
			
		case NotificationState.Opening:
			scale = scaleInterpolator.Update(dt);
			if (scaleInterpolator.Finished)
			{
				state = NotificationState.Visible;
				timer = 0.0f;
			}
			break;
			
		case NotificationState.Closing:
			scale = scaleInterpolator.Update(dt);
			if (scaleInterpolator.Finished)
			{
				Deactivate();
			}
			break;
			
		case NotificationState.Visible:
			scale = 1.0f;
			timer += dt;
			if (timer >= notificationTime)
			{
				scaleInterpolator.Init(1.0f, 0.0f, showNotificationTime);
				timer = 0.0f;
				
				state = NotificationState.Closing;
			}
			break;
			
		default:
			DebugUtils.Assert(false, "Invalid Notification Icon State!");
			break;
		}
		
		Vector3 localScale = transform.localScale;
		localScale.y = this.scale;
		transform.localScale = localScale;
	}
}
