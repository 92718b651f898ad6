/*
 * Blends a player's steering with an AI's. It runs its own AIController on the same car. Depending
 * on the help option, it snaps steering to the AI value when the two are close, or clamps it into
 * a band around the AI value when they are too far apart. Only steering is changed; the other
 * inputs pass through untouched.
 */
using UnityEngine;

public class ControlHelper 
{
	/// <summary>
	/// Per-option tuning: the largest allowed distance from the AI steering, and the distance below
	/// which steering snaps to it.
	/// </summary>
	public struct OptionConfigParams
	{
		public float maxDeviationFromIdeal;
		public float marginToSnapToIdeal;
		
		public OptionConfigParams(float maxDeviation, float margin)
		{
			this.maxDeviationFromIdeal = maxDeviation;
			this.marginToSnapToIdeal = margin;
		}
	}
	
	private BaseInputController inputController;
	private AIController aiController;
	private OptionConfigParams[] configParams;
	private InputControlHelpOption helpOption;
	
	public ControlHelper(Car car, BaseInputController inputController, InputControlHelpOption helpOption)
	{
		this.inputController = inputController;
		this.aiController = new AIController(car);
		this.helpOption = helpOption;
		
		// Indexed by the help option's integer value; entries tighten from a wide band with no
		// snapping to a narrow band with 0.15 snapping. With both steerings within -1..1, entry 0
		// never clamps or snaps.
		this.configParams = new OptionConfigParams[4];
		this.configParams[0] = new OptionConfigParams(2.0f, 0.0f);
		this.configParams[1] = new OptionConfigParams(1.5f, 0.05f);
		this.configParams[2] = new OptionConfigParams(1.0f, 0.1f);
		this.configParams[3] = new OptionConfigParams(0.75f, 0.15f);
	}
	
	public void ModulateInputs()
	{
		if (helpOption == InputControlHelpOption.None)
		{
			return;
		}
		
		int optionIndex = (int) helpOption;
		// Out-of-range option values fall back to entry 0.
		if (optionIndex < 0 || optionIndex >= this.configParams.Length)
		{
			optionIndex = 0;
		}
		
		OptionConfigParams config = configParams[optionIndex];
		
		// The AI controller is updated on every call, so its steering reflects the current frame.
		aiController.UpdateInputs();
		
		float inputSteering = inputController.Steering;
		float aiSteering = aiController.Steering;
		float steerError = Mathf.Abs(inputSteering - aiSteering);
		
		if (steerError < config.marginToSnapToIdeal)
		{
			inputSteering = aiSteering;
		}
		else if (steerError > config.maxDeviationFromIdeal)
		{
			// Example with entry 2 (maximum 1.0): player 0.8 and AI -0.5 give an error of 1.3, so
			// steering is clamped into -1.5..0.5 and becomes 0.5.
			inputSteering = Mathf.Clamp(inputSteering, aiSteering - config.maxDeviationFromIdeal, aiSteering + config.maxDeviationFromIdeal);	
		}
		
		inputController.Steering = inputSteering;
	}	
}
