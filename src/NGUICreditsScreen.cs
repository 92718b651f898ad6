/*
 * Scrolling credits: every UILabel under creditsAnchor scrolls upward, loops back to the start
 * position, and fades out near the top and bottom of the view. PostActivation collects and orders
 * the labels and computes where the scroll wraps; ScreenUpdate moves the anchor and sets each
 * label's alpha every frame.
 */
using System;

using UnityEngine;

public class NGUICreditsScreen : NGUIBaseScreen
{
	public UIButton backButton;
	
	public Transform creditsAnchor;
	
	public float initialAnchorPosition = -170.0f;
	
	public float textMovementSpeed = 10.0f;

	public float alphaFadeInitialDist = 150.0f;
	
	public float totalAlphaFadeDist = 175.0f;
	
	public float alphaFadeOffset;
	
	private float finalAnchorPosition = 500.0f;
	
	private int numLines;
	
	private UILabel[] lines;

	public override ScreenType Type { get { return ScreenType.Credits; } }

	void Start ()
	{
		Init();
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
	}
	
	public override void PostActivation()
	{
		base.PostActivation();
		
		SetCareerBackground(false);
		
		lines = creditsAnchor.GetComponentsInChildren<UILabel>();
		numLines = lines.Length;
		
		// sort the lines by name
		for (int i = 0; i < lines.Length; ++i)
		{
			for (int j = i + 1; j < lines.Length; ++j)
			{
				if (string.Compare(lines[j].name, lines[i].name) < 0)
				{
					UILabel aux = lines[j];
					
					lines[j] = lines[i];
					lines[i] = aux;
				}
			}
		}

		// The wrap point grows with the line count: starting at -170 with 10 lines gives -170 +
		// 340 + 250 = 420.
		finalAnchorPosition = initialAnchorPosition + 340.0f + (numLines * 25.0f);
		
		Vector3 localPos = creditsAnchor.transform.localPosition;
		
		localPos.y = initialAnchorPosition;
		
		creditsAnchor.transform.localPosition = localPos;
	}
	
	protected override void ScreenUpdate()
	{
		float deltaTime = Time.deltaTime;
		
		Vector3 localPos = creditsAnchor.transform.localPosition;
		
		localPos.y += deltaTime * textMovementSpeed;
		
		// Once the text passes the wrap point it jumps back to the start, so the credits loop
		// until the screen is left.
		if (localPos.y > finalAnchorPosition)
		{
			localPos.y = initialAnchorPosition;
		}
		
		creditsAnchor.transform.localPosition = localPos;
		
		for (int i = 0; i < lines.Length; ++i)
		{
			// delta is the label's vertical position relative to the anchor's parent, shifted by
			// alphaFadeOffset.
			float delta = localPos.y + lines[i].transform.localPosition.y + alphaFadeOffset;
			
			float alpha = 1.0f;
			
			float distance = Mathf.Abs(delta);
			
			// Full alpha within alphaFadeInitialDist, then a linear fade to zero at
			// totalAlphaFadeDist; with 150 and 175, a distance of 162.5 gives alpha 0.5.
			if (distance > alphaFadeInitialDist)
			{
				if (distance >= totalAlphaFadeDist)
				{
					alpha = 0.0f;
				}
				else
				{
					alpha = 1.0f - (distance - alphaFadeInitialDist) / (totalAlphaFadeDist - alphaFadeInitialDist);
				}
			}
			
			lines[i].color = new Color(1.0f, 1.0f, 1.0f, alpha);
		}
	}
	
	protected override void UpdateScreenInputs()
	{
		if (timeSinceLastPress < 0.2f)
			return;
		
		if (bPressed || backPressed)
		{
			OnGoBack(null);
			
			timeSinceLastPress = 0.0f;
		}
	}

	public void OnGoBack(GameObject obj)
	{
		menuManager.ChangeScreen(ScreenType.Extras);
	}
}
