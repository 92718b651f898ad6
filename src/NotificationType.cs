using UnityEngine;

public enum NotificationType
{
	// DO NOT CHANGE THE ORDER OF THESE TYPES
	Invalid = -1,
	CarClassUnlocked = 0,
	EpisodeUnlocked,
	SkinUnlocked,
	TrackUnlocked,
	AchievementUnlocked,

	/// <summary>
	/// Count is the number of notification types, so new ones go before it.
	/// </summary>
	Count
}
