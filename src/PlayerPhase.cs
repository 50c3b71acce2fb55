using UnityEngine;

/// <summary>
/// Phase of the player
/// </summary>
public enum PlayerPhase
{
    /// <summary>
    /// NONE is 0, so it is the default of an unassigned PlayerPhase.
    /// </summary>
    NONE,
    FIRE,
    END_TURN,
}
