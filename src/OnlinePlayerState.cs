/*
 * Per-race record for one participant, human or AI, with a fixed index and user ID plus mutable
 * loading and finish flags.
 */
using UnityEngine;

public class OnlinePlayerState
{
    private int index;
    private ulong userId;
    private bool isAI;

    public bool finishedLoading = false;
    public bool finishedRace = false;
    /// <summary>
    /// Starts at -1 before any finish time is stored.
    /// </summary>
    public float finishTime = -1;

    public OnlinePlayerState(int index, bool isAI, ulong userId)
    {
        this.index = index;
        this.isAI = isAI;
        this.userId = userId;
    }

    public int Index { get { return index; } }
    public bool IsAI { get { return isAI; } }
    public ulong UserId { get { return userId; } }
}
