using UnityEngine;

/// <summary>
/// State of a Cell.
/// </summary>
public enum AICellState
{
    /// <summary>
    /// Negative, so neither matches a CellState value (0 to 21).
    /// </summary>
    IGNORE  = -1,
    HIT     = -2,
}
