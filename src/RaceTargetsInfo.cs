using UnityEngine;

public class RaceTargetsInfo
{
	public const float TimeTrialReductionPerClass = 2.0f;
	
	public string[] opponentNames;
	public float[] targetTimes;
	public int[] targetScores;
	
	public RaceTargetsInfo()
	{
		this.Clear();
	}
	
	public void Clear()
	{
		this.opponentNames = null;
		this.targetTimes = null;
		this.targetScores = null;
	}
	
	public void GenerateTargetTimesForTimeTrial(GameSetupInfo setupInfo)
	{
		// Difficulty 0 gives the slowest, worst-time targets and 1 the fastest; the later targets
		// are shifted 0.1 easier each.
		float t = Mathf.Clamp01(setupInfo.DifficultyInfo.Difficulty);
		float tOffset1 = t - 0.1f;
		float tOffset2 = tOffset1 - 0.1f;
		int numTargets = 3;
		
		// Create target names:
		this.opponentNames = new string[numTargets];
		this.targetTimes = new float[numTargets];
		AIPlayerNames.PoolPlayerNames(numTargets);
		for (int i = 0; i < numTargets; i++) {
			this.opponentNames[i] = AIPlayerNames.GetPoolName(i);
		}
		
		// Grab table entry:
		TracksTable tracksDB = GameDatabase.Instance.Tracks;
		TracksTable.TrackEntry trackEntry = tracksDB[setupInfo.LevelName];
		
		// Defaults in the case that the track entry is missing:
		float bestTimeMax = 40.0f;
		// "Max" is the best (shorter) time and "Min" the worst; the interpolation moves from Min
		// toward Max as t grows.
		float bestTimeMin = 60.0f;
		if (trackEntry != null) {
			bestTimeMax = trackEntry.timeTrialBestTime;
			bestTimeMin = trackEntry.timeTrialWorstTime;
		}
		
		// Modify target times based on vehicle class
		int vehicleClass = (int)setupInfo.CarClass;
		// Higher car classes get shorter targets: class 2 takes 4 seconds off the first target and
		// 2 off the second.
		float classBonus   = vehicleClass * TimeTrialReductionPerClass;
		
		// Apply interpolation values, shifted left and right.
		targetTimes[0] = (1-t)*bestTimeMin + t*bestTimeMax - classBonus;
		targetTimes[1] = (1-tOffset1)*bestTimeMin + tOffset1*bestTimeMax - 0.5f*classBonus;
		targetTimes[2] = (1-tOffset2)*bestTimeMin + tOffset2*bestTimeMax;
		
		// Make sure target times are sorted:
		if (targetTimes[1] < targetTimes[0] * 1.05f) {
			targetTimes[1] = targetTimes[0] * 1.05f;
		}
		if (targetTimes[2] < targetTimes[1] * 1.10f) {
			targetTimes[2] = targetTimes[1] * 1.10f;
		}
	}// ~GenerateTargetTimesForTimeTrial()
}
