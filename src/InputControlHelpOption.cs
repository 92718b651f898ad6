/*
 * Levels of input assistance, from None to High, with Count last.
 */
using UnityEngine;

public enum InputControlHelpOption
{
	None,
	Low,
	Medium,
	High,
	
	Count
}
