/*
 * Shows the player's car gauges each frame from playerCar's engine rpm, gear and ground speed, so
 * playerCar must be assigned before the first Update. Speed is shown in mph or km/h depending on
 * useKmh, and rpm is rounded to hundreds.
 */
using UnityEngine;

public class Speedometer : MonoBehaviour
{

	public UISlicedSprite[] bars;
	public UILabel speedLabel;
	public UILabel gearLabel;
	public UILabel rpmLabel;
	public UILabel mphLabel;
	public UILabel rpmTextLabel;
	
	public bool useKmh = false;

	
	internal Car playerCar;

	// Use this for initialization
	void Start ()
	{
		if (useKmh)
		{
			mphLabel.text = "Kmh";
		}
		else {
			mphLabel.text = "mph";
		}
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		float rpm = playerCar.engine.rpm;
		int gear = playerCar.gearbox.currentGear;
		float speedMs = playerCar.groundSpeed;

		UpdateRPM(rpm, Color.green);
		UpdateSpeed(speedMs);
		UpdateGear(gear);
	}
	
	public Color UpdateBars(float rpm, float maxRPM)
	{
		// Example: 10 bars at 4050 of 9000 rpm give percent 4.5. Bars 0-4 are full, bar 5 gets
		// alpha 0.5 and its colour is returned opaque, and later bars are hidden. If no bar lands
		// on firstPartialBar, white is returned.
		float percent = ((float)bars.Length) * rpm / maxRPM;
		int firstPartialBar = (int)percent + 1;
		
		Color halfFullBarColor = Color.white;
		
		for (int i = 0; i < bars.Length; i++)
		{
			if (i < percent)
			{
				bars[i].alpha = 1.0f;
			}
			else if (i == firstPartialBar)
			{
				float barPercent = percent - (firstPartialBar - 1);
				bars[i].alpha = barPercent;
				halfFullBarColor = bars[i].color;
				halfFullBarColor.a = 1.0f;
			}
			else {
				bars[i].alpha = 0.0f;
			}
		}
		return halfFullBarColor;
	}
	public void UpdateRPM(float rpm, Color col)
	{
		// For example, 4567 rpm becomes round(45.67) = 46, shown as 4600.
		int roundToHundreds = Mathf.RoundToInt(rpm / 100.0f);
		roundToHundreds *= 100;
		rpmLabel.text = roundToHundreds.ToString();
		
		rpmLabel.color = col;
		rpmTextLabel.color = col;
	}
	public void UpdateSpeed(float speedMs)
	{
		int speedZero = 0;
		if (useKmh)
		{
			speedZero = Mathf.RoundToInt(Utils.MsToKmh(speedMs));
		}
		else {
			speedZero = Mathf.RoundToInt(Utils.MsToMph(speedMs));
		}

		// turn to a string for UILabel
		speedLabel.text = speedZero.ToString();
	}
	public void UpdateGear(int gear)
	{
		string gearText = "N";
		switch (gear)
		{
		// -1 shows R, 0 shows N, and any other gear is shown as the character '0' plus the gear,
		// so 3 shows 3.
		case -1:
			gearText = "R";
			break;
		case 0:
			gearText = "N";
			break;
		default:
			char [] gearChar = {(char)('0' + gear), '\0'};
			gearText = new string (gearChar);
			break;
		}
		gearLabel.text = gearText;
	}
}
