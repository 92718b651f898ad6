/// <summary>
/// Holds one race's outcome: finish reason, positions, player time, score and coins, plus a
/// RaceStats it owns. Reset restores the constructor's defaults and re-initializes that same
/// RaceStats from the given setup rather than replacing it.
/// </summary>
public class RaceResultsInfo
{
	private RaceStats raceStats = new RaceStats();
	
	public RaceResultsInfo()
	{
		this.FinishReason = RaceFinishReason.Invalid;
		this.FinishingPositions = null;
		this.PlayerTime = 0;
		this.PlayerScore = 0;
		this.NumCoinsCollected = 0;
	}
	
	public RaceFinishReason FinishReason
	{
		get; 
		set;
	}
	
	public int[] FinishingPositions
	{
		get;
		set;
	}
	
	public float PlayerTime
	{
		get;
		set;
	}
	
	public int PlayerScore
	{
		get;
		set;
	}
	
	public int NumCoinsCollected
	{
		get;
		set;
	}
	
	public RaceStats RaceStats
	{
		get 
		{
			return this.raceStats;
		}
	}
	
	public void Reset(GameSetupInfo setupInfo)
	{
		this.FinishReason = RaceFinishReason.Invalid;
		this.FinishingPositions = null;
		this.PlayerTime = 0;
		this.PlayerScore = 0;
		this.NumCoinsCollected = 0;
		this.raceStats.Init(setupInfo);
	}
}
