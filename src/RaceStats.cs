/// <summary>
/// Counts per-race statistics for the player. Init records the level name and the vehicle of
/// Players[0] from the setup and zeroes every counter except fastestLap, which starts at -1; the
/// parameterless constructor skips Init, leaving both names empty. PlayerVehicleInfo looks the
/// vehicle up in the database on every read.
/// </summary>
public class RaceStats 
{
	private string levelName = string.Empty;
	private string playerVehicle = string.Empty;
	
	public float distanceRaced = 0;
	public float distanceDrifted = 0;
	public float longestDrift = 0;
	public float timeInAir = 0;
	public float longestJump = 0;
	public float fastestLap = -1;
	public float timeBoosting = 0;
	public int powerUpsUsed = 0;
	public int powerUpsReceived = 0;
	
	public string LevelName
	{
		get 
		{ 
			return this.levelName; 
		}
	}
	
	public string PlayerVehicle
	{
		get 
		{ 
			return this.playerVehicle; 
		}
	}
	
	public VehiclesTable.VehicleEntry PlayerVehicleInfo
	{
		get
		{
			VehiclesTable vehiclesTable = GameDatabase.Instance.Vehicles;
			return vehiclesTable[this.playerVehicle];
		}
	}
	
	public RaceStats()
	{
	}
	
	public RaceStats(GameSetupInfo setupInfo)
	{
		this.Init(setupInfo);
	}
	
	public void Init(GameSetupInfo setupInfo)
	{
		this.levelName = setupInfo.LevelName;
		this.playerVehicle = setupInfo.Players[0].VehicleInfo.VehicleName;
		this.distanceRaced = 0;
		this.distanceDrifted = 0;
		this.longestDrift = 0;
		this.timeInAir = 0;
		this.longestJump = 0;
		this.fastestLap = -1;
		this.timeBoosting = 0;
		this.powerUpsUsed = 0;
		this.powerUpsReceived = 0;
	}
}
