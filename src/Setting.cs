using UnityEngine;

/// <summary>
/// Settings's key
/// </summary>
public enum Setting
{
    /// <summary>
    /// Numbered from 0 in this order, so adding a key anywhere but the end renumbers those after
    /// it.
    /// </summary>
    VOLUME,
    EMAIL,
    PASSWORD,
    GAME_CENTER,
    GOOGLE_PLAY_GAME_SERVICES,
    FACEBOOK,
    BOAT_LAYOUT_VERSION_2,
}
