/*
 * Lazily creates one shared object that builds and owns all the game's data tables, and resets the
 * unlock state of the tables that track it.
 */
using UnityEngine;

public class GameDatabase
{	
	static GameDatabase instance;
	
	VehiclesTable vehicles;
	PaintjobsTable paintjobs;
	UpgradesTable upgrades;
	TracksTable tracks;
	UnlocksTable unlocks;
	CareerProgressTable career;
	
	private GameDatabase()
	{
		// Instance is set before the tables are built, so an Instance access made during their
		// construction would return this object instead of starting a second one.
		instance = this;
		
		// Vehicles must exist first, because the paintjob and upgrade tables take it in their
		// constructors.
		vehicles = new VehiclesTable();
		paintjobs = new PaintjobsTable(vehicles);
		upgrades = new UpgradesTable(vehicles);
		tracks = new TracksTable();
		unlocks = new UnlocksTable();
		career = new CareerProgressTable();
	}
	
	public static GameDatabase Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameDatabase();
			}
			return instance;
		}
	}
	
	public VehiclesTable Vehicles 		{ get { return vehicles; } }
	public PaintjobsTable Paintjobs 	{ get { return paintjobs; } }
	public UpgradesTable Upgrades 		{ get { return upgrades; } }
	public TracksTable Tracks 			{ get { return tracks; } }
	public UnlocksTable Unlocks 		{ get { return unlocks; } }
	public CareerProgressTable Career 	{ get { return career; } }
	
	public void ResetUnlocks()
	{
		paintjobs.ResetUnlocks();
		tracks.ResetUnlocks();
		career.ResetUnlocks();
	}
	
	public static void CreateSingleton()
	{
		if (instance == null)
		{
			instance = new GameDatabase();
		}
	}
}
