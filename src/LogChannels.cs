/*
 * Registers four named channels with the Logger once, in the static constructor run on first use
 * of the class, and keeps the returned ids in public fields.
 */
using UnityEngine;

// Custom log channels registered with the Logger.
public static class LogChannels {
	public static int Steam;
	public static int Online;
	public static int AI;
	public static int GameLogic;
	
	static LogChannels() {
		Steam = Logger.RegisterLogChannel("Steam"); 
		Online = Logger.RegisterLogChannel("Online"); 
		AI = Logger.RegisterLogChannel("AI"); 
		GameLogic = Logger.RegisterLogChannel("GameLogic"); 
	}
}
