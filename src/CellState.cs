/*
 * Defines the board cell states: water, five boat head values and five boat body values, each with
 * a shot counterpart.
 */
#region Imports
using System;
using Random = UnityEngine.Random;
#endregion

#region Enums
/// <summary>
/// Cell's State
/// </summary>
public enum CellState
{
    WATER = 0,
    // Head
    BOAT_HEAD_1 = 1,
    BOAT_HEAD_2 = 2,
    BOAT_HEAD_3 = 3,
    BOAT_HEAD_4 = 4,
    BOAT_HEAD_5 = 5,
    // Tail
    BOAT_BODY_1 = 6,
    BOAT_BODY_2 = 7,
    BOAT_BODY_3 = 8,
    BOAT_BODY_4 = 9,
    BOAT_BODY_5 = 10,

    // Water Shot
    WATER_SHOT = 11,
    // Head
    BOAT_HEAD_1_SHOT = 12,
    /// <summary>
    /// Each shot value equals its unshot value plus 11, for example BOAT_HEAD_2 (2) becomes 13.
    /// </summary>
    BOAT_HEAD_2_SHOT = 13,
    BOAT_HEAD_3_SHOT = 14,
    BOAT_HEAD_4_SHOT = 15,
    BOAT_HEAD_5_SHOT = 16,
    // Tail
    BOAT_BODY_1_SHOT = 17,
    BOAT_BODY_2_SHOT = 18,
    BOAT_BODY_3_SHOT = 19,
    BOAT_BODY_4_SHOT = 20,
    BOAT_BODY_5_SHOT = 21,
}
#endregion
