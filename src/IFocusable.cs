using UnityEngine;

/// <summary>
/// Focus panel
/// </summary>
public interface IFocusable
{
    /// <summary>
    /// Close method
    /// </summary>
    void Close();
}
