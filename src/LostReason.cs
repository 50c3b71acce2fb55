using UnityEngine;

/// <summary>
/// Why did I lose the game?
/// </summary>
public enum LostReason
{
    /// <summary>
    /// NONE is 0, so it is the default of an unassigned LostReason.
    /// </summary>
    NONE,
    LOST_REASON_DISCONNECT,
    LOST_REASON_KILLED,
}
