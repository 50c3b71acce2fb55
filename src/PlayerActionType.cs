using UnityEngine;

/// <summary>
/// Player's action
/// </summary>
public enum PlayerActionType
{
    /// <summary>
    /// Action to fire!
    /// </summary>
    FIRE_ACTION,

    /// <summary>
    /// Action to end the turn
    /// </summary>
    END_TURN_ACTION,
}
