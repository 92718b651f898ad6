/*
 * Store item categories (vehicles, paintjobs and upgrades), followed by Count.
 */
using UnityEngine;

public enum PurchaseType
{
	Vehicle = 0,
	Paintjob,
	Upgrade,

    Count
}
