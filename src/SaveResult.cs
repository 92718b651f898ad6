using UnityEngine;

public enum SaveResult
{
	// DO NOT CHANGE THE ORDER OF THESE ELEMENTS
	Ok = 0,
	ErrorNotEnoughSpace = 1, // The external card is full, the user can press >> to change photo or abort >> confirm
	ErrorInvalidPermission = 2, // Invalid permission file
	ErrorSaveTimeout = 3, // Did not receive a response after issuing data to the PC
	ErrorUnknown = 4, // For distinguishing the save data from the other results
}
