/*
 * Holds the career as a fixed grid of 8 episodes by 6 events, each cell describing one race and
 * whether the player has unlocked it. The constructor fills every cell with a blank entry, then
 * overwrites cells from rows of the career CSV resource, so cells with no row keep only their
 * coordinates. UnlockProgress recomputes the unlocked flags from a user's points, and ResetUnlocks
 * clears them all.
 */
using System;
using System.IO;
using UnityEngine;

public class CareerProgressTable 
{
	public const int NumEpisodes = 8;
	public const int NumEventsPerEpisode = 6;

	public const string DefaultFilename = "Database/career";
	
	public class CareerRaceEntry
	{
		public int episode;
		public int eventPos;
		
		public RaceType raceType;
		public string track = string.Empty;
		public int numPlayers;
		
		public int firstPositionReward;
		public int upgradesMoney;
		
		public bool unlocked;
		
		public CareerRaceEntry()
		{
			episode = 0;
			eventPos = 0;
		}
		public CareerRaceEntry(int ep, int pos)
		{
			episode = ep;
			eventPos = pos;
		}
		
		public void CopyTo(CareerRaceEntry other)
		{
			other.episode = episode;
			other.eventPos = eventPos;
			other.raceType = raceType;
			other.track = track;
			other.numPlayers = numPlayers;
			other.firstPositionReward = firstPositionReward;
			other.upgradesMoney = upgradesMoney;
			other.unlocked = unlocked;
		}
		/// <summary>
		/// Columns are episode, event, race type, track, players, first-place reward and upgrade
		/// money. Rows with fewer than seven tokens are rejected, and non-numeric numbers read as
		/// 0.
		/// </summary>
		public bool FillFromCurrLine(CSVLoader loader)
		{
			if (loader.NumNextLineTokens < 7)
				return false;
			episode = loader.GetTokenAsInt(0);
			eventPos = loader.GetTokenAsInt(1);
			string raceTypeString = loader.GetToken(2);
			raceType = EnumStrings.FromString(raceTypeString);
			track = loader.GetToken(3);
			numPlayers = loader.GetTokenAsInt(4);
			
			firstPositionReward = loader.GetTokenAsInt(5);
			upgradesMoney = loader.GetTokenAsInt(6);
			
			unlocked = false;
			return true;
		}
		public string ToCSVLine()
		{
			// Race type and track are quoted, and the loader strips quotes, so a track name
			// containing a comma or semicolon still reads back as one token.
			return string.Format("{0};{1};\"{2}\";\"{3}\";{4};{5};{6}",
			                     episode,
			                     eventPos,
			                     raceType.ToString(),
			                     track,
			                     numPlayers,
			                     firstPositionReward,
			                     upgradesMoney);
		}
		public override string ToString()
		{
			return string.Format("[UpgradeEntry={0}]",
			                     ToCSVLine());
		}
	}
	
	CareerRaceEntry[,] table;
	
	public CareerRaceEntry this[int episode, int eventPos]
	{
		get	{ return table[episode, eventPos]; }
	}
	
	public static int MaxPointsPerEpisode
	{
		get	{ return NumEventsPerEpisode * GameConstants.MaxPointsInEvent; }
	}

	public CareerProgressTable()
	{
		table = new CareerRaceEntry[NumEpisodes, NumEventsPerEpisode];
		CreateTable();
		Load();
	}
	
	void CreateTable()
	{
		for (int i = 0; i < NumEpisodes; ++i)
		{
			for (int j = 0; j < NumEventsPerEpisode; ++j)
			{
				table[i,j] = new CareerRaceEntry(i, j);
			}
		}
	}
	
	void Load()
	{
		CSVLoader loader = new CSVLoader();
		
		bool success = loader.Open(DefaultFilename);
		
		if (success)
		{
			// read the headers
			loader.AnalyzeNextLine();
			
			while (!loader.EndOfFile())
			{
				loader.AnalyzeNextLine();
				
				CareerRaceEntry entry = new CareerRaceEntry();
				if (entry.FillFromCurrLine(loader))
				{
					// Rows outside the grid are dropped, and when two rows name the same cell the
					// later one replaces the earlier.
					if (entry.episode >= 0 && entry.episode < NumEpisodes &&
					    entry.eventPos >= 0 && entry.eventPos < NumEventsPerEpisode)
					{
						table[entry.episode,entry.eventPos] = entry;
					}
				}
			}
			
			loader.Close();
			
			Debug.Log("Finished loading the career progress table from file.");
		}
	}
	
	void Save()
	{
		FileStream fs = null;
		try
		{
			string path = "Assets/Resources/Database/career.txt";
			fs = new FileStream(path, FileMode.Create, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			
			sw.WriteLine(GetCSVHeader());
			
			foreach (CareerRaceEntry entry in table)
			{
				sw.WriteLine(entry.ToCSVLine());
			}
			
			sw.Close();
			// Nulling fs after the writer has closed the stream keeps the finally block from
			// closing it again; if an exception comes earlier, finally closes it.
			fs = null;
		}
		catch (Exception e)
		{
			Debug.LogWarning("Error saving upgrades table to file: " + e);
		}
		finally
		{
			if (fs != null)
				fs.Close();
		}
	}
	string GetCSVHeader()
	{
		string header = "Episode;EventNumber;EventType;Track;NumPlayers";
				
		return header;
	}
	public void ResetUnlocks()
	{
		foreach (CareerRaceEntry entry in table)
		{
			entry.unlocked = false;
		}
	}
	
	public CareerRaceEntry[] GetRacesInEpisode(int episode)
	{
		DebugUtils.Assert(episode >= 0 && episode < NumEpisodes, "Episode number out of bounds");
		
		CareerRaceEntry[] entries = new CareerRaceEntry[NumEventsPerEpisode];
		for (int i = 0; i < NumEventsPerEpisode; ++i)
		{
			// The array holds the table's own entry objects, so changing an entry through it
			// changes the table.
			entries[i] = table[episode, i];
		}
		return entries;
	}
	
	public void UnlockProgress(UserInfo user)
	{
		CareerInfo career = user.CareerProgress;
		
		int currPoints = career.TotalPoints;

		
		for (int ep = 0; ep < NumEpisodes; ++ep)
		{
			// Episode 0 needs no points; if NumPointsToUnlockEpisode were 10, a player with 25
			// total points would have episodes 0, 1 and 2 available.
			int requiredPointsForEpisode = ep * GameConstants.NumPointsToUnlockEpisode;
			bool episodeAvailable = currPoints >= requiredPointsForEpisode;
			
			if (episodeAvailable)
			{
				int pointsInEpisode = career.GetTotalPointsInEpisode(ep);
				
				for (int evIdx = 0; evIdx < NumEventsPerEpisode; ++evIdx)
				{
					// Within an available episode this only ever sets flags, so an event stays
					// unlocked even if its threshold is no longer met; only unavailable episodes
					// get cleared.
					if (pointsInEpisode >= GameConstants.StarsToUnlockEventsInEpisode[evIdx])
					{
						table[ep, evIdx].unlocked = true;
					}
				}
			}
			else
			{
				for (int evIdx = 0; evIdx < NumEventsPerEpisode; ++evIdx)
				{
					table[ep, evIdx].unlocked = false;
				}
			}
		}
	}
}
