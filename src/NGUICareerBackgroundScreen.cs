/*
 * Shows the career money and points counters. Each visibility toggle switches a sprite and its
 * label together, and setting Money or Points stores the value and rewrites the label text.
 */
using UnityEngine;

public class NGUICareerBackgroundScreen : MonoBehaviour
{
	public UILabel	pointsLabel;
	public UILabel	moneyLabel;
	
	public UISprite	pointsSprite;
	public UISprite	moneySprite;
	
	public bool ShowMoney
	{
		get
		{
			// Visibility is read from the sprite alone; the setter keeps the label in step with
			// it.
			return moneySprite.enabled;
		}
		set
		{
			moneySprite.enabled = value;
			moneyLabel.enabled = value;
		}
	}

	public bool ShowPoints
	{
		get
		{
			return pointsSprite.enabled;
		}
		set
		{
			pointsSprite.enabled = value;
			pointsLabel.enabled = value;
		}
	}

	int	money = 0;
	
	public int Money
	{
		get
		{
			return money;
		}
		
		set
		{
			money = value;
			
			moneyLabel.text = money.ToString();
		}
	}
	
	int	points = 0;
	
	public int Points
	{
		get
		{
			return points;
		}
		
		set
		{
			points = value;
			
			pointsLabel.text = points.ToString();
		}
	}
	
	void Start ()
	{
	}
}
