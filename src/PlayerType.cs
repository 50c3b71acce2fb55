using UnityEngine;

/// <summary>
/// Type of a pplayer
/// </summary>
public enum PlayerType
{
    /// <summary>
    /// NONE is 0, so it is the default of an unassigned PlayerType.
    /// </summary>
    NONE,
    HUMAN,
    CPU,
}
