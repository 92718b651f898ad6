/*
 * Sources of player input: keyboard, four controllers, touch, tilt, Wii devices, AI, network,
 * replay or stats gathering; Invalid is -1.
 */
using UnityEngine;

public enum InputType
{
    Invalid = -1,
    
    Keyboard = 0,
    Controller1,
    Controller2,
	Controller3,
	Controller4,
    TouchScreen,
    Tilting,
    WiiUDRC,
    WiiRemote1,
    WiiRemote2,
    WiiRemote3,
    WiiRemote4,
    AI,
	Online,
	Replay,
	StatsGathering,

    Count
}
