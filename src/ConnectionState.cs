using UnityEngine;

/// <summary>
/// Connection state
/// </summary>
public enum ConnectionState
{
    /// <summary>
    /// Implicit values 0, 1, 2 follow declaration order, so inserting a member renumbers later
    /// ones.
    /// </summary>
    CONNECTED,
    RECONNECTING,
    SYNCHING,
}
