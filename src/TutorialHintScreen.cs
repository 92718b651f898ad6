/*
 * Shows tutorial hints as a text label plus control pictures. Each Show method activates the
 * screen and hides every sprite, clearing the text. It then enables the pictures for the user's
 * input type: arrow and modifier keys for the keyboard, or trigger, stick and button pictures for
 * any other type. Full alpha marks the controls being taught, and lower alpha dims the rest.
 */
using System;
using UnityEngine;

public class TutorialHintScreen : MonoBehaviour
{
	public UILabel textLabel;
	public UISprite rightTriggerPic;
	public UISprite leftTriggerPic;
	public UISprite leftStickPic;
	public UISprite buttonAPic;
	public UISprite buttonBPic;
	public UISprite buttonXPic;
	public UISprite arrowLeftPic;
	public UISprite arrowRightPic;
	public UISprite arrowUpPic;
	public UISprite arrowDownPic;
	public UISprite altPic;
	public UISprite controlPic;
	public UISprite shiftPic;
	public UISprite spacebarPic;
	public UISprite wiiUA;
	public UISprite wiiUB;
	public UISprite wiiUX;
	public UISprite wiiUY;
	public UISprite wiiUZL;
	public UISprite wiiUZR;
	public UISprite wiiULStick;
	
	private RaceManager raceManager;

	/// <summary>
	/// Proxies the label's text; set it after calling a Show method, because HideAllPics clears the
	/// text.
	/// </summary>
	public string HintText 
	{
		get 
		{
			return textLabel.text;
		} 
		set 
		{
			textLabel.text = value;
		}
	}

	void Start() 
	{
		this.raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
	}
	
	public void HideAllPics()
	{
		textLabel.text = String.Empty;
		
		// Passing true also collects sprites on inactive children, so no picture stays visible
		// from an earlier hint.
		UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
		foreach (UISprite sprite in sprites)
		{
			sprite.enabled = false;	
		}
	}
	
	public void ShowThorttleBrakeHint()
	{
		gameObject.SetActive(true);
		
		HideAllPics();
		
		// Only Keyboard gets key pictures; every other input type gets the gamepad pictures.
		if (GameSetupInfo.Instance.User.InputType == InputType.Keyboard)
		{
			arrowUpPic.enabled = true;
			arrowDownPic.enabled = true;
			arrowLeftPic.enabled = true;
			arrowRightPic.enabled = true;
			
			arrowUpPic.alpha = 1.0f;
			arrowDownPic.alpha = 1.0f;
			// Left and right are dimmed so throttle and brake stand out.
			arrowLeftPic.alpha = 0.5f;
			arrowRightPic.alpha = 0.5f;
		}
		else
		{
			leftTriggerPic.enabled = true;
			rightTriggerPic.enabled = true;
			
			// The right trigger's alpha isn't set here, so it keeps whatever a previous hint left.
			leftTriggerPic.alpha = 0.8f;
		}
	}
	
	public void ShowSteerHint()
	{
		gameObject.SetActive(true);
	
		HideAllPics();   
		
		if (GameSetupInfo.Instance.User.InputType == InputType.Keyboard)
		{
			arrowUpPic.enabled = true;
			arrowDownPic.enabled = true;
			arrowLeftPic.enabled = true;
			arrowRightPic.enabled = true;
			
			// Steering hint: up and down are dimmed, left and right shown at full.
			arrowUpPic.alpha = 0.5f;
			arrowDownPic.alpha = 0.5f;
			arrowLeftPic.alpha = 1.0f;
			arrowRightPic.alpha = 1.0f;
		}
		else
		{
			leftTriggerPic.enabled = true;
			rightTriggerPic.enabled = true;
			leftStickPic.enabled = true;
			
			leftTriggerPic.alpha = 0.5f;
			rightTriggerPic.alpha = 0.5f;
			leftStickPic.alpha = 1.0f;
		}
	}
	
	public void ShowDriftHint()
	{
		gameObject.SetActive(true);
	
		HideAllPics();
		
		if (GameSetupInfo.Instance.User.InputType == InputType.Keyboard)
		{
			arrowUpPic.enabled = true;
			arrowDownPic.enabled = true;
			arrowLeftPic.enabled = true;
			arrowRightPic.enabled = true;
			controlPic.enabled = true;
	
			// Only the up arrow is at full alpha; the other arrows and the control key are dimmed.
			arrowUpPic.alpha = 1.0f;
			arrowDownPic.alpha = 0.5f;
			arrowLeftPic.alpha = 0.5f;
			arrowRightPic.alpha = 0.5f;
			controlPic.alpha = 0.5f;
		}
		else
		{
			leftTriggerPic.enabled = true;
			rightTriggerPic.enabled = true;
			leftStickPic.enabled = true;
			buttonBPic.enabled = true;
		
			leftTriggerPic.alpha = 0.5f;
			rightTriggerPic.alpha = 1.0f;
			leftStickPic.alpha = 0.5f;	
			buttonBPic.alpha = 0.5f;
		}
	}
	
	public void ShowBoostHint()
	{
		gameObject.SetActive(true);
		
		HideAllPics();

		if (GameSetupInfo.Instance.User.InputType == InputType.Keyboard)
		{
			arrowUpPic.enabled = true;
			arrowDownPic.enabled = true;
			arrowLeftPic.enabled = true;
			arrowRightPic.enabled = true;
			shiftPic.enabled = true;
			
			arrowUpPic.alpha = 1.0f;
			arrowDownPic.alpha = 0.5f;
			arrowLeftPic.alpha = 0.5f;
			arrowRightPic.alpha = 0.5f;
			controlPic.alpha = 1.0f;
		}
		else
		{
			leftTriggerPic.enabled = true;
			rightTriggerPic.enabled = true;
			buttonAPic.enabled = true;
		
			leftTriggerPic.alpha = 0.5f;
			rightTriggerPic.alpha = 1.0f;
			buttonBPic.alpha = 1.0f;
		}
	}
	
	public void ShowUsePowerUpHint()
	{
		gameObject.SetActive(true);
		
		HideAllPics();

		if (GameSetupInfo.Instance.User.InputType == InputType.Keyboard)
		{
			// The power-up hint uses a single picture: the spacebar for the keyboard, button A
			// otherwise.
			spacebarPic.enabled = true;
	
			spacebarPic.alpha = 1.0f;
		}
		else
		{
			buttonAPic.enabled = true;
	
			buttonAPic.alpha = 1.0f;
		}
	}
}
