/*
 * Describes a pending purchase of a vehicle, an upgrade or a paintjob, with Name holding the car
 * name in every case. Each Set method writes only the fields its kind uses and leaves the others
 * as they were, so calling Reset first clears stale upgrade or paintjob fields.
 */
using System;

public class PurchaseInfo
{
	public PurchaseInfo()
	{
		this.Reset();
	}
	
	public PurchaseType Type
	{
		get;
		set;
	}
	
	public string Name
	{
		get;
		set;
	}
	
	public int Price
	{
		get;
		set;
	}
	
	// Paintjob specific parameters
	public string PaintjobName
	{
		get;
		set;
	}
	
	// Upgrade specific parameters
	public UpgradeType Upgrade
	{
		get;
		set;
	}
	
	public int UpgradeLevel
	{
		get;
		set;
	}
	
	public void Reset()
	{
		this.Type = PurchaseType.Vehicle;
		this.Name = string.Empty;
		this.Price = 0;
		this.PaintjobName = string.Empty;
		this.Upgrade = UpgradeType.Engine;
		this.UpgradeLevel = 0;
	}
	
	public void SetCarPurchase(VehiclesTable.VehicleEntry vehicle)
	{
		this.Type = PurchaseType.Vehicle;
		this.Name = vehicle.name;
		this.Price = vehicle.price;
	}
	
	public void SetUpgradePurchase(UpgradesTable.UpgradeEntry upgrade)
	{
		this.Type = PurchaseType.Upgrade;
		this.Name = upgrade.car;
		
		this.Upgrade = upgrade.type;
		this.UpgradeLevel = upgrade.level;
		
		this.Price = upgrade.price;
	}
	
	public void SetPaintjobPurchase(PaintjobsTable.PaintjobEntry paintjob)
	{
		this.Type = PurchaseType.Paintjob;
		this.Name = paintjob.car;
		
		this.PaintjobName = paintjob.name;
		
		// Paintjob purchases take a Price of -1 rather than a price from the entry.
		this.Price = -1;
	}
}
