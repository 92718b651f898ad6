/// <summary>
/// Describes one race participant: name, input type and vehicle setup. New instances get an empty
/// name and Keyboard input; PlayerType maps Online input to Online, AI or StatsGathering to AI, and
/// anything else to Human.
/// </summary>
public class PlayerSetupInfo
{
	public PlayerSetupInfo()
	{
		this.VehicleInfo = new VehicleSetupInfo();
		this.Name = string.Empty;
		this.InputType = DefaultPlayerInputType;
	}
	
	public string Name
	{
		get;
		set;
	}
	
	public InputType InputType
	{
		get;
		set;
	}
	
	public VehicleSetupInfo VehicleInfo
	{
		get;
		private set;
	}
	
	public static InputType DefaultPlayerInputType
	{
		get 
		{ 
			return InputType.Keyboard;				
		}
	}
	
	public PlayerType PlayerType
	{
		get 
		{
			if (this.InputType == InputType.Online) 
			{ 
				return PlayerType.Online;
			}
			else if (this.InputType == InputType.AI 
				|| this.InputType == InputType.StatsGathering) 
			{ 
				return PlayerType.AI;
			}
			else
			{ 
				return PlayerType.Human;
			}
		}
	}
}
